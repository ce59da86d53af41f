/*
 * Sends text or raw bytes to a USB printer by name: text is encoded with the global ticket
 * encoding, then the bytes go to RawPrinterHelper.SendByteData, whose result is returned.
 */
using System;
using System.Text;
using weltator.global;
using weltator.hardware.printer.util;
using weltator.util;

namespace weltator.hardware.printer.writer
{
    /// <inheritdoc />
    public class UsbPrinterWriter : PrinterWriter
    {
        private readonly string name;

        public UsbPrinterWriter(String name)
        {
            this.name = name;
        }

        /// <inheritdoc />
        public bool Write(string text)
        {
            return Write(Global.TICKET_ENCODING.GetBytes(text));
        }

        /// <inheritdoc />
        public bool Write(byte[] bytes)
        {
            // The name is checked on every write, not in the constructor, so a writer built with
            // an empty name only fails here.
            if (name.IsEmpty())
            {
                throw new Exception("USB打印机名称不能为空");
            }

            return RawPrinterHelper.SendByteData(name, bytes);
        }
    }
}
