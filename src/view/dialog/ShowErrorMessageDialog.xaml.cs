using System;
using System.Windows;
using System.Windows.Input;

namespace weltator.view.dialog
{
    /// <summary>
    /// ShowErrorMessageDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ShowErrorMessageDialog : BaseDialog
    {
        private string ErrorMessage;
        private bool IsFace;
        private MicroPayDialog mFailedDialog;
        /// <summary>
        /// Six one-second ticks: the hint counts from 5 to 1, and the dialog closes after about 6
        /// s.
        /// </summary>
        private int timeCount = 6;
        public ShowErrorMessageDialog(string error, bool isface = false, Window owner = null) : base(owner)
        {
            ErrorMessage = error;
            IsFace = isface;
            mFailedDialog = owner as MicroPayDialog;
            InitializeComponent();
        }
        protected override void InitData()
        {

            FullScreen(false);
            util.ViewOnClick.OnClickDown(bdClose, delegate (object sender, MouseButtonEventArgs args)
            {
                Close();
                args.Handled = true;
            });
            ShowErrorMassage.Text = ErrorMessage;
            DelayClose();
        }



        private void DelayClose()
        {
            PostDelay(delegate
            {
                if (isClosed)
                {
                    return;
                }
                timeCount--;
                if (timeCount <= 0)
                {
                    Close();

                }
                else
                {
                    tbHintMessage.Text = "支付失败(" + timeCount + "S)";
                    DelayClose();
                }
            }, 1000, true);
        }

        /// <summary>
        /// Every close, whether timed or by button, opens a new modal scan dialog with the same
        /// face flag, and the owner and listeners of the scan dialog that failed, so a paid retry
        /// reaches the order and closes with the pay dialog. This call blocks until it closes.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            var retry = new MicroPayDialog(mFailedDialog?.Owner, IsFace) { ActionVerifyCoupon = mFailedDialog?.ActionVerifyCoupon };
            retry.SetListener(mFailedDialog?.mActionSucceed);
            retry.ShowDialog();


        }
    }
}
