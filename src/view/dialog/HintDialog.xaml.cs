/*
 * Shows a hint text set through SetHint, and closes in one of two ways. With shortcut keys
 * enabled, Esc or a click on btCancel closes it. Otherwise InitView starts a countdown that shows
 * the seconds left in tbCloseHint and closes the dialog after 180 ticks of one second.
 */
using HandyControl.Controls;
using System.Windows;
using System.Windows.Input;

namespace weltator.view.dialog
{
    public partial class HintDialog : BaseDialog
    {
        protected override void InitData()
        {
        }
 

        private bool isEnableShortcutKeys = true;
        private int timeCount = 180;
        public HintDialog(Window owner, bool isEnableShortcutKeys) : base(null)
        {
            this.isEnableShortcutKeys = isEnableShortcutKeys;
            InitializeComponent();

        }
        /// <summary>
        /// Esc closes the dialog only when shortcut keys are enabled, but true is returned in both
        /// cases.
        /// </summary>
        protected override bool OnEscKeyDown()
        {
            if (isEnableShortcutKeys)
                Close();
            return true;
        } 


        protected override void InitView()
        {
            if (isEnableShortcutKeys)
            {

                util.ViewOnClick.OnClickDown(btCancel, delegate (object sender, MouseButtonEventArgs e) { Close(); e.Handled = true; });
            }
            else
            {
                SetCloseTime();
            }
        }
        /// <summary>
        /// Each tick schedules the next by calling SetCloseTime again, so the chain ends once the
        /// dialog is closed or the count reaches zero. For example, from 180 the first tick shows
        /// 179 and the 180th tick closes.
        /// </summary>
        private void SetCloseTime()
        {
            PostDelay(delegate {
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
                    tbCloseHint.Text = timeCount + "秒后关闭";
                    SetCloseTime();
                }

            }, 1000, true);
        }
        /// <summary>
        /// Returns this so the call can be chained onto the constructor.
        /// </summary>
        public HintDialog SetHint(string hint)
        {
            tvTitle.Text = hint;
            return this;
        }
    }
}
