using HandyControl.Controls;
using weltator.module.runnable;
using weltator.util;
using System.Windows;

namespace weltator.view.dialog
{
    /// <summary>
    /// Alert dialog that counts down ten seconds and then closes itself and shuts down through
    /// ProcessUtils. Its one remaining button, labelled cancel, only closes the dialog, which stops
    /// the countdown.
    /// </summary>
    public class ShutdownDialog : AlertDialog
    {
        public ShutdownDialog(Window owner) : base(owner)
        {
            // Returning true from the callback stops the countdown, which happens on the first
            // tick after the dialog closes. Returning false keeps it running.
            TaskManager.Countdown(cur =>
            {
                if (isClosed)
                    return true;//终止倒计时
                                //更新ui,并告知是否可以进行下一次操做
                RunOnUiThread(() =>
                {
                    // A cancel may come between this tick and its UI action.
                    if (isClosed) return;
                    // When cur is 0, the dialog closes and then calls ProcessUtils.Shutdown.
                    if (cur > 0)
                    {
                        tvHint.Text = string.Format("{0}秒后自动关机", cur);
                    }
                    else
                    {
                        Close();
                        ProcessUtils.Shutdown();
                    }
                });
                return false;//继续倒计时
            }, 10);
            //设置提示文字
            tvHint.Text = "10秒后自动关机";
            SetClickListener(Close, null);
            tbSure.Text = "取消(Enter)";
            btCancel.Visibility = Visibility.Collapsed;
            // The first grid column is removed along with the hidden cancel button, leaving only
            // the column of the remaining button.
            Grid.ColumnDefinitions.RemoveAt(0);

        }

    }
}
