/*
 * Reads single values from an INI file through the Windows GetPrivateProfileString API, using the
 * path stored by the constructor.
 */
using System.Text;
using System.IO;
using System.Runtime.InteropServices;

namespace CALVELIX.Bo
{
    public class IniFileParser
    {
        public IniFileParser(string INIPath)
        {
            path = INIPath;
        }
        public string path;

        //Read Ini File using window native dll method
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        //To Read value 
        public string ReadValue(string Section, string Key)
        {
            StringBuilder temp = new StringBuilder(1024);
            // Longer values are cut to fit the 1024-character buffer, and the count returned by
            // the call is ignored.
            GetPrivateProfileString(Section, Key, "", temp, 1024, path);
            return temp.ToString();
        }
    }    
}
