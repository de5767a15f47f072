/*
 * Root contract of the view models here: change notification and disposal, localized resources,
 * label and help, layout settings, a free Tag, a layout-updated event, formatted tracing, disposal
 * of other objects and the current culture.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Fdi.Ui.View;
using uFDI.Infrastructure.Frame;

namespace Fdi.Ui.ViewModel
{
    public interface IViewModelBase : INotifyPropertyChanged, IDisposable
    {
        LocalizedResources LocalizedResources { get; }

        string Help { get; }

        string Label { get; }

        UidLayoutSettings LayoutSettings { get; }

        object Tag { get; set; }

        event EventHandler LayoutUpdated;

        void Trace(TraceEventTypes eventType, string formatString, params object[] args);

        void DisposeObject(object objectToDispose);

        CultureInfo CurrentCulture { get; }
    }
}
