using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace weltator.util
{
    public static class ViewUtils
    {
        /// <summary>
        /// Shows one dot per character instead of the text, while Text still returns the clear input:
        /// the box's own text stays in place, typed into as before, but is not drawn.
        /// </summary>
        public static void SetPasswordType(this TextBox tb)
        {
            var host = new FrameworkElementFactory(typeof(ScrollViewer), "PART_ContentHost");
            host.SetValue(UIElement.OpacityProperty, 0d);
            var dots = new FrameworkElementFactory(typeof(TextBlock));
            dots.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            dots.SetValue(UIElement.IsHitTestVisibleProperty, false);
            dots.SetBinding(TextBlock.TextProperty, new Binding("Text") { RelativeSource = RelativeSource.TemplatedParent, Converter = new PasswordDots() });
            var grid = new FrameworkElementFactory(typeof(Grid));
            grid.AppendChild(host);
            grid.AppendChild(dots);
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(Control.BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(Control.BorderThicknessProperty));
            border.SetValue(Border.PaddingProperty, new Thickness(4, 0, 4, 0));
            border.AppendChild(grid);
            tb.Template = new ControlTemplate(typeof(TextBox)) { VisualTree = border };
        }

        /// <summary>
        /// A modal AlertDialog with the message; both its buttons only close it.
        /// </summary>
        public static void AlertDialog(this Window owner, string msg)
        {
            new weltator.view.dialog.AlertDialog(owner).SetHint(msg).SetClickListener().ShowDialog();
        }

        /// <summary>
        /// A modal HintDialog with the message.
        /// </summary>
        public static void HintDialog(this Window owner, string msg, bool isEnableShortcutKeys)
        {
            new weltator.view.dialog.HintDialog(owner, isEnableShortcutKeys).SetHint(msg).ShowDialog();
        }

        private class PasswordDots : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return new string('●', ((string)value).Length);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
