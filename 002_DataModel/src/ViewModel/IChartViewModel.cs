/*
 * Chart content: type, width and height, cycle time and length, sources as a read-only observable
 * collection, events for chart updates and refreshes, and the device UI instance manager.
 */
using System.Collections.ObjectModel;
using System;
using Fdi.Ui.DataModel;
using Fdi.Ui.Presentation;

namespace Fdi.Ui.ViewModel
{
    public interface IChartViewModel : IContentViewModelBase
    {
        ChartTypeT Type { get; }

        SizeT Width { get; }

        SizeT Height { get; }

        uint CycleTime { get; }

        ulong Length { get; }

        ReadOnlyObservableCollection<IChartSourceViewModel> Sources { get; }

        event EventHandler ChartUpdated;

        event EventHandler ChartRefreshed;

        DeviceInstanceUiManager DeviceUiInstanceManager { get; }
    }
}
