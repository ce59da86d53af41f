using System;
using System.Runtime.InteropServices;

namespace weltator.hardware.osd
{
    /// <summary>
    /// Entry points use stdcall, unlike the cdecl dorvovik library. Strings marshal as ANSI by default,
    /// and each call returns an Int16 status.
    /// </summary>
    public static class DjOsdDll
    {
        const string DllPath = "extend/osd/djosd.dll";

        [DllImport(DllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern Int16 initWfSDK(string ip, Int32 port);

        [DllImport(DllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern Int16 WFOSD_setOsdDisplayLineNum(Int32 num);

        [DllImport(DllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern Int16 WFOSD_set(string ip, Int32 port, string content, Int32 len, Int32 x, Int32 y);

        [DllImport(DllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern Int16 WFOSD_clear(string ip, Int32 port, string code);

        [DllImport(DllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern Int16 exitWfSDK(string ip, Int32 port);
    }
}
