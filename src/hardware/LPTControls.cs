/*
 * Writes raw bytes to a parallel printer port through Win32 calls. Open gets a handle for the port
 * name with CreateFile, Write and WriteBt push byte arrays with WriteFile, and Close releases the
 * handle. Text is first turned into bytes with Global.TICKET_ENCODING. The handle in iHandle is
 * the only shared state, so Open must succeed before any write, and Close ends its use.
 */
using System;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Text;
using weltator.@global;

namespace weltator.hardware
{
    public class LPTControls
    {
        /// <summary>
        /// Mirrors the Win32 OVERLAPPED layout with int fields; WriteBt passes a new instance whose
        /// fields are all zero.
        /// </summary>
        private struct OVERLAPPED
        {
            private int Internal;
            private int InternalHigh;
            private int Offset;
            private int OffSetHigh;
            private int hEvent;
        }

        [DllImport("kernel32.dll", EntryPoint = "CreateFile")]
        private static extern int CreateFile(string lpFileName, UInt32 dwDesiredAccess, int dwShareMode,
            int lpSecurityAttributes, int dwCreationDisposition, int dwFlagsAndAttributes, int hTemplateFile);

        [DllImport("kernel32.dll", EntryPoint = "WriteFile")]
        private static extern bool WriteFile(int hFile, byte[] lpBuffer, int nNumberOfBytesToWrite,
            ref int lpNumberOfBytesWritten, ref OVERLAPPED lpOverlapped);

        [DllImport("kernel32.dll", EntryPoint = "CloseHandle")]
        private static extern bool CloseHandle(int hObject);

        private int iHandle = 0;
        private string port = "lpt1";

        public LPTControls(string port = "lpt1")
        {
            this.port = port;
        }

        public bool Open()
        {
            //lpFileName:文件名/打印端口名：如”lpt1”
            //dwDesiredAccess:允许对设备进行读或者访问. GENERIC_WRITE：写访问. GENERIC_READ：读访问
            //dwShareMode:共享方式. 0为独占方式
            //lpSecurityAttributes:安全描述结构指针
            //hTemplateFile:模板文件句柄
            iHandle = CreateFile(port, 1u << 30, 0, 0, 3, 0, 0);
            // -1 is the Win32 invalid-handle result. The access value 1u << 30 is the
            // GENERIC_WRITE flag, share mode 0 asks for exclusive use, and disposition 3 is
            // OPEN_EXISTING, so the port must already exist and must not be held by another
            // handle.
            if (iHandle == -1)
            {
                return false;
            }
            return true;
        }

        public bool Write(String text)
        {
            return Write(Global.TICKET_ENCODING.GetBytes(text));
        }

        public bool Write(byte[] bytes)
        {
            if (iHandle == -1)
            {
                throw new Exception("端口未打开!");
            }
            return WriteBt(bytes);
        }

        /// <summary>
        /// Both Write overloads end here. The result is WriteFile's success flag, and the count of
        /// written bytes is not passed back to the caller.
        /// </summary>
        public bool WriteBt(byte[] mybyte)
        {
            if (iHandle == -1)
            {
                throw new Exception("端口未打开!");
            }
            //定义一个32位整型的变量，存储原始打印字节数
            var iBytesWritten = 0;
            var overlapped = new OVERLAPPED();
            //mybyte为要打印的字节数组
            return WriteFile(iHandle, mybyte, mybyte.Length, ref iBytesWritten, ref overlapped);
        }

        /// <summary>
        /// iHandle keeps its value after closing, so call Open again before the next write.
        /// </summary>
        public bool Close()
        {
            return CloseHandle(iHandle);
        }
    }
}
