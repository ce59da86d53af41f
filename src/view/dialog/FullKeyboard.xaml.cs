/*
 * Renders a full on-screen keyboard sized for the primary screen and reports each button press by
 * its label. The labels 退格, 确定 and 清空 go to ActionFun, 关闭 hides the keyboard, and every other
 * label goes to ActionInput as typed text. Resizing keeps the first computed aspect ratio and
 * rescales the font, announcing TextFontSize through PropertyChanged so bound text can follow.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using weltator.view.control;


namespace weltator.view.dialog
{
    /// <summary>
    /// 全键盘
    /// </summary>
    public sealed partial  class FullKeyboard : BaseUserControl, INotifyPropertyChanged
    {
        private double ratio;//宽高比

        public int TextFontSize { get; set; } = 24;

        public System.Action<string> ActionInput;

        public System.Action<string> ActionFun;

        private bool hold = false;


        public FullKeyboard()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Relies on clicks bubbling up from the grid's buttons, using OriginalSource and each
        /// button's content text to tell them apart.
        /// </summary>
        private void ButtonGrid_Click(object sender, RoutedEventArgs e)
        {
            var btn = (Button)e.OriginalSource;
            var txt = btn.Content.ToString();
            switch (txt)
            {
                case "关闭":
                    this.Visibility = Visibility.Collapsed;
                    break;
                case "退格":
                    ActionFun?.Invoke(txt);
                    break;
                case "确定":
                    ActionFun?.Invoke(txt);
                    break;
                case "清空":
                    ActionFun?.Invoke(txt);
                    break;
                default:
                    ActionInput?.Invoke(txt);
                    break;
            }
        }
        protected override void InitData()
        {
            var Screen = System.Windows.Forms.Screen.PrimaryScreen;
            int width = Screen.Bounds.Width;
            int height = Screen.Bounds.Height;
            // An exact 1024x768 screen gets a 600x220 keyboard (ratio about 0.37); any other
            // screen gets 820x200 (about 0.24).
            bool is1024x768 = System.Math.Abs(height - 768) < 1 && System.Math.Abs(width - 1024) < 1;
            if (is1024x768)
            {
                this.Height = 220;
                this.Width = 600;
            }
            else
            {
                this.Height = 200;
                this.Width = 820;
            }
            ratio = this.Height / this.Width;

        }
        protected override void InitView()
        {
            this.SizeChanged += (sender, args) =>
            {
                // hold blocks re-entry while the handler itself is changing Height.
                if (hold)
                    return;
                hold = true;
                this.Height = this.Width * ratio;
                ButtonGrid1.Height = this.Height - 10;
                ButtonGrid1.Width = this.Width - 10;
                // The font follows the height, so a height of 200 gives 13; PropertyChanged fires
                // only when the value changes.
                var fontSize = (int)(this.Height / 15);
                if (fontSize != TextFontSize)
                {
                    this.TextFontSize = fontSize;
                    OnPropertyChanged("TextFontSize");
                }
                hold = false;
            };

        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this,new PropertyChangedEventArgs(propertyName));
        }
    }
}
