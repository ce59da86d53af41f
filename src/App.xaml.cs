/*
 * Makes sure only one copy of the app runs, using a named mutex. The check is skipped when
 * restartFlag is set, which is how a restart lets its new process start. Startup may also set up
 * log4net and registers handlers for unhandled exceptions. For exceptions on the UI thread, a
 * release build posts a report to the server, while a debug build shows a dialog that can restart
 * the app. Restart and that dialog both set restartFlag before starting the new process.
 */
using System;
using System.Windows;
using weltator.util;
using weltator.net.Result;

namespace weltator
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {

        /// <summary>
        /// SetLastError is needed so GetLastWin32Error can tell whether the named mutex already
        /// existed.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr CreateMutex(int lpSecurityAttributes, bool bInitialOwner,string lpName);
        const int ERROR_ALREADY_EXISTS = 183;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // If another process already created this mutex, the call opens the existing one and
            // sets the last error to ERROR_ALREADY_EXISTS.
            IntPtr ptr = CreateMutex(0, true, "星辰自助购");
            if (System.Runtime.InteropServices.Marshal.GetLastWin32Error() == ERROR_ALREADY_EXISTS)
            {
                // A "true" restartFlag means this process was started by a restart, and the old
                // process may still hold the mutex.
                if (!Config.Get("restartFlag", "false").Equals("true"))
                {
                    MessageBox.Show("程序已经运行！");
                    Current.Shutdown();
                    return;
                }
            }

            // The flag is cleared so that a later manual second launch is blocked again.
            Config.Set("restartFlag", "false");


            String IsWriteLog = System.Configuration.ConfigurationSettings.AppSettings["IsWriteLog"];
            if (IsWriteLog == "1")
            {
                // The log4net config path is the application base directory joined to the
                // "log4net" app setting.
                String appPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase+ System.Configuration.ConfigurationSettings.AppSettings["log4net"];
                System.IO.FileInfo fi = new System.IO.FileInfo(appPath);
                log4net.Config.XmlConfigurator.Configure(fi);
            }

            DispatcherUnhandledException += (sender, args) =>
            {
                var exception = args.Exception;
                LogHelper.Error(exception, "程序崩溃异常");
                //捕捉异常，避免闪退
                args.Handled = true;
                HandleException(exception);
            };

            // This handler only logs, because exceptions from other threads are not marked handled
            // here.
            AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
            {
                LogHelper.Warn(JsonUtils.toJson(args.ExceptionObject), "子线程序崩溃异常");
            };
        }

        private static void HandleException(Exception exception)
        {
            if (!Debug.debug)
            {
                Map<String, String> hashMap = new Map<String, String>();
                hashMap.Put("msg", "pos代码异常");
                hashMap.Put("data", JsonUtils.toJson(new Map<String, Object>
                {
                    {"exception",exception.Message},
                    {"source",exception.Source},
                    {"className",exception.GetType().FullName },
                    {"data",exception.Data },
                    {"stackTrace",exception.StackTrace },
                }));
                // The post's result is not checked, so a failed report is silent.
                net.RestSharp.HttpRequester.Post<LorsaliaResult<Object>>(net.ApiClient.COMMIT_LOG, hashMap);
            }
            else
            {
                module.runnable.TaskManager.RunOnUiThread(() => {
                    view.dialog.AlertDialog alertDialog = new view.dialog.AlertDialog(null);
                    // The second listener sets both flags before restarting, so the new instance
                    // gets past the mutex check.
                    alertDialog.SetClickListener(alertDialog.Close,()=>
                    {
                        //安全退出
                        Config.Set("reLoginFlag", "true");
                        Config.Set("restartFlag", "true");
                        System.Windows.Forms.Application.Restart();
                        Current.Shutdown();
                    });
                    alertDialog.SetHint("发生异常：" + exception.StackTrace).SetText("继续使用", "重新登录");
                    alertDialog.ShowDialog();
                });
            }
        }

        public static void Restart()
        {
            // Same order as in HandleException: set the flag first, then start the new process,
            // then shut this one down.
            Config.Set("restartFlag", "true");
            System.Windows.Forms.Application.Restart();
            Current.Shutdown();
        }
    }
}
