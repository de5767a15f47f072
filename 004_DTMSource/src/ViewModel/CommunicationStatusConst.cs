using System;
using uDTM.DataTypes;

namespace CALVELIX.Ui.ViewModel
{
    /// <summary>
    /// Communication Status Constants.
    /// </summary>
    public class CommunicationStatusConst
    {
        /// <summary>
        /// Gets a value indicating that the communication Channel is in Connected state.
        /// </summary>
        public const string Connected = "Connected";

        /// <summary>
        /// Gets a value indicating that the communication Channel is Disconnected.
        /// </summary>
        public const string Disconnected = "Disconnected";

        /// <summary>
        /// Gets a value indicating that the communication Channel is Not Connected.
        /// </summary>
        public const string NotConnected = "NotConnected";

        /// <summary>
        /// Gets a value indicating that the communication Channel is in Disturbed state.
        /// </summary>
        public const string Disturbed = "Disturbed";

		/// <summary>
		/// Gets a value indicating that the communication Channel is in Standby state.
		/// </summary>
		public const string Standby = "Standby";

        /// <summary>
        /// Gets a value indicating that the communication Channel is in Aborted state.
        /// </summary>
        public const string Aborted = "Aborted";

		/// <summary>
		/// Gets a value indicating that the communication Channel is in Invalid Device Type state.
		/// </summary>
	    public const string InvalidDevice = "InvalidDevice";

		/// <summary>
		/// Gets a value indicating that the communication Channel is in Connecting state.
		/// </summary>
	    public const string Connecting = "Connecting";

		/// <summary>
		/// Gets a value indicating that the communication Channel is in Checking state.
		/// </summary>
	    public const string Checking = "Checking";

		/// <summary>
		/// Gets a value indicating that the communication channel is Disconnecting state.
		/// </summary>
	    public const string Disconnecting = "Disconnecting";
    }

    /// <summary>
    /// Device Health Constants.
    /// </summary>
    public class DeviceHealthConst
    {
        /// <summary>
        /// Gets a value indicating that the device is in Failure state.
        /// </summary>
        public const string Failure = "Failure";

        /// <summary>
        /// Gets a value indicating that the device is in Checkfunction state.
        /// </summary>
        public const string Checkfunction = "Check function";

        /// <summary>
        /// Gets a value indicating that the device is in OutofSpecification state
        /// </summary>
        public const string Outofspecification = "Out of specification";

        /// <summary>
        /// Gets a value indicating that the device is in Maintenancerequired state.
        /// </summary>
        public const string Maintenancerequired = "Maintenance required";

        /// <summary>
        /// Gets a value indicating that the device is in Diagnosisactive state.
        /// </summary>
        public const string Diagnosisactive = "Diagnosis active";

        /// <summary>
        /// Gets a value indicating that the device is in Good state.
        /// </summary>
        public const string Good = "Good";
    }
}
