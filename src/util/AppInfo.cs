/*
 * Reads the executing assembly's version once and keeps it in a static string, so later calls
 * return the cached text.
 */
using System.Reflection;

namespace weltator.util
{
    internal static class AppInfo
    {
        private static string sVerNo = "";
        private static string sVerCode = "";

        public static string getVerNo()
        {
            if (string.IsNullOrEmpty(sVerNo)) sVerNo = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            return sVerNo;
        }
    }
}
