using System;
using System.Windows.Controls;

namespace weltator.view.control
{
    /// <summary>
    /// Like BaseWindow: InitData, then InitView, run as soon as InitializeComponent has loaded the XAML.
    /// </summary>
    public class BaseUserControl : UserControl
    {
        protected virtual void InitData()
        {
        }

        protected virtual void InitView()
        {
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            InitData();
            InitView();
        }
    }
}
