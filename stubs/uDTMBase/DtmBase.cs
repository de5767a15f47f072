// Stand-in for the maker's uDTMBase framework (DTM information and state, the device DTM base and its business-object contract), which can't be had: see README.md.
using System;
using uDTM.Common.DtmCommunication;
using uDTM.Core;
using uDTMBase.Common;

namespace uDTMBase.Common
{
    /// <summary>What the frame told the DTM about itself, its user and its data set.</summary>
    public class DtmInfo
    {
        private DTMState _StateMachine;

        /// <summary>Raised when the DTM's state is set.</summary>
        public event Action<DTMState> StateChanged;

        public string AppDataPath { get; set; }

        public uint LanguageID { get; set; }

        public UserInfo UserInfo { get; set; }

        public DTMState StateMachine
        {
            get
            {
                return _StateMachine;
            }
            set
            {
                _StateMachine = value;
                StateChanged?.Invoke(value);
            }
        }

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
    /// <summary>The frame's dialogs: the frame shows a serialised <see cref="FDTUserMessage"/> to its user and answers the <see cref="ResultMessage"/> chosen.</summary>
    public interface IFdtDialog
    {
        string UserDialog(string userMessage);
    }

    /// <summary>The device DTM: it talks to the frame, is its UI connector (see DtmUiConnector.cs), and tells the DTM UI's status bar what it does.</summary>
    public abstract partial class UDeviceDtm : IOnlineCommunication, IUDtmUIConnector
    {
        public event Action<StatusBarEventTypes, string> StatusbarInfo;

        /// <summary>The frame that started the DTM; the frame sets it.</summary>
        public IFdtDialog Frame { get; set; }

        /// <summary>Hands the user message to the frame, which shows it, and answers what the frame answers.</summary>
        public string ShowUserDialog(string userMessage)
        {
            return Frame.UserDialog(userMessage);
        }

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
