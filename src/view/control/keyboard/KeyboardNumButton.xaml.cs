/*
 * Code-behind for a numeric keyboard key. Setting NumText stores the text and also shows it as the
 * content of the tvNum element declared in the XAML, and the getter returns the stored text.
 */
using weltator.util;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace weltator.view.control.keyboard
{
    /// <summary>
    ///     KeyboardNumButton.xaml 的交互逻辑
    /// </summary>
    public partial class KeyboardNumButton : UserControl
    {
        public string NumText
        {
            set => this.tvNum.Content = numText = value;
            get => numText;
        }

        private string numText;

        public KeyboardNumButton()
        {
            InitializeComponent();
            Init();
        }

        private void Init()
        {
        }
    }
}
