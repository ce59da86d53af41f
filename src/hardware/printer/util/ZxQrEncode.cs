/*
 * Renders text as images with ZXing's BarcodeWriter: a 250 by 250 QR code from a URL string, and a
 * 300 by 100 Code 128 barcode from content, both returned as Bitmap. CompressBitmap shrinks an
 * image by re-encoding it as JPEG, using GetEncoderInfo to find the JPEG codec.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ZXing;
using ZXing.Common;

namespace weltator.hardware.printer.util
{
    public class ZxQrEncode : BitmapEncode
    {
        /// <summary>
        /// 条码字符串转Bitmap
        /// </summary>
        /// <param name="text">条码字符串</param>
        /// <returns></returns>
        public Bitmap url2Bitmap(string text)
        {
            return new BarcodeWriter
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new EncodingOptions {Height = 250, Width = 250}
            }.Write(text);
        }

        public Bitmap barcode2Bitmap(string content, bool showHri)
        {
            // PureBarcode is the inverse of showHri, so with showHri true the human-readable text
            // is drawn under the bars; Margin 4 sets the quiet zone.
            return new BarcodeWriter
            {
                Format = BarcodeFormat.CODE_128,
                Options = new EncodingOptions
                {
                    Height = 100,
                    PureBarcode = !showHri,
                    Width = 300,
                    Margin = 4
                }
            }.Write(content);
        }

        /// <summary>
        /// Re-encodes the image as JPEG at the given quality (0 to 100) and reads it back as a new
        /// Bitmap, copied so that it no longer needs the stream it was read from.
        /// </summary>
        public static Bitmap CompressBitmap(Bitmap bitmap, long quality)
        {
            var myImageCodecInfo = GetEncoderInfo(ImageFormat.Jpeg);
            //创建相应的大小的参数
            var myEncoder = new EncoderParameters(1);
            var myEncoderParameter = new EncoderParameter(Encoder.Quality, quality);
            myEncoder.Param[0] = myEncoderParameter;
            using (var stream = new MemoryStream())
            {
                //保存图片
                bitmap.Save(stream, myImageCodecInfo, myEncoder);
                // Rewinds the stream so the new Bitmap reads the JPEG from its start.
                stream.Position = 0;
                using (var read = new Bitmap(stream))
                {
                    return new Bitmap(read);
                }
            }
        }

        // 获取图像编码解码器的所有相关信息 
        private static ImageCodecInfo GetEncoderInfo(ImageFormat format)
        {
            // Matches codecs from the decoder list by format GUID and returns null when none
            // matches.
            var imgcodecsinfo = ImageCodecInfo.GetImageDecoders();
            foreach (var imgcodecinfo in imgcodecsinfo)
            {
                if (imgcodecinfo.FormatID == format.Guid)
                {
                    return imgcodecinfo;
                }
            }

            return null;
        }
    }
}
