/*
 * Loads the dorvovik library and its dependencies at run time through the Windows LoadLibrary and
 * GetProcAddress calls, and forwards each request to one exported function. InitAPIDylib loads
 * every .dll in a dependency folder chosen by process bitness, then loads the API library and
 * keeps its handle in mDylibAPI. Each request method checks that handle and looks up its export by
 * name on every call. It then wraps the pointer in a matching cdecl delegate type and calls it
 * with the seed id and the caller's callbacks. Failures on that path are reported through the same
 * callbacks rather than returned.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

namespace weltator.dorvovik.api
{
    /**
     * 本地dll加载方式-C#封装类
     * 
     * */
    public class DorvovikNative
    {
        /// <summary>
        /// Abcp的C++接口人-resultCallback回调C#层方法格式定义
        /// 通过C++的回调，把结果传递过来
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        // 注意：必须参数都要写上类型，否则参数类型默认值为0.
        // [MarshalAs(UnmanagedType.LPStr)] 注意回调参数
        public delegate void CallbackDorvovikResponse(int seedId, int code, [MarshalAs(UnmanagedType.LPStr)] string subCode, [MarshalAs(UnmanagedType.LPStr)] string subMsg, [MarshalAs(UnmanagedType.LPStr)] String result);

        /// <summary>
        /// Signature for callbacks that carry one string result. The seed id comes first so the C#
        /// side can match the answer to its request.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void CallbackDorvovikString(int seedId, [MarshalAs(UnmanagedType.LPStr)] string result);

        // ------ dll func --------
        // dorvovik api functions
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void type_dorvovik_get_biztid(int seedId, int mode, CallbackDorvovikString callback);
        /// <summary>
        /// Each type_dorvovik_* delegate mirrors one exported function so that
        /// Marshal.GetDelegateForFunctionPointer can turn its address into a callable delegate.
        /// Parameter types and order have to match the export exactly, because nothing checks them
        /// at run time.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void type_dorvovik_get_meta_info(int seedId,
        [MarshalAs(UnmanagedType.LPStr)] String appId,
        [MarshalAs(UnmanagedType.LPStr)] String json,
        CallbackDorvovikResponse process, CallbackDorvovikResponse finish);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void type_dorvovik_init(int seedId,
            [MarshalAs(UnmanagedType.LPStr)] String appId,
            [MarshalAs(UnmanagedType.LPStr)] String appVersion,
            [MarshalAs(UnmanagedType.LPStr)] String json,
            CallbackDorvovikResponse process, CallbackDorvovikResponse finish);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void type_dorvovik_start_service(int seedId,
            [MarshalAs(UnmanagedType.LPStr)] String appId,
            [MarshalAs(UnmanagedType.LPStr)] String serviceCode,
            [MarshalAs(UnmanagedType.LPStr)] String json,
            CallbackDorvovikResponse process, CallbackDorvovikResponse finish);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void type_dorvovik_stop_service(int seedId,
            [MarshalAs(UnmanagedType.LPStr)] String appId,
            [MarshalAs(UnmanagedType.LPStr)] String serviceCode,
            [MarshalAs(UnmanagedType.LPStr)] String json,
            CallbackDorvovikResponse process, CallbackDorvovikResponse finish);

        /// <summary>
        /// The test entry point answers through a single string callback instead of a
        /// process/finish pair.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void type_dorvovik_zimid_init_for_test(int seedId,
            [MarshalAs(UnmanagedType.LPStr)] String zimmetainfo,
            [MarshalAs(UnmanagedType.LPStr)] String smileType,
            [MarshalAs(UnmanagedType.LPStr)] String smileFlag,
            CallbackDorvovikString callback);

        /// <summary>
        /// Win32 loader calls from kernel32, so this class only works on Windows; library and
        /// function names are passed as ANSI strings.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary")]
        private extern static IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPStr)]string lpLibFileName);
        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress")]
        private extern static IntPtr GetProcAddress(IntPtr hModule, [MarshalAs(UnmanagedType.LPStr)]string lpProcName);
        [DllImport("kernel32.dll", EntryPoint = "FreeLibrary")]
        private extern static bool FreeLibrary(IntPtr hModule);

        //-------------------------------
        private string PathFolderSysDepends()
        {
            // Returns a path relative to the current directory. IntPtr.Size is 4 in a 32-bit
            // process and 8 in a 64-bit one, which selects the x86 or the x64 folder.
            String cpuArch = "";
            // 运行模式：
            if (IntPtr.Size == 4)
            {
                cpuArch = @"extend/dorvovik/sysOSLibs/x86";
            } else if (IntPtr.Size == 8)
            {
                cpuArch = @"extend/dorvovik/sysOSLibs/x64";
            }
            return cpuArch;
        }

        // -------- native 操作 ---------
        // 加载本地函数库，并且初始化
        IntPtr mDylibAPI = IntPtr.Zero;
        /// <summary>
        /// Used only to name the library in error messages.
        /// </summary>
        String mDylibFile = "";
        /// <summary>
        /// Saves the library path, loads the dependencies, then loads the API library into
        /// mDylibAPI. A relative dylib path is checked and loaded against the dependency folder
        /// whenever that folder exists, because the working directory has been switched by then. A
        /// missing file is only logged and leaves mDylibAPI as it was.
        /// </summary>
        public void InitAPIDylib(String dylib)
        {
            mDylibFile = dylib;

            // 记住当前工作目录
            String curDir = Directory.GetCurrentDirectory();

            // -------- 加载所有内核文件-------------
            // 设置新的当前工作目录
            String pathFolder = Path.GetFullPath(PathFolderSysDepends());
            // Only a folder that exists is switched to; a missing one is skipped. Switching lets
            // the loader also look in this folder for dependencies.
            if (Directory.Exists(pathFolder)) Directory.SetCurrentDirectory(pathFolder);
            // The finally block restores the original working directory even if enumeration or
            // loading throws.
            try
            {
            // Dependencies load in the order the file system enumerates them.
            if (Directory.Exists(pathFolder))
            {
                // 仅仅扫描Lib根目录的方式，子目录下文件暂时不能加载
                System.Collections.Generic.IEnumerable<string> fileList = Directory.EnumerateFiles(pathFolder);

                foreach (string file in fileList)
                {
                    string ext = Path.GetExtension(file);

                    // The extension comparison is exact and case-sensitive, so a file ending in
                    // .DLL is logged and skipped.
                    if (ext != ".dll")
                    {
                        Console.WriteLine("### NOT dylib file! [{0}]", file);
                        continue;
                    }

                    // A failed load is only logged, and the loop goes on with the next file.
                    IntPtr hModule = LoadLibrary(file);
                    if (hModule == IntPtr.Zero)
                    {
                        Console.WriteLine("### LoadLibrary failed! [{0}]", file);
                    }
                }
            }
            // ---- 加载API文件
            if (File.Exists(dylib))
            {
                // Loaded while the working directory still points at the dependency folder, if any.
                mDylibAPI = LoadLibrary(dylib);
            } else {
                Console.WriteLine("### ERROR: NO API lib file to load! [{0}]", dylib);
            }
            }
            finally
            {
            // 还原当前工作目录
            Directory.SetCurrentDirectory(curDir);
            }
        }

        // ------------ abcp接口调用 --------
        public void BPCallInit(int seedId, String appId, String appVersion, String json, CallbackDorvovikResponse process, CallbackDorvovikResponse finish)
        {
            // Until InitAPIDylib has loaded the library, the request ends here: finish gets code 3
            // and subcode E69001 on the caller's thread.
            if (mDylibAPI == IntPtr.Zero)
            {
                var m = "[api] load failed! libFile=" + mDylibFile;
                finish(seedId, 3, "E69001", m, "");
                return;
            }

            // Looked up on every call rather than cached, so the export is resolved against
            // whatever handle mDylibAPI holds at that moment.
            IntPtr funcPtr = GetProcAddress(mDylibAPI, "dorvovik_init");
            if (funcPtr == IntPtr.Zero)
            {
                var m = "[api] dorvovik_init NOT exist! libFile=" + mDylibFile;
                finish(seedId, 3, "E69001", m, "");
                return;
            }

            // Exceptions derived from SystemException, such as marshalling errors, are logged to
            // the console and turned into a finish call with code 3.
            try
            {
                type_dorvovik_init init = (type_dorvovik_init)Marshal.GetDelegateForFunctionPointer(funcPtr, typeof(type_dorvovik_init));
                // process and finish are handed to native code as function pointers, so the
                // delegates behind them have to stay alive for as long as native code may call
                // them.
                init(seedId, appId, appVersion, json, process, finish);

            }
            catch (SystemException err)
            {
                var e = "[api] dorvovik_init run exception!" + err.ToString();
                System.Console.Out.WriteLine("[{0}:{1}] ", "func", e);
                finish(seedId, 3, "E69001", e, "");
            }
        }

        /// <summary>
        /// Same check, lookup and call steps as BPCallInit, applied to the meta info export.
        /// </summary>
        public void BPGetMetaInfo(int seedId, String appId, String json,
            CallbackDorvovikResponse process, CallbackDorvovikResponse finish)
        {
            if (mDylibAPI == IntPtr.Zero)
            {
                var m = "[api] load failed! libFile=" + mDylibFile;
                finish(seedId, 3, "E69001", m, "");
                return;
            }

            IntPtr funcPtr = GetProcAddress(mDylibAPI, "dorvovik_get_meta_info");
            if (funcPtr == IntPtr.Zero)
            {
                var m = "[api] dorvovik_get_meta_info NOT exist! libFile=" + mDylibFile;
                finish(seedId, 3, "E69001", m, "");
                return;
            }

            try
            {
                type_dorvovik_get_meta_info func = (type_dorvovik_get_meta_info)Marshal.GetDelegateForFunctionPointer(funcPtr, typeof(type_dorvovik_get_meta_info));
                func(seedId, appId, json, process, finish);

            }
            catch (SystemException err)
            {
                var e = "[api] dorvovik_get_meta_info run exception!" + err.ToString();
                System.Console.Out.WriteLine("[{0}:{1}] ", "func", e);
                finish(seedId, 3, "E69001", e, "");
            }
        }

        // 获取外部访问的BizId
        public void GetBizTid(int seedId, CallbackDorvovikString callback)
        {
            // String requests carry no error code: every failure in this method answers "{}"
            // through the callback.
            if (mDylibAPI == IntPtr.Zero)
            {
                callback(seedId, "{}");
                return;
            }

            // This method looks up iotsdk_get_biztid rather than a dorvovik_ name.
            IntPtr funcPtr = GetProcAddress(mDylibAPI, "iotsdk_get_biztid");
            if (funcPtr == IntPtr.Zero)
            {
                callback(seedId, "{}");
                return;
            }

            try
            {
                type_dorvovik_get_biztid func = (type_dorvovik_get_biztid)Marshal.GetDelegateForFunctionPointer(funcPtr, typeof(type_dorvovik_get_biztid));
                // The second argument, mode, is always passed as 0.
                func(seedId, 0, callback);
            }
            catch (SystemException err)
            {
                var e = "[api] iotsdk_get_biztid run exception!" + err.ToString();
                System.Console.Out.WriteLine("[{0}:{1}] ", "func", e);
                callback(seedId, "{}");
            }
        }

        /// <summary>
        /// 启动业务服务
        /// </summary>
        public void BPStartService(int seedId, String appId, String serviceCode, String json,
            CallbackDorvovikResponse process, CallbackDorvovikResponse finish)
        {
            // Same check, lookup and call steps as BPCallInit, with serviceCode added.
            if (mDylibAPI == IntPtr.Zero)
            {
                var m = "[api] load failed! libFile=" + mDylibFile;
                finish(seedId, 3, "E69001", m, "");
                return;
            }

            IntPtr funcPtr = GetProcAddress(mDylibAPI, "dorvovik_start_service");
            if (funcPtr == IntPtr.Zero)
            {
                var m = "[api] dorvovik_start_service NOT exist! libFile=" + mDylibFile;
                finish(seedId, 3, "E69001", m, "");
                return;
            }

            try
            {
                type_dorvovik_start_service func = (type_dorvovik_start_service)Marshal.GetDelegateForFunctionPointer(funcPtr, typeof(type_dorvovik_start_service));
                func(seedId, appId, serviceCode, json, process, finish);

            }
            catch (SystemException err)
            {
                var e = "[api] dorvovik_start_service run exception!" + err.ToString();
                System.Console.Out.WriteLine("[{0}:{1}] ", "func", e);
                finish(seedId, 3, "E69001", e, "");
            }
        }

        /// <summary>
        /// 关闭业务服务
        /// </summary>
        public void BPStopService(int seedId, String appId, String serviceCode, String json,
            CallbackDorvovikResponse process, CallbackDorvovikResponse finish)
        {
            // Same steps as BPStartService, applied to the stop export.
            if (mDylibAPI == IntPtr.Zero)
            {
                var m = "[api] load failed! libFile=" + mDylibFile;
                finish(seedId, 3, "E69001", m, "");
                return;
            }

            IntPtr funcPtr = GetProcAddress(mDylibAPI, "dorvovik_stop_service");
            if (funcPtr == IntPtr.Zero)
            {
                var m = "[api] dorvovik_stop_service NOT exist! libFile=" + mDylibFile;
                finish(seedId, 3, "E69001", m, "");
                return;
            }

            try
            {
                type_dorvovik_stop_service func = (type_dorvovik_stop_service)Marshal.GetDelegateForFunctionPointer(funcPtr, typeof(type_dorvovik_stop_service));
                func(seedId, appId, serviceCode, json, process, finish);

            }
            catch (SystemException err)
            {
                var e = "[api] dorvovik_stop_service run exception!" + err.ToString();
                System.Console.Out.WriteLine("[{0}:{1}] ", "func", e);
                finish(seedId, 3, "E69001", e, "");
            }
        }

        /// <summary>
        /// Follows GetBizTid's failure rule: each failure answers "{}" on the caller's thread.
        /// </summary>
        public void ZimIdInitTest(int seedId, String zimmetainfo, String smileType, String smileFlag, CallbackDorvovikString callback)
        {
            if (mDylibAPI == IntPtr.Zero)
            {
                callback(seedId, "{}");
                return;
            }

            IntPtr funcPtr = GetProcAddress(mDylibAPI, "dorvovik_zimid_init_for_test");
            if (funcPtr == IntPtr.Zero)
            {
                callback(seedId, "{}");
                return;
            }

            try
            {
                type_dorvovik_zimid_init_for_test func = (type_dorvovik_zimid_init_for_test)Marshal.GetDelegateForFunctionPointer(funcPtr, typeof(type_dorvovik_zimid_init_for_test));
                func(seedId, zimmetainfo, smileType, smileFlag, callback);
            }
            catch (SystemException err)
            {
                var e = "[api] dorvovik_zimid_init_for_test run exception!" + err.ToString();
                System.Console.Out.WriteLine("[{0}:{1}] ", "func", e);
                callback(seedId, "{}");
            }
        }

    }
}
