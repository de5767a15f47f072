using System;
using CALVELIX.Bo.DTMBO.DeviceModel;
using uDTM.Common;
using uDTM.Common.JobManager;
using uDTMBase.Common;
using uDTMBase.DeviceDtm;
using uFdiDtm.DataContracts;
using uFdiDtm.DeviceBO.Interfaces;

namespace CALVELIX.Bo.DTMBO
{
    /// <summary>
    /// The CALVELIX device DTM that the FDT frame starts: it is the online communication of its business object,
    /// creates <see cref="DeviceDtmBOModel"/> with its DTM information and takes it through the DTM states.
    /// It is its UI's connector: the UI's requests run on the business object's FDI service.
    /// </summary>
    public class CalvelixDeviceDtm : UDeviceDtm
    {
        public const string DtmName = "CALVELIX";

        public CalvelixDeviceDtm(DtmInfo dtmInfo, ILogger logger)
        {
            DtmInfo = dtmInfo;
            // The business object gets this DTM as its online communication, no offline
            // communication, and the language from DtmInfo.
            BOModel = new DeviceDtmBOModel(this, null, dtmInfo, (int)dtmInfo.LanguageID, logger);
        }

        public DtmInfo DtmInfo { get; }

        public DeviceDtmBOModel BOModel { get; }

        /// <summary>The FDI service its UI's requests run on: the business object's.</summary>
        protected override IFdiService FdiService => BOModel.FdiService;

        /// <summary>Loads the device package of the DTM's application data folder.</summary>
        public bool Initialize(ErrorCallback errorCallback)
        {
            // Begin and End are called back to back, so Initialize blocks until the package load
            // ends.
            bool initialized = BOModel.EndInitialize(BOModel.BeginInitialize(DtmName, errorCallback, null, null));
            DtmInfo.StateMachine = initialized ? DTMState.DTMInitialized : DTMState.DTMNotInitialized;
            return initialized;
        }

        /// <summary>Enables communication and validates the device; the device is online when both succeed.</summary>
        public bool Connect(ErrorCallback errorCallback)
        {
            // This state is shown for the whole blocking connect.
            DtmInfo.StateMachine = DTMState.DTMDeviceConnectionEstablishment;
            // Because && short-circuits, validation runs only after communication is enabled. If
            // either step fails, the DTM goes back to Initialized and Offline.
            bool connected = BOModel.EndEnableCommunication(BOModel.BeginEnableCommunication(null, null))
                && BOModel.EndValidateDevice(BOModel.BeginValidateDevice(Guid.NewGuid(), errorCallback, null, null));
            BOModel.DeviceInfo = connected ? CommunicationStatus.Online : CommunicationStatus.Offline;
            DtmInfo.StateMachine = connected ? DTMState.DTMConnected : DTMState.DTMInitialized;
            return connected;
        }

        public bool Disconnect()
        {
            DtmInfo.StateMachine = DTMState.DTMDeviceDisconnecting;
            bool disconnected = BOModel.EndDisableCommunication(BOModel.BeginDisableCommunication(null, null));
            // The DTM ends Offline and Initialized even when disabling communication fails; the
            // result is only returned.
            BOModel.DeviceInfo = CommunicationStatus.Offline;
            DtmInfo.StateMachine = DTMState.DTMInitialized;
            return disconnected;
        }
    }
}
