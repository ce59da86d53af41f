using System.Windows;
using System.Windows.Controls;

namespace weltator.view.control.keyboard
{
    /// <summary>
    /// The numeric keypad: digits, dot, delete and confirm, each passed to the listener.
    /// </summary>
    public partial class KeyboardControlForNumber : UserControl
    {
        private KeyboardEventListener mListener;

        public KeyboardControlForNumber()
        {
            InitializeComponent();
        }

        public void SetListener(KeyboardEventListener listener)
        {
            mListener = listener;
        }

        /// <summary>
        /// Click bubbles up from the RepeatButton inside each KeyboardNumButton; its content is the key.
        /// </summary>
        private void OnKeyClick(object sender, RoutedEventArgs e)
        {
            var key = (string)((ContentControl)e.OriginalSource).Content;
            switch (key)
            {
                case ".":
                    mListener?.OnClickDot();
                    break;
                case "删除":
                    mListener?.OnClickBackspace();
                    break;
                case "确定":
                    mListener?.OnClickConfirm();
                    break;
                default:
                    mListener?.OnClickNum(key);
                    break;
            }
            e.Handled = true;
        }
    }
}
