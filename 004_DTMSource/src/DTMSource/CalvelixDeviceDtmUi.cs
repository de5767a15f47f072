using System.Windows.Threading;
using CALVELIX.Bo.DTMBO;
using CALVELIX.Ui.ViewModel;
using uDTM.Common;
using uDTM.Core2;

namespace CALVELIX.Ui
{
    /// <summary>
    /// The UI of the CALVELIX device DTM that the FDT frame opens: the frame hands in the connector to the DTM,
    /// and its responses go back through <see cref="UiDmsHandler"/>.InvokeFdiResponse; the host view model shows the device.
    /// </summary>
    public class CalvelixDeviceDtmUi
    {
        public CalvelixDeviceDtmUi(CalvelixDeviceDtm dtm, IUDtmUIConnector2 dtmUIConnector, ILogger logger)
        {
            UiDmsHandler = new UiDmsHandler(dtmUIConnector, logger);
            var packageInfo = dtm.BOModel.PackageInfo;
            HostViewModel = new DeviceUiHostViewModel(UiDmsHandler, packageInfo, dtm.DtmInfo, Dispatcher.CurrentDispatcher,
                packageInfo.InstanceInfo.EntryPoints, logger);
        }

        public UiDmsHandler UiDmsHandler { get; }

        public DeviceUiHostViewModel HostViewModel { get; }
    }
}
