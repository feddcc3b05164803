/*
 * Reads and writes key values in an INI file through the Win32 private-profile functions, using
 * the path given at construction for every call.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace MagicalFinder.WPF
{
    // INIのセクションをIndexerで取り出すサンプル
    public class IniFile
    {
        private string filePath;

        public IniFile(string filePath)
        {
            this.filePath = filePath;
        }

        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileString")]
         private static extern int GetPrivateProfileString(
           string lpApplicationName,
           string lpKeyName,
           string lpDefault,
           System.Text.StringBuilder lpReturnedstring,
           int nSize,
           string lpFileName);

         [DllImport("kernel32.dll", EntryPoint = "WritePrivateProfileString")]
         private static extern int WritePrivateProfileString(
           string lpApplicationName,
           string lpKeyName,
           string lpstring,
           string lpFileName);

        // Indexerでセクションを見る
        public string this[string section, string key]
        {
           get
           {
              // The buffer holds 256 characters, so longer values come back cut short, and a
              // missing key yields an empty string.
              System.Text.StringBuilder retVal = new System.Text.StringBuilder(256);
              IniFile.GetPrivateProfileString(section, key, string.Empty, retVal, retVal.Capacity, this.filePath);
              return retVal.ToString();
           }
           set
           {
              // The Win32 return value is ignored, so a write that fails raises nothing here.
              IniFile.WritePrivateProfileString(section, key, value, this.filePath);
           }
        }

        // Arg3：見つからなかったときの補てん文字列
        public string GetValue(string section, string key, string defaultvalue) {
            // Same read as the indexer, but a missing key returns defaultvalue instead of an empty
            // string; the 256-character limit still applies.
            System.Text.StringBuilder retVal = new System.Text.StringBuilder(256);
            IniFile.GetPrivateProfileString(section, key, defaultvalue , retVal, retVal.Capacity, this.filePath);
            return retVal.ToString();
        }
    }
}
