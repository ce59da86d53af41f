/*
 * Extension that gives supported WPF elements a click handler by subscribing it to their
 * left-button-up event.
 */
using HandyControl.Controls;
using weltator.view.control;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace weltator.util
{
    /// <summary>
    /// 让控件能支持点击事件扩展类
    /// </summary>
    public static class ViewOnClick
    {
        public static void OnClickDown(this UIElement element, MouseButtonEventHandler handler)
        {
            // Cases are tested in order and the first match wins, so Grid is matched before its
            // base class Panel. An element of any other type is ignored without error. Every case
            // attaches to MouseLeftButtonUp, so the handler fires when the left button is
            // released.
            switch (element)
            {
                case Grid grid: grid.MouseLeftButtonUp += handler; break;
                case TextBlock textBlock: textBlock.MouseLeftButtonUp += handler; break;
                case Panel panel: panel.MouseLeftButtonUp += handler; break;
                case Card card: card.MouseLeftButtonUp += handler; break;
                case SearchBar searchBar: searchBar.MouseLeftButtonUp += handler; break;
                case Border border: border.MouseLeftButtonUp += handler; break;
                case HandyControl.Controls.TextBox textBox: textBox.MouseLeftButtonUp += handler; break;
                case PropControl prop: prop.MouseLeftButtonUp += handler; break;
            }
        }
    }
}
