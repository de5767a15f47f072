using System;
using Fdi.Ui;
using uFDI.Infrastructure.Frame;
using uFDI.Infrastructure.Frame.DefaultApplication;

namespace FdiUiHost
{
    /// <summary>
    /// The host's sites for the engine: window factory, UIP manager, trace and status. The device has no UIP.
    /// </summary>
    internal sealed class HostSite : IDeviceInstanceUiManagerClientSite, IDefaultUipManagerClientSite
    {
        public HostSite(ITrace trace)
        {
            Trace = trace;
        }

        public IDeviceWindowFactory WindowManager { get; set; }

        public IUipManager UipManager { get; set; }

        public ITrace Trace { get; }

        public IOpenDefaultApplication OpenDefaultApplication => null;

        public IAuditTrail AuditTrail => null;

        public Version Version => typeof(HostSite).Assembly.GetName().Version;

        public void ShowStatus(StatusCode statusCode, params string[] arguments)
        {
            Console.WriteLine("Status: {0} {1}", statusCode, string.Join(" ", arguments));
        }

        public void ShowStatus(string statusText)
        {
            Console.WriteLine("Status: " + statusText);
        }

        public IAsyncResult BeginGetUipStartupInfo(Guid functionId, AsyncCallback asyncCallback, object asyncState)
        {
            throw new NotSupportedException("The device has no UIP " + functionId + ".");
        }

        public UipStartupInfo EndGetUipStartupInfo(IAsyncResult asyncResult)
        {
            throw new NotSupportedException("The device has no UIP.");
        }
    }

    internal sealed class ConsoleTrace : ITrace
    {
        public void TraceEvent(TraceEventTypes eventType, string classification, string message)
        {
            Console.WriteLine("{0} {1} {2}", eventType, classification, message);
        }

        public void TraceData(TraceEventTypes eventType, string classification, string message, params object[] data)
        {
            Console.WriteLine("{0} {1} {2} {3}", eventType, classification, message, string.Join(", ", data ?? new object[0]));
        }
    }

    /// <summary>The UID renderer's status on the console; the console offers no way to cancel a progress.</summary>
    internal sealed class ConsoleStatus : IStatusUi
    {
        public event EventHandler ProgressCancelRequested
        {
            add { }
            remove { }
        }

        public void ShowStatus(StatusCode statusCode, params string[] arguments)
        {
            Console.WriteLine("Renderer status: {0} {1}", statusCode, string.Join(" ", arguments));
        }

        public void ShowStatus(string statusText)
        {
            Console.WriteLine("Renderer status: " + statusText);
        }

        public void UpdateProgress(bool isIndeteminante, int percentage)
        {
            Console.WriteLine(isIndeteminante ? "Renderer progress: busy" : "Renderer progress: " + percentage + " %");
        }
    }
}
