using System;
using weltator.@global;

namespace weltator.hardware.printer.core
{
    /// <summary>
    /// ESC/POS command bytes for the receipt printer. Every member returns raw bytes, so nothing
    /// goes through the text encoding except barcode data.
    /// </summary>
    public static class PrinterPosCmd
    {
        /// <summary>
        /// ESC @ clears the buffer and resets every mode.
        /// </summary>
        public static byte[] init_printer()
        {
            return new byte[] { 0x1B, 0x40 };
        }

        public static byte[] alignLeft()
        {
            return new byte[] { 0x1B, 0x61, 0x00 };
        }

        public static byte[] alignCenter()
        {
            return new byte[] { 0x1B, 0x61, 0x01 };
        }

        public static byte[] alignRight()
        {
            return new byte[] { 0x1B, 0x61, 0x02 };
        }

        public static byte[] emphasizedOn()
        {
            return new byte[] { 0x1B, 0x45, 0x01 };
        }

        public static byte[] emphasizedOff()
        {
            return new byte[] { 0x1B, 0x45, 0x00 };
        }

        /// <summary>
        /// GS ! n. Sizes 0 and 1 are normal, 2 is double width and height, and each size above
        /// adds one more, up to eight times.
        /// </summary>
        public static byte[] fontSizeSetBig(int size)
        {
            var n = Math.Min(Math.Max(size - 1, 0), 7);
            return new byte[] { 0x1D, 0x21, (byte) (n << 4 | n) };
        }

        /// <summary>
        /// ESC 3 n sets the line spacing to n dots.
        /// </summary>
        public static byte[] printLineHeight(byte n)
        {
            return new byte[] { 0x1B, 0x33, n };
        }

        /// <summary>
        /// One LF per line; a count of 0 or less gives no bytes.
        /// </summary>
        public static byte[] nextLine(int count)
        {
            var data = new byte[Math.Max(count, 0)];
            for (var i = 0; i < data.Length; i++)
            {
                data[i] = 0x0A;
            }
            return data;
        }

        /// <summary>
        /// GS V 65 0 feeds to the cutter and cuts the paper through.
        /// </summary>
        public static byte[] feedPaperCutAll()
        {
            return new byte[] { 0x1D, 0x56, 0x41, 0x00 };
        }

        public static byte[] feedPaperCutPartial()
        {
            return new byte[] { 0x1D, 0x56, 0x42, 0x00 };
        }

        /// <summary>
        /// ESC d n prints the buffer and feeds n lines.
        /// </summary>
        public static byte[] printAndFeedLines(byte n)
        {
            return new byte[] { 0x1B, 0x64, n };
        }

        public static byte[] select_font_hri(byte n)
        {
            return new byte[] { 0x1D, 0x66, n };
        }

        /// <summary>
        /// GS H n: 0 none, 1 above, 2 below, 3 both.
        /// </summary>
        public static byte[] select_position_hri(byte n)
        {
            return new byte[] { 0x1D, 0x48, n };
        }

        public static byte[] setBarcodeHeight(byte n)
        {
            return new byte[] { 0x1D, 0x68, n };
        }

        public static byte[] setBarcodeWidth(byte n)
        {
            return new byte[] { 0x1D, 0x77, n };
        }

        /// <summary>
        /// GS k m n d1...dn. For CODE128 (m = 73) the data must start with a code set, so "{B" is
        /// put in front when it has none.
        /// </summary>
        public static byte[] print_bar_code2(byte m, string data)
        {
            if (m == 73 && !data.StartsWith("{")) data = "{B" + data;
            var bytes = Global.TICKET_ENCODING.GetBytes(data);
            var cmd = new byte[4 + bytes.Length];
            cmd[0] = 0x1D;
            cmd[1] = 0x6B;
            cmd[2] = m;
            cmd[3] = (byte) bytes.Length;
            Array.Copy(bytes, 0, cmd, 4, bytes.Length);
            return cmd;
        }
    }
}
