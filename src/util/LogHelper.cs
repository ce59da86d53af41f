using System;
using log4net;

namespace weltator.util
{
    /// <summary>
    /// Thin log4net wrapper. Silent until App configures log4net, and it never throws, since it is
    /// called from catch blocks and the crash handlers.
    /// </summary>
    public static class LogHelper
    {
        private static readonly ILog Log = LogManager.GetLogger("weltator");

        private static readonly ILog OpLog = LogManager.GetLogger("OpRecord");

        public static void Info(string msg)
        {
            try { Log.Info(msg); } catch (Exception) { }
        }

        /// <summary>
        /// An Exception in extra is logged as the exception; anything else is appended as text or
        /// JSON.
        /// </summary>
        public static void Warn(string msg, object extra = null)
        {
            try
            {
                if (extra is Exception e) Log.Warn(msg, e);
                else if (extra == null) Log.Warn(msg);
                else Log.Warn(msg + " " + (extra as string ?? JsonUtils.toJson(extra)));
            }
            catch (Exception) { }
        }

        public static void Error(Exception e, string msg)
        {
            try { Log.Error(msg, e); } catch (Exception) { }
        }

        public static void OpRecord(string msg)
        {
            try { OpLog.Info(msg); } catch (Exception) { }
        }
    }

    /// <summary>
    /// Trace output for the task finish log in BaseTask.
    /// </summary>
    public static class Logger
    {
        private static readonly ILog Trace = LogManager.GetLogger("weltator.trace");

        public static void Log(string msg)
        {
            System.Diagnostics.Debug.WriteLine(msg);
            try { Trace.Debug(msg); } catch (Exception) { }
        }

        public static void Error(string msg)
        {
            System.Diagnostics.Debug.WriteLine(msg);
            try { Trace.Error(msg); } catch (Exception) { }
        }
    }
}
