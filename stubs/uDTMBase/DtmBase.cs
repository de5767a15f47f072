// Stand-in for the maker's uDTMBase framework (DTM information and state, the device DTM base and its business-object contract), which can't be had: see README.md.
using System;
using uDTM.Common.DtmCommunication;
using uDTMBase.Common;

namespace uDTMBase.Common
{
    /// <summary>What the frame told the DTM about itself, its user and its data set.</summary>
    public class DtmInfo
    {
        public string AppDataPath { get; set; }

        public uint LanguageID { get; set; }

        public UserInfo UserInfo { get; set; }

        public DTMState StateMachine { get; set; }

        public string DtmDataState { get; set; }
    }

    public class UserInfo
    {
        public FDTUserInformation FDTUserInformation { get; set; }
    }

    public class FDTUserInformation
    {
        public string UserLevel { get; set; }
    }

    public enum DTMState
    {
        DTMNotInitialized,
        DTMInitialized,
        DTMDeviceConnectionEstablishment,
        DTMConnected,
        DTMDeviceDisconnecting,
        DTMDeviceTypeMismatch,
        DTMDeviceTypeUnknown,
        DTMUnderTermination,
        DTMTerminationFailed,
        DTMDisposed,
    }

    /// <summary>The data-set states the frame reports in <see cref="DtmInfo.DtmDataState"/>.</summary>
    public static class DtmDataState
    {
        public const string AllDataLoaded = "allDataLoaded";
    }

    public enum StatusBarEventTypes
    {
        Progress,
    }
}

namespace uDTMBase.DeviceDtm
{
    /// <summary>The device DTM: it talks to the frame and tells the DTM UI's status bar what it does.</summary>
    public class UDeviceDtm : IOnlineCommunication
    {
        public event Action<StatusBarEventTypes, string> StatusbarInfo;

        public void NotifyStatusbarInfo(StatusBarEventTypes eventType, string info)
        {
            StatusbarInfo?.Invoke(eventType, info);
        }
    }
}

namespace uDTMBase.DeviceDtm.DeviceModel
{
    public interface IUDeviceDtmBOModel
    {
    }
}
