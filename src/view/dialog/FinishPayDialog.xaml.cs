/*
 * Shows the payment-success notice and closes it either by itself after a countdown or at once
 * through the close button.
 */
using System.Windows;

namespace weltator.view.dialog
{
    /// <summary>
    /// 结账成功
    /// </summary>
    public partial class FinishPayDialog : BaseDialog
    {
        private int timeCount = 3; //自动关闭倒计时（秒）

        public FinishPayDialog(Window owner) : base(owner)
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            btClose.Click += (sender, args) =>
            {
                Close();
                args.Handled = true;
            };

            DelayClose();
        }

        /// <summary>
        /// Each tick reschedules itself one second later: starting from 3, the ticks show 2 and
        /// then 1, and the third tick closes. isClosed ends the chain after a manual close.
        /// </summary>
        private void DelayClose() {
            PostDelay(() =>
            {
                if (isClosed)
                {
                    return;
                }
                timeCount--;
                if (timeCount <= 0)
                {
                    Close();
                } else
                {
                    tbAutoClose.Text = "("+ timeCount +"秒后关闭)";
                    //重复
                    DelayClose();
                }
            }, 1000, true);
        }
    }
}
