/*
 * Writes text or raw bytes, and each call returns a bool result.
 */
namespace weltator.hardware.printer.writer
{
    public interface PrinterWriter
    {
        bool Write(string text);

        bool Write(byte[] bytes);
    }
}
