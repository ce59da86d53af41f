/*
 * Sends raw bytes to a named Windows printer through the spooler's winspool API, declared here
 * with P/Invoke. SendBytesToPrinter runs the spooler sequence: open the printer, start a document
 * and a page, write, then end and close. The file, string and byte-array helpers copy their data
 * into unmanaged memory, call SendBytesToPrinter, and free the memory afterwards. Strings are
 * encoded with Global.TICKET_ENCODING.
 */
using weltator.global;
using System;
using System.Runtime.InteropServices;

namespace weltator.hardware.printer.util
{
    public class RawPrinterHelper
    {
        [DllImport("winspool.Drv", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "OpenPrinterA", ExactSpelling = true, SetLastError = true)]
        public static extern bool OpenPrinter([MarshalAs(UnmanagedType.LPStr)] string szPrinter, out IntPtr hPrinter, IntPtr pd);

        [DllImport("winspool.Drv", CallingConvention = CallingConvention.StdCall, EntryPoint = "ClosePrinter", ExactSpelling = true, SetLastError = true)]
        public static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "StartDocPrinterA", ExactSpelling = true, SetLastError = true)]
        public static extern bool StartDocPrinter(IntPtr hPrinter, Int32 level, [In][MarshalAs(UnmanagedType.LPStruct)] DOCINFOA di);

        [DllImport("winspool.Drv", CallingConvention = CallingConvention.StdCall, EntryPoint = "EndDocPrinter", ExactSpelling = true, SetLastError = true)]
        public static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", CallingConvention = CallingConvention.StdCall, EntryPoint = "StartPagePrinter", ExactSpelling = true, SetLastError = true)]
        public static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", CallingConvention = CallingConvention.StdCall, EntryPoint = "EndPagePrinter", ExactSpelling = true, SetLastError = true)]
        public static extern bool EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", CallingConvention = CallingConvention.StdCall, EntryPoint = "WritePrinter", ExactSpelling = true, SetLastError = true)]
        public static extern bool WritePrinter(IntPtr hPrinter, IntPtr pBytes, Int32 dwCount, out Int32 dwWritten);

        /// <summary>
        /// The RAW data type makes the spooler pass the bytes on unchanged instead of rendering
        /// them. Each End or Close call runs only after its matching Start or Open succeeded, so a
        /// failed step still releases what was already opened. The result is WritePrinter's return
        /// value, and it stays false when any earlier step fails.
        /// </summary>
        public static bool SendBytesToPrinter(string szPrinterName, IntPtr pBytes, Int32 dwCount)
        {
            var lastWin32Error = 0;
            var dwWritten = 0;
            var hPrinter = new IntPtr(0);
            var documentInfo = new DOCINFOA();
            var flag = false;
            documentInfo.pDataType = "RAW";
            if (OpenPrinter(szPrinterName, out hPrinter, IntPtr.Zero))
            {
                // Level 1 tells StartDocPrinter that documentInfo uses the DOCINFOA layout below.
                // Only pDataType is set, and the name and output file are passed as null.
                if (StartDocPrinter(hPrinter, 1, documentInfo))
                {
                    if (StartPagePrinter(hPrinter))
                    {
                        flag = WritePrinter(hPrinter, pBytes, dwCount, out dwWritten);
                        EndPagePrinter(hPrinter);
                    }

                    EndDocPrinter(hPrinter);
                }

                ClosePrinter(hPrinter);
            }

            if (!flag) lastWin32Error = Marshal.GetLastWin32Error();

            return flag;
        }

        /// <summary>
        /// The whole file is read into memory at once. Convert.ToInt32 throws OverflowException for
        /// files of 2 GB or more.
        /// </summary>
        public static bool SendFileToPrinter(string szPrinterName, string szFileName)
        {
            var fileStream = new System.IO.FileStream(szFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            var binaryReader = new System.IO.BinaryReader(fileStream);
            var array = new byte[fileStream.Length];
            var flag = false;
            var pBytes = new IntPtr(0);
            var num = Convert.ToInt32(fileStream.Length);
            array = binaryReader.ReadBytes(num);
            binaryReader.Close();
            pBytes = Marshal.AllocCoTaskMem(num);
            Marshal.Copy(array, 0, pBytes, num);
            flag = SendBytesToPrinter(szPrinterName, pBytes, num);
            Marshal.FreeCoTaskMem(pBytes);
            return flag;
        }

        /// <summary>
        /// The string is first turned into bytes with the ticket encoding, so any characters that
        /// encoding cannot represent are sent as that encoding substitutes them.
        /// </summary>
        public static bool SendStringToPrinter(string szPrinterName, string szString)
        {
            var bytes = Global.TICKET_ENCODING.GetBytes(szString);
            var intPtr = Marshal.AllocCoTaskMem(bytes.Length);
            Marshal.Copy(bytes, 0, intPtr, bytes.Length);
            var result = SendBytesToPrinter(szPrinterName, intPtr, bytes.Length);
            Marshal.FreeCoTaskMem(intPtr);
            return result;
        }

        public static bool SendByteData(string printerName, byte[] bytes)
        {
            var intPtr = Marshal.AllocCoTaskMem(bytes.Length);
            Marshal.Copy(bytes, 0, intPtr, bytes.Length);
            var result = SendBytesToPrinter(printerName, intPtr, bytes.Length);
            Marshal.FreeCoTaskMem(intPtr);
            return result;
        }

        /// <summary>
        /// The fixed command string is sent through SendStringToPrinter and encoded with the ticket
        /// encoding like any other text.
        /// </summary>
        public static void OpenCashBox(string printerName)
        {
            var command = "\u001Bp\0<\u00FF";
            SendStringToPrinter(printerName, command);
        }

        /// <summary>
        /// The field order must match the native DOC_INFO_1A structure (document name, output file,
        /// data type), because the class is marshalled sequentially as ANSI strings.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public class DOCINFOA
        {
            [MarshalAs(UnmanagedType.LPStr)] public string pDocName;

            [MarshalAs(UnmanagedType.LPStr)] public string pOutputFile;

            [MarshalAs(UnmanagedType.LPStr)] public string pDataType;
        }
    }
}
