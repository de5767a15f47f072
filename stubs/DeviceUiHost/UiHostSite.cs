// Stand-in for the maker's uFdiDtm.DeviceUI framework (the device UI host's sites for the Fdi.Ui engine), which can't be had: see README.md.
using System;
using Fdi.Ui;
using uDTM.Common;
using uFDI.Infrastructure.Frame;
using uFDI.Infrastructure.Frame.DefaultApplication;

namespace uFdiDtm.DeviceUI.ViewModel
{
    /// <summary>The host's sites for the engine: its window factory, UIP manager, status and trace, told to the DTM's log. The package has no UIP.</summary>
    internal sealed class UiHostSite : IDeviceInstanceUiManagerClientSite, IDefaultUipManagerClientSite, ITrace
    {
        private readonly ILogger _Log;

        public UiHostSite(ILogger log)
        {
            _Log = log;
        }

        public IDeviceWindowFactory WindowManager { get; set; }

        public IUipManager UipManager { get; set; }

        public ITrace Trace => this;

        public IOpenDefaultApplication OpenDefaultApplication => null;

        public IAuditTrail AuditTrail => null;

        public Version Version => typeof(UiHostSite).Assembly.GetName().Version;

        public void ShowStatus(StatusCode statusCode, params string[] arguments)
        {
            _Log.Info(string.Format("Status: {0} {1}", statusCode, string.Join(" ", arguments)));
        }

        public void ShowStatus(string statusText)
        {
            _Log.Info("Status: " + statusText);
        }

        public IAsyncResult BeginGetUipStartupInfo(Guid functionId, AsyncCallback asyncCallback, object asyncState)
        {
            throw new NotSupportedException("The package has no UIP " + functionId + ".");
        }

        public UipStartupInfo EndGetUipStartupInfo(IAsyncResult asyncResult)
        {
            throw new NotSupportedException("The package has no UIP.");
        }

        public void TraceEvent(TraceEventTypes eventType, string classification, string message)
        {
            Write(eventType, classification + " " + message);
        }

        public void TraceData(TraceEventTypes eventType, string classification, string message, params object[] data)
        {
            Write(eventType, string.Format("{0} {1} {2}", classification, message, string.Join(", ", data ?? new object[0])));
        }

        private void Write(TraceEventTypes eventType, string message)
        {
            if (eventType == TraceEventTypes.Critical || eventType == TraceEventTypes.Error)
            {
                _Log.Error(message);
            }
            else
            {
                _Log.Debug(message);
            }
        }
    }
}
