// Stands in for HandyControl (https://handyorg.github.io/handycontrol), the WPF control library the
// views use, which is not served here. It holds only what the project calls: the TextBox, SearchBar
// and Card controls, the InfoElement.Placeholder attached property, and Growl, which shows short
// messages in the panel the active window registered with SetGrowlParent (or, for the Global form
// and when no panel is registered, in a small topmost strip at the top of the screen).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

[assembly: XmlnsDefinition("https://handyorg.github.io/handycontrol", "HandyControl.Controls")]

namespace HandyControl.Controls
{
    public class TextBox : System.Windows.Controls.TextBox
    {
    }

    public class SearchBar : System.Windows.Controls.TextBox
    {
    }

    public class Card : ContentControl
    {
    }

    public class InfoElement
    {
        public static readonly DependencyProperty PlaceholderProperty = DependencyProperty.RegisterAttached(
            "Placeholder", typeof(string), typeof(InfoElement), new PropertyMetadata(""));

        public static void SetPlaceholder(DependencyObject element, string value) => element.SetValue(PlaceholderProperty, value);

        public static string GetPlaceholder(DependencyObject element) => (string)element.GetValue(PlaceholderProperty);
    }

    public class GrowlInfo
    {
        public string Message { get; set; }

        /// <summary>Seconds before the message closes itself.</summary>
        public int WaitTime { get; set; } = 6;
    }

    public static class Growl
    {
        private static Panel sGrowlParent;

        private static Panel sGlobalPanel;

        /// <summary>
        /// true: messages go into this panel from now on; false: the panel stops taking them.
        /// </summary>
        public static void SetGrowlParent(DependencyObject element, bool value)
        {
            if (value)
            {
                sGrowlParent = element as Panel;
            }
            else if (sGrowlParent == element)
            {
                sGrowlParent = null;
            }
        }

        public static void Success(GrowlInfo info) => Show(info, Brushes.SeaGreen, false);

        public static void Warning(GrowlInfo info) => Show(info, Brushes.DarkOrange, false);

        public static void WarningGlobal(GrowlInfo info) => Show(info, Brushes.DarkOrange, true);

        private static void Show(GrowlInfo info, Brush background, bool global)
        {
            var panel = global || sGrowlParent == null ? GlobalPanel() : sGrowlParent;
            var item = new Border
            {
                Background = background,
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(16, 8, 16, 8),
                Margin = new Thickness(4),
                Child = new TextBlock { Text = info.Message, Foreground = Brushes.White, FontSize = 18, TextWrapping = TextWrapping.Wrap }
            };
            panel.Children.Add(item);
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(info.WaitTime) };
            timer.Tick += (sender, args) =>
            {
                timer.Stop();
                panel.Children.Remove(item);
                // The strip closes with its last message, so it never keeps the program running.
                if (panel == sGlobalPanel && panel.Children.Count == 0)
                {
                    Window.GetWindow(panel)?.Close();
                    sGlobalPanel = null;
                }
            };
            timer.Start();
        }

        private static Panel GlobalPanel()
        {
            if (sGlobalPanel != null) return sGlobalPanel;
            sGlobalPanel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
            new Window
            {
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = Brushes.Transparent,
                Topmost = true,
                ShowInTaskbar = false,
                ShowActivated = false,
                Left = 0,
                Top = 0,
                Width = SystemParameters.WorkArea.Width,
                SizeToContent = SizeToContent.Height,
                Content = sGlobalPanel
            }.Show();
            return sGlobalPanel;
        }
    }
}
