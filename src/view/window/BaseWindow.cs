using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using weltator.module.hotkey;
using weltator.module.runnable;
using weltator.util;

namespace weltator.view.window
{
    /// <summary>
    /// Root of every window and dialog. InitData, InitView and AfterInit run in that order as soon as
    /// InitializeComponent has loaded the XAML, so the named elements are there and the fields the
    /// constructor set before InitializeComponent can be read.
    /// </summary>
    public class BaseWindow : Window
    {
        /// <summary>
        /// Set once the window is closing for good. Timer threads read it.
        /// </summary>
        protected volatile bool isClosed;

        protected bool Scaled { get; set; }

        protected virtual void InitData()
        {
        }

        protected virtual void InitView()
        {
        }

        protected virtual void AfterInit()
        {
        }

        /// <summary>
        /// Esc that no hotkey took; true marks it handled.
        /// </summary>
        protected virtual bool OnEscKeyDown()
        {
            return false;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            InitData();
            InitView();
            AfterInit();
        }

        /// <summary>
        /// The hotkeys registered for this window come first, before any control sees the key.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (HotKeyManager.Get().handle(this, e)) return;
            if (e.Key == Key.Escape && !e.Handled && OnEscKeyDown())
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Done on Closing, not Closed, because some windows override OnClosed without calling base.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (e.Cancel) return;
            isClosed = true;
            HotKeyManager.Get().unRegister(this);
        }

        protected void PostDelay(Action action, int delay = 50, bool runOnUiThread = true)
        {
            TaskManager.PostDelay(action, delay, runOnUiThread);
        }

        protected void RunOnUiThread(Action action)
        {
            Dispatcher.Invoke(action);
        }

        protected void ToastWarning(string msg, int seconds = 2)
        {
            Toast.Warning(msg, seconds);
        }

        protected void ToastSuccess(string msg, int seconds = 2)
        {
            Toast.Success(msg, seconds);
        }

        /// <summary>
        /// Covers the whole screen, as the kiosk runs, unless Debug turned that off; topmost also keeps
        /// it above other windows.
        /// </summary>
        protected void FullScreen(bool topmost)
        {
            if (!Debug.show_full_screen) return;
            WindowStyle = WindowStyle.None;
            WindowState = WindowState.Maximized;
            Topmost = topmost;
        }

        protected void CenterWindowOnScreen()
        {
            Left = (SystemParameters.PrimaryScreenWidth - Width) / 2;
            Top = (SystemParameters.PrimaryScreenHeight - Height) / 2;
        }
    }
}
