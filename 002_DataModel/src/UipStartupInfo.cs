using System;
using System.Linq;
using uFDI.Infrastructure;
using uFDI.Infrastructure.DeviceAccess;
using uFDI.Infrastructure.Datatypes;
using uFDI.Infrastructure.Frame;

namespace Fdi.Ui
{
    /// <summary>
    /// Holds information about the device for use by a uip.
    /// </summary>
    public sealed class UipStartupInfo
    {
        /// <summary>
        /// Key of the host property that must be present with a non-empty value, or the constructor
        /// throws.
        /// </summary>
        internal const string LocalClientDataPathKey = "LocalClientDataPath";

        /// <summary>
        /// Creates a <see cref="UipStartupInfo"/> instance.
        /// </summary>
        /// <param name="uipHtmlOrAssemblyPath">HTML/Assembly file path of the uip.</param>
        /// <param name="title">Title of device.</param>
        /// <param name="requiresModalUi">Determines whether the uip requires modal ui.</param>
        /// <param name="systemLabel">Determines the type (Hart,Generic,Profibus etc) of the uip for management convenince,
        /// references the language string to be used.</param>
        /// <param name="deviceAccess">Information about the device on which the uip is being opened, with multi explorers.</param>
        /// <param name="userSettings">Contains user settings.</param>
        /// <param name="hostProperties">Contains host properties.</param>
        /// <param name="cpuInformation">Machine name and the logon context to distinguish
        /// which machine and thread this uip has been opened from.
        /// Format of the this information should be same with UIPIdentifierStruct.CPUInformation of Technology DTM.
        /// </param>
        /// <param name="fdiRuntimeIdentifier">Only .NET Framework CLR4 can be used.</param>
        public UipStartupInfo(
            string uipHtmlOrAssemblyPath,
            string title,
            bool requiresModalUi,
            string systemLabel,
            IDeviceAccess deviceAccess,
            IUserSettings userSettings,
            uDTMList<HostProperty> hostProperties,
            string cpuInformation,
            string fdiRuntimeIdentifier = ".NET Framework CLR4")
        {
            // An empty path is rejected too, though it is reported as an ArgumentNullException.
            // IsHtmlUip relies on AssemblyPath never being null.
            if( string.IsNullOrEmpty(uipHtmlOrAssemblyPath) )
            {
                //The assembly path is required.
                throw new ArgumentNullException("uipHtmlOrAssemblyPath");
            }

            if (deviceAccess == null)
            {
                throw new ArgumentNullException("deviceAccess");
            }

            if (userSettings == null)
            {
                throw new ArgumentNullException("userSettings");
            }

            // Must stay after the deviceAccess null check, since it dereferences deviceAccess. The
            // name passed is the property's, not a constructor parameter's.
            if (deviceAccess.DeviceModel == null)
            {
                //The device modal is required.
                throw new  ArgumentNullException("DeviceModel");
            }

            if (deviceAccess.AccessControl == null)
            {
                //The access control is required.
                throw new ArgumentNullException("AccessControl");
            }

            // Must come before AreHostPropertiesValid, which enumerates the list without a null
            // check.
            if( hostProperties == null )
            {
                throw new ArgumentNullException("hostProperties");
            }

            // Fails when the LocalClientDataPath entry is missing or its value is null or empty.
            // If the key appears more than once, only the first entry counts.
            if (AreHostPropertiesValid(hostProperties) == false)
            {
                throw new FdiInvalidArgumentsException("hostProperties does not contain valid LocalClientDataPath.");
            }

            if( string.IsNullOrEmpty(fdiRuntimeIdentifier) )
            {
                throw new ArgumentNullException("fdiRuntimeIdentifier");
            }
            
            this.AssemblyPath = uipHtmlOrAssemblyPath;
            // Title, system label and CPU information are not validated and may be null or empty.
            this.Title = title;
            this.RequiresModalUi = requiresModalUi;
            this.SystemLabel = systemLabel;
            this.DeviceAccess = deviceAccess;
            this.UserSettings = userSettings;
            this.HostProperties = hostProperties;
            this.CpuInformation = cpuInformation;
            this.FdiRuntimeIdentifier = fdiRuntimeIdentifier;
        }
        

        /// <summary>
        /// Gets the assembly path of the uip.
        /// </summary>
        public string AssemblyPath { get; private set; }

        /// <summary>
        /// Gets the title of device.
        /// </summary>
        public string Title { get; private set; }

        /// <summary>
        /// Gets a value determines whether the uip requres modal ui.
        /// </summary>
        public bool RequiresModalUi { get; private set; }

        /// <summary>
        /// Gets the type (Hart,Generic,Profibus etc) of the uip for management convenince,
        /// references the language string to be used by this uip.
        /// </summary>
        public string SystemLabel { get; private set; }

        /// <summary>
        /// Gets the device access information.
        /// </summary>
        public IDeviceAccess DeviceAccess { get; private set; }

        /// <summary>
        /// Gets an instance of object to be used for getting user settings information.
        /// </summary>
        public IUserSettings UserSettings { get; private set; }

        /// <summary>
        /// Gets the list of key-value pair that contains host properties.
        /// </summary>
        public uDTMList<HostProperty> HostProperties { get; private set; }

        /// <summary>
        /// Machine name and the logon context to distinguish 
        /// which machine and thread this uip has been opened from.
        /// </summary>
        public string CpuInformation { get; set; }

        /// <summary>
        /// Runtime identifier provides information about which runtime environment the uip currently runs in.
        /// </summary>
        public string FdiRuntimeIdentifier { get; private set; }

        /// <summary>
        /// Gets if the uip to be launched is a html uip.
        /// </summary>
        public bool IsHtmlUip
        {
            get
            {
                // The comparison is case- and culture-sensitive, so "Ui.DLL" or "Ui.exe" is
                // treated as an HTML uip. Only a path ending exactly in ".dll" counts as an
                // assembly.
                return (this.AssemblyPath.EndsWith(".dll") == false);
            }
        }

        private bool AreHostPropertiesValid(uDTMList<HostProperty> hostProperties)
        {

            HostProperty localClientPath
                = hostProperties.Where(x => x.Key == UipStartupInfo.LocalClientDataPathKey).FirstOrDefault();


            // FirstOrDefault gives null when no entry matches. The null-conditional turns that
            // into a null value, so a missing key and an empty value both fail.
            if (string.IsNullOrEmpty(localClientPath?.Value))
            {
                return false;
            }
            
            return true;
        }
    }
}
