/*
 * Keeps a UIP's user settings as a data-contract-serialized list in one file. Loading reads the
 * whole list back, and saving replaces the file with the given list.
 */
using System.IO;
using System.Runtime.Serialization;
using uFDI.Infrastructure.Datatypes;
using uFDI.Infrastructure.Frame;

namespace FdiUiHost
{
    /// <summary>The user settings a UIP loads and saves, kept in a file.</summary>
    internal sealed class UserSettingsFile : IUserSettings
    {
        /// <summary>
        /// One serializer for the list type serves both loading and saving.
        /// </summary>
        private readonly DataContractSerializer _serializer = new DataContractSerializer(typeof(uDTMList<UserSetting>));
        private readonly string _path;

        public UserSettingsFile(string path)
        {
            _path = path;
        }

        public uDTMList<UserSetting> LoadUserSettings()
        {
            if (!File.Exists(_path))
            {
                // Before the first save there is no file, so loading gives an empty list instead
                // of failing.
                return new uDTMList<UserSetting>();
            }

            using (var stream = File.OpenRead(_path))
            {
                return (uDTMList<UserSetting>)_serializer.ReadObject(stream);
            }
        }

        public void SaveUserSettings(uDTMList<UserSetting> settings)
        {
            using (var stream = File.Create(_path))
            {
                _serializer.WriteObject(stream, settings);
            }
        }
    }
}
