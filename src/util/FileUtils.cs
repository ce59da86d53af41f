using System;
using System.IO;

namespace weltator.util
{
    public static class FileUtils
    {
        /// <summary>
        /// Never throws; false when the file could not be deleted.
        /// </summary>
        public static bool DeleteFile(string path)
        {
            try
            {
                if (File.Exists(path)) File.Delete(path);
                return true;
            }
            catch (Exception e)
            {
                LogHelper.Warn("DeleteFile " + path, e);
                return false;
            }
        }

        /// <summary>
        /// Copies src into dest recursively, creating dest and overwriting files.
        /// </summary>
        public static void CopyDir(string src, string dest)
        {
            Directory.CreateDirectory(dest);
            foreach (var file in Directory.GetFiles(src))
                File.Copy(file, Path.Combine(dest, Path.GetFileName(file)), true);
            foreach (var dir in Directory.GetDirectories(src))
                CopyDir(dir, Path.Combine(dest, Path.GetFileName(dir)));
        }
    }
}
