/*
 * Base class for dialogs. The constructor sets an owner when one is given, hides the window from
 * the taskbar and applies the shared "for_noresize_window" style. It then hooks Loaded so an
 * oversized window is shrunk to fit the primary screen. Each text input stores a timestamp in
 * mLastInputTimeStamp, and pressing Esc closes the dialog.
 */
using System;
using System.Windows;
using System.Windows.Input;
using weltator.util;
using weltator.view.window;

namespace weltator.view.dialog
{
    public abstract class BaseDialog : BaseWindow
    {
        protected BaseDialog(Window owner) : base()
        {
            if (owner != null)
            {
                Owner = owner;
            }
            // The taskbar and style setup sits in a try, so a failure there, such as a missing
            // Application, is logged instead of aborting construction.
            try
            {
                ShowInTaskbar = false;
                Style = Application.Current.Resources["for_noresize_window"] as Style;
            }
            catch (Exception e)
            {
                LogHelper.Error(e, "窗口加载异常2");
            }
            this.Loaded += new RoutedEventHandler((object sender, RoutedEventArgs args) =>
            {
                try
                {
                    var width = SystemParameters.FullPrimaryScreenWidth;
                    var height = SystemParameters.FullPrimaryScreenHeight;
                    // The window is resized only when a dimension exceeds the screen, keeping its
                    // aspect ratio. For example, 2000x1000 on a 1600x900 screen gives ratio 0.5,
                    // width 1280 and height 640.
                    if (Width > width || Height > height)
                    {
                        var ratio = Height / Width;
                        Width = width * 0.8f;
                        Height = Width * ratio;
                        Scaled = true;
                        CenterWindowOnScreen();
                    }
                }
                catch (Exception e)
                {
                    LogHelper.Error(e, "窗口加载异常");
                }
            });
        }
        /// <summary>
        /// 基础窗口的输入时间抽
        /// </summary>
        protected long mLastInputTimeStamp = 0;
        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            mLastInputTimeStamp = DateUtils.getTimeStamp();


        }

        protected override bool OnEscKeyDown()
        {
            this.Close();
            return true;
        }
        protected override void InitView()
        {
             
        }

    }
}
