/*
 * Turns a URL or a barcode string into a System.Drawing bitmap.
 */
namespace weltator.hardware.printer.util
{
    public interface BitmapEncode
    {
        System.Drawing.Bitmap url2Bitmap(string url);

        System.Drawing.Bitmap barcode2Bitmap(string barcode, bool showHri);
    }
}
