using System.Windows.Controls;

namespace weltator.view.control
{
    /// <summary>
    /// A product tile: name and price of the Product set as its DataContext. Clicks come through
    /// ViewOnClick.OnClickDown.
    /// </summary>
    public partial class PropControl : UserControl
    {
        public PropControl()
        {
            InitializeComponent();
        }
    }
}
