using HandyControl.Controls;

namespace weltator.view
{
    /// <summary>
    /// Short messages that close themselves after the given seconds. They show in the Growl panel of
    /// the active window; the Global form shows on top of the desktop whatever window is active.
    /// Call on the UI thread.
    /// </summary>
    public static class Toast
    {
        public static void Success(string msg, int seconds = 2)
        {
            Growl.Success(new GrowlInfo { Message = msg, WaitTime = seconds });
        }

        public static void Warning(string msg, int seconds = 2)
        {
            Growl.Warning(new GrowlInfo { Message = msg, WaitTime = seconds });
        }

        public static void WarningGlobal(string msg, int seconds = 2)
        {
            Growl.WarningGlobal(new GrowlInfo { Message = msg, WaitTime = seconds });
        }
    }
}
