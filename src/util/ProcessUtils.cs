using System.Linq;

namespace weltator.util
{
    public static class ProcessUtils
    {
        /// <summary>
        /// 判断一个进程是否正在运行
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool isRunning(string name)
        {
            try
            {
                // The name is matched without the ".exe" extension. Any error is reported as not
                // running.
                var list = System.Diagnostics.Process.GetProcessesByName(name);
                return list.ToList().Count > 0;
            }catch
            {
                return false;
            }
        }

        /// <summary>
        /// 检查注册表是否存在：
        /// 判断注册表的可以直接对 Microsoft.Win32.RegistryKey 对象操作，
        /// 添加注册表主键用 SetValue 方法，
        /// 判断注册表是否为空用 GetValue 方法，
        /// 判断注册表是否存在用 OpenSubKey
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool CheckRegIsExist(string path)
        {
            // The path is relative to HKEY_LOCAL_MACHINE and is read only.
            var Key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path);
            Key?.Dispose();
            return Key != null ? true : false;
        }

        /// <summary>
        /// 计算机关机
        /// </summary>
        public static void Shutdown()
        {
            // In debug only the application exits. Otherwise Windows shuts down immediately, with
            // zero delay.
            if (Debug.debug)
            {
                System.Windows.Application.Current.Shutdown();
            }
            else
            {
                System.Diagnostics.Process.Start("shutdown", "-s -t 0");
            }
        }
    }
}
