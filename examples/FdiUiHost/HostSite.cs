using System;
using System.IO;
using Fdi.Ui;
using Fdi.Ui.Common.Utilities;
using uFDI.Infrastructure.Datatypes;
using uFDI.Infrastructure.Frame;
using uFDI.Infrastructure.Frame.DefaultApplication;

namespace FdiUiHost
{
    /// <summary>
    /// The host's sites for the engine: window factory, UIP manager, trace and status; the device's UIP (its Plugin item)
    /// and the system's default application for the files a UIP opens.
    /// </summary>
    internal sealed class HostSite : IDeviceInstanceUiManagerClientSite, IDefaultUipManagerClientSite
    {
        /// <summary>The function id of the device's UIP: the Identifier of its Plugin item (stubs/uFDI/Device/Device.xml).</summary>
        private static readonly Guid DeviceUipFunctionId = new Guid("8f383e4c-e9e3-4a8f-a675-4740ef790ca3");

        /// <summary>The host's client data folder, a UIP's LocalClientDataPath and the working folder of its host program.</summary>
        private static readonly string LocalClientDataPath =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FdiUiHost");

        public HostSite(ITrace trace)
        {
            Trace = trace;
        }

        public IDeviceWindowFactory WindowManager { get; set; }

        public IUipManager UipManager { get; set; }

        /// <summary>The device a UIP accesses.</summary>
        public uFDI.Infrastructure.DeviceAccess.IDeviceAccess DeviceAccess { get; set; }

        public ITrace Trace { get; }

        public IOpenDefaultApplication OpenDefaultApplication { get; } = new DefaultApplication();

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

        /// <summary>
        /// The device's UIP: its signed assembly beside the host (stubs/DeviceUip), the device, the user settings (a file in
        /// the client data folder) and the LocalClientDataPath host property.
        /// </summary>
        public IAsyncResult BeginGetUipStartupInfo(Guid functionId, AsyncCallback asyncCallback, object asyncState)
        {
            if (functionId != DeviceUipFunctionId)
            {
                throw new NotSupportedException("The device has no UIP " + functionId + ".");
            }

            Directory.CreateDirectory(LocalClientDataPath);
            var startupInfo = new UipStartupInfo(
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeviceUip.dll"),
                "Device UIP",
                false,
                "Generic",
                DeviceAccess,
                new UserSettingsFile(Path.Combine(LocalClientDataPath, "UserSettings.xml")),
                new uDTMList<HostProperty>(new HostProperty { Key = "LocalClientDataPath", Value = LocalClientDataPath }),
                "MSIL");
            return new ManualAsyncResult<UipStartupInfo>(asyncCallback, asyncState, startupInfo);
        }

        public UipStartupInfo EndGetUipStartupInfo(IAsyncResult asyncResult) => ((ManualAsyncResult<UipStartupInfo>)asyncResult).Result;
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
