/*
 * Reads and writes string settings in an INI file through the Win32 profile-string functions,
 * which do the section and key parsing.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace weltator.util
{
    static class Config
    {
        /// <summary>
        /// CharSet.Auto binds these to the Unicode entry points on NT-based Windows.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Auto)]
        private static extern long WritePrivateProfileString(string section, string key,
            string val, string filepath);

        [DllImport("kernel32", CharSet = CharSet.Auto)]
        private static extern long GetPrivateProfileString(string section, string key,
            string strDefault, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// Reads weltator_config.ini in the 32-bit system folder, section auto_shopping by default.
        /// A missing key returns def. Values are cut to fit the 1536-character buffer.
        /// </summary>
        public static string Get(string name, string def = "", string sect = "auto_shopping")
        {
            StringBuilder sb = new StringBuilder(1024 + 512);
            // SystemX86 resolves to SysWOW64 on 64-bit Windows and to System32 on 32-bit Windows,
            // so the file's location depends on the OS bitness.
            string SystemX32 = Environment.GetFolderPath(Environment.SpecialFolder.SystemX86);
            string iniPath = SystemX32 + "\\weltator_config.ini";
            // Passing sb.Capacity tells the API the buffer length, and it copies def into sb when
            // the key or file is absent.
            GetPrivateProfileString(sect, name, def, sb, sb.Capacity, iniPath);
            return sb.ToString();
        }

        /// <summary>
        /// Writes to the same file and default section that Get reads.
        /// </summary>
        public static void Set(string name, string val, string sect = "auto_shopping")
        {
            string SystemX32 = Environment.GetFolderPath(Environment.SpecialFolder.SystemX86);
            string iniPath = SystemX32 + "\\weltator_config.ini";
            WritePrivateProfileString(sect, name, val, iniPath);
        }
    }
}
