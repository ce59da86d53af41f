using weltator.@global;
using weltator.dorvovik;
using weltator.module.other;
using weltator.module.runnable;
using weltator.module.runnable.task;
using weltator.net.result;
using weltator.util;
using weltator.view.control.keyboard;
using weltator.view.dialog;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace weltator.view.window
{
    /// <summary>
    /// The program's first window: staff login, then the start-up loading, then PrepareWindow.
    /// Online: CheckAlreadyLoginTask → LoginTask → update check → AfterLogin.
    /// Offline (LoginTask gives RESULT_OFFLINE): OfflineLoginTask → AfterLogin.
    /// AfterLogin: watchers, customer screen, products, version report, PrepareWindow.
    /// </summary>
    public partial class LoginWindow : BaseWindow, KeyboardEventListener
    {
        /// <summary>
        /// Set by PrepareWindow when the staff is still logged in: the window then also offers to
        /// go back. It is set after the constructor, so it is read once the window has loaded.
        /// </summary>
        public bool mIsLogined;

        /// <summary>
        /// The field the keypad and the full keyboard type into.
        /// </summary>
        private TextBox mInput;

        public LoginWindow()
        {
            InitializeComponent();
        }

        protected override void InitView()
        {
            FullScreen(false);
            tbPsw.SetPasswordType();
            mInput = tbShopId;
            crlKeyboard.SetListener(this);
            FullKeyboard.ActionInput = OnClickNum;
            FullKeyboard.ActionFun = (s) =>
            {
                switch (s)
                {
                    case "退格":
                        OnClickBackspace();
                        break;
                    case "确定":
                        OnClickConfirm();
                        break;
                    case "清空":
                        mInput.Clear();
                        break;
                }
            };
            // IsDefault makes Enter click it as well.
            btLogin.Click += (sender, args) => Login();
            btBack.Click += (sender, args) => ShowPrepareWindow();
            btShutdown.Click += (sender, args) => new ShutdownDialog(this).ShowDialog();
            Loaded += (sender, args) => btBack.Visibility = mIsLogined ? Visibility.Visible : Visibility.Collapsed;

            // App's crash dialog sets this before restarting the program, which brings the staff
            // back here to log in anew.
            if (Config.Get("reLoginFlag", "false").Equals("true"))
            {
                Config.Set("reLoginFlag", "false");
                tvStatus.Text = "程序已重新启动，请重新登录";
            }
        }

        private void Login()
        {
            var shopId = tbShopId.Text.Trim();
            var staffNo = tbStaffNo.Text.Trim();
            var psw = tbPsw.Text;
            SetBusy(true);
            TaskManager.Get().Enqueue(new CheckAlreadyLoginTask(shopId, staffNo), result =>
            {
                if (!result.IsSucceed)
                {
                    Fail(result.ErrMsg);
                    return;
                }
                if (result.Data.already())
                {
                    // Logged in on another device: the staff decides whether to log in here too.
                    var goOn = false;
                    new AlertDialog(this).SetHint(result.Data.getLoginMsg()).SetText("继续登录")
                        .SetClickListener(() => goOn = true).ShowDialog();
                    if (!goOn)
                    {
                        SetBusy(false);
                        return;
                    }
                }
                OnlineLogin(shopId, staffNo, psw);
            });
        }

        private void OnlineLogin(string shopId, string staffNo, string psw)
        {
            var task = new LoginTask(shopId, staffNo, psw);
            task.SetListener(hint => RunOnUiThread(() => tvStatus.Text = hint));
            TaskManager.Get().Enqueue(task, result =>
            {
                if (!result.IsSucceed)
                {
                    Fail(result.ErrMsg);
                    return;
                }
                if (result.Data == LoginTask.RESULT_OFFLINE)
                {
                    OfflineLogin(shopId, staffNo, psw);
                    return;
                }
                Global.sOfflineMode = false;
                CheckUpdate();
            });
        }

        /// <summary>
        /// The server could not be reached: the staff logs in against the data of the last login.
        /// </summary>
        private void OfflineLogin(string shopId, string staffNo, string psw)
        {
            TaskManager.Get().Enqueue(new OfflineLoginTask(shopId, staffNo, psw), result =>
            {
                if (!result.IsSucceed)
                {
                    Fail(result.ErrMsg);
                    return;
                }
                Global.sOfflineMode = true;
                AfterLogin();
            });
        }

        /// <summary>
        /// Offers a newer version of the program: download and start it, or ignore that version
        /// from now on. Without one, the start goes on.
        /// </summary>
        private void CheckUpdate()
        {
            TaskManager.Get().Enqueue(new QueryLatestVersionTask(), result =>
            {
                var soft = result.Data;
                if (!result.IsSucceed || soft == null)
                {
                    AfterLogin();
                    return;
                }
                var update = false;
                new AlertDialog(this).SetHint("发现新版本" + soft.version_name + "：" + soft.description)
                    .SetText("立即更新", "忽略此版本")
                    .SetClickListener(() => update = true,
                        () => LocalData.Put(LocalDataKey.IGNORE_UPDATE_VERSION, soft.version_name))
                    .ShowDialog();
                if (update)
                {
                    DownloadUpdate(soft);
                }
                else
                {
                    AfterLogin();
                }
            });
        }

        private void DownloadUpdate(QueryLatestVersionResult.Result soft)
        {
            tvStatus.Text = "正在下载新版本" + soft.version_name + "...";
            var task = new DownLoadTask(soft.soft_url);
            task.Progress = (done, total) => RunOnUiThread(() => ShowProgress(done, total));
            TaskManager.Get().Enqueue(task, result =>
            {
                if (!result.IsSucceed)
                {
                    ToastWarning(result.ErrMsg);
                    AfterLogin();
                    return;
                }
                // The downloaded package installs the new version; this program makes way for it.
                Process.Start(result.Data);
                Application.Current.Shutdown();
            });
        }

        private void AfterLogin()
        {
            // LoginTask's OrderEventBus.Init dropped every order watcher, so the op detail log
            // registers again here.
            OpDetailUtils.Get().RegisterEventWatcher();
            OpEventBus.Get().Register(OpDetailUtils.Get());
            QtUtils.Get().Init();
            tvStatus.Text = "正在加载商品，请稍后...";
            var task = new LoadProListTask();
            task.SetProcessListener((cur, total) => RunOnUiThread(() => ShowProgress(cur, total)));
            TaskManager.Get().Enqueue(task, result =>
            {
                if (!result.IsSucceed)
                {
                    Fail(result.ErrMsg);
                    return;
                }
                // A failed version report does not stop the start.
                TaskManager.Get().Enqueue(new QueryAndReportVerIdTask(), report => ShowPrepareWindow());
            });
        }

        private void ShowPrepareWindow()
        {
            new PrepareWindow().Show();
            Close();
        }

        private void ShowProgress(double cur, double total)
        {
            pbLoading.Maximum = total;
            pbLoading.Value = cur;
        }

        private void SetBusy(bool busy)
        {
            btLogin.IsEnabled = !busy;
        }

        private void Fail(string msg)
        {
            ToastWarning(msg);
            tvStatus.Text = "";
            pbLoading.Value = 0;
            SetBusy(false);
        }

        private void OnInputFocus(object sender, RoutedEventArgs e)
        {
            mInput = (TextBox)sender;
        }

        private void ShowFullKeyboard(object sender, MouseButtonEventArgs e)
        {
            FullKeyboard.Visibility = Visibility.Visible;
        }

        public void OnClickNum(string num)
        {
            mInput.AppendText(num);
            mInput.Focus();
            mInput.CaretIndex = mInput.Text.Length;
        }

        public void OnClickDot()
        {
        }

        public void OnClickBackspace()
        {
            var text = mInput.Text;
            if (text.Length > 0) mInput.Text = text.Substring(0, text.Length - 1);
        }

        public void OnClickFunctionButton()
        {
        }

        public void OnClickConfirm()
        {
            if (btLogin.IsEnabled) Login();
        }
    }
}
