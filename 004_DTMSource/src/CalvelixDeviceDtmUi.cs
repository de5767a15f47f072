using System;
using System.Windows.Threading;
using CALVELIX.Bo.DTMBO;
using CALVELIX.Ui.ViewModel;
using uDTM.Common;
using uDTM.Core2;
using uDTM.DataTypes;
using uDTMBase.Common;

namespace CALVELIX.Ui
{
    /// <summary>
    /// The UI of the CALVELIX device DTM that the FDT frame opens: the frame hands in the connector to the DTM,
    /// and its responses go back through <see cref="UiDmsHandler"/>.InvokeFdiResponse; the host view model shows the device.
    /// The UI hands its handler to its DTM, and its status bar follows the DTM's state, status bar messages and device status.
    /// </summary>
    public class CalvelixDeviceDtmUi : IDisposable
    {
        private readonly CalvelixDeviceDtm _Dtm;

        public CalvelixDeviceDtmUi(CalvelixDeviceDtm dtm, IUDtmUIConnector2 dtmUIConnector, ILogger logger)
        {
            _Dtm = dtm;
            UiDmsHandler = new UiDmsHandler(dtmUIConnector, logger);
            // The DTM sends its responses through this handler. Dispose sets it back to null
            // before the handler itself is disposed.
            dtm.UiDmsHandler = UiDmsHandler;
            var packageInfo = dtm.BOModel.PackageInfo;
            HostViewModel = new DeviceUiHostViewModel(UiDmsHandler, packageInfo, dtm.DtmInfo, Dispatcher.CurrentDispatcher,
                packageInfo.InstanceInfo.EntryPoints, logger);

            // These handlers are subscribed only after HostViewModel exists, since both of them
            // reach its status bar.
            dtm.DtmInfo.StateChanged += OnStateChanged;
            dtm.StatusbarInfo += OnStatusbarInfo;
            // If the DTM is already connected when the UI opens, no StateChanged to DTMConnected
            // follows, so the device status is asked for here.
            if (dtm.DtmInfo.StateMachine == DTMState.DTMConnected)
            {
                UpdateDeviceStatus();
            }
        }

        public UiDmsHandler UiDmsHandler { get; }

        public DeviceUiHostViewModel HostViewModel { get; }

        /// <summary>Closes the UI: the DTM forgets its handler and the status bar stops following the DTM.</summary>
        public void Dispose()
        {
            // Unsubscribing first means no DTM event reaches the view model after it is disposed.
            _Dtm.DtmInfo.StateChanged -= OnStateChanged;
            _Dtm.StatusbarInfo -= OnStatusbarInfo;
            HostViewModel.Dispose();
            // The DTM drops its reference before the handler is disposed, so it never holds a
            // disposed handler.
            _Dtm.UiDmsHandler = null;
            UiDmsHandler.Dispose();
        }

        /// <summary>Connected, the DTM is asked for the device status too.</summary>
        private void OnStateChanged(DTMState state)
        {
            HostViewModel.FdtStatusBarViewModel.UpdateStatusBarInfo();
            if (state == DTMState.DTMConnected)
            {
                UpdateDeviceStatus();
            }
        }

        private void OnStatusbarInfo(StatusBarEventTypes eventType, string info)
        {
            HostViewModel.FdtStatusBarViewModel.UpdateCommunicationStatus(info);
        }

        /// <summary>Runs the device status job and shows its answer in the status bar, if the UI is still open.</summary>
        private void UpdateDeviceStatus()
        {
            // The answer can come after Dispose. The ?. skips the update once the view model has
            // set its status bar to null.
            _Dtm.BOModel.BeginGetDeviceStatus(asyncResult =>
                HostViewModel.FdtStatusBarViewModel?.UpdateDeviceStatus(DeviceHealth(_Dtm.BOModel.EndGetDeviceStatus(asyncResult).DtmDeviceStatus.StatusFlag)), null);
        }

        /// <summary>The status bar's health of the job's status flag (JobGetDeviceStatus.GetDeviceStatusFlag read back).</summary>
        private static int DeviceHealth(StatusFlag statusFlag)
        {
            // These values match the cases of FdtStatusBarViewModel.UpdateDeviceStatus: 5 good, 4
            // maintenance required, 2 function check, 1 failure. Any other flag gives -1, which is
            // shown as not supported.
            switch (statusFlag)
            {
                case StatusFlag.GreenIntense:
                    return 5;
                case StatusFlag.Green:
                    return 4;
                case StatusFlag.RedBlink:
                    return 2;
                case StatusFlag.RedIntense:
                    return 1;
                default:
                    return -1;
            }
        }
    }
}
