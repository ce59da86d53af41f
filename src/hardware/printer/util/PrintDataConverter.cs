/*
 * Turns a list of tagged string arrays into one ESC/POS byte buffer for a ticket printer. Convert
 * and ConvertCustom take a shared lock, point the static TextFormatUtil at the printer's paper
 * width, and pass the rows to a fresh PrinterPosStream. Convert2Byte chooses what to print from
 * the tag in element 0, while ConvertCustom2Byte chooses from the array's length. The helpers
 * write text, columns, titles and images to that stream, and getData returns the accumulated
 * bytes. QR and barcode bitmaps are kept in a cache shared by all calls, and any exception is
 * logged and turns into a null result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Speech.Synthesis;
using weltator.@global;
using weltator.hardware.printer.core;
using weltator.hardware.printer.model;
using weltator.hardware.printer.util;
using weltator.util;
using Image = System.Drawing.Image;

namespace weltator.hardware.printer.util
{
    /// <summary>
    /// 打印数据转换器
    /// </summary>
    public class PrintDataConverter
    {
        #region 单例

        /// <summary>
        /// The only instance; the constructor is private, so get() is the single way to reach it.
        /// </summary>
        private static readonly PrintDataConverter instance = new PrintDataConverter();
        /// <summary>
        /// Static and shared by every call. SetSpe sets its column state for each job and Clear
        /// empties it, which is why conversions run one at a time under the lock.
        /// </summary>
        private static readonly TextFormatUtil FormatUtil = new TextFormatUtil("");

        private PrintDataConverter()
        {
            // Renders QR and barcode text into bitmaps when the cache has no entry for them.
            mEncode = new ZxQrEncode();
        }

        public static PrintDataConverter get()
        {
            return instance;
        }

        #endregion

        private BitmapEncode mEncode;

        /// <summary>
        /// Rendered QR and barcode images, keyed by the kind of code, a barcode's readable-line flag
        /// and the exact text encoded. They are reused across jobs so repeated codes are not encoded
        /// again.
        /// </summary>
        private CacheMap<string, Bitmap> Bitmaps = new CacheMap<string, Bitmap>(10);

        /// <summary>
        /// Returns the ticket bytes for tag-based rows. It returns null when printData is null,
        /// when a row is empty or when any step throws.
        /// </summary>
        public byte[] Convert(List<string[]> printData, Printer printer)
        {
            // Locking the singleton serializes jobs, because FormatUtil and the bitmap cache are
            // shared by all callers.
            lock (this)
            {
                try
                {
                    FormatUtil.SetSpe(printer.spe);
                    var mPrinter = new PrinterPosStream(printer.spe);
                    return Convert2Byte(printData, mPrinter);
                }
                catch (Exception e)
                {
                    LogHelper.Error(e, "Convert打印数据异常");
                }
                finally
                {
                    // Clearing in finally keeps column elements left by a failed job from mixing
                    // into the next one.
                    FormatUtil.Clear();
                }
                return null;
            }
        }


        /// <summary>
        /// Same wrapper as Convert, but for length-based rows handled by ConvertCustom2Byte.
        /// </summary>
        public byte[] ConvertCustom(List<string[]> printData, Printer printer)
        {
            lock (this)
            {
                try
                {
                    FormatUtil.SetSpe(printer.spe);
                    var mPrinter = new PrinterPosStream(printer.spe);
                    return ConvertCustom2Byte(printData, mPrinter);
                }
                catch (Exception e)
                {
                    LogHelper.Error(e, "Convert打印数据异常");
                }
                finally
                {
                    FormatUtil.Clear();
                }
                return null;
            }
        }

        /// <summary>
        /// Writes rows in order into the stream. Element 0 is the tag and the following elements
        /// are its arguments, and each case assumes its argument count without checking. An empty
        /// row ends the whole job with null, and unknown tags are skipped.
        /// </summary>
        private byte[] Convert2Byte(List<string[]> printData, PrinterPosStream printer)
        {
            if (printData == null)
                return null;
            foreach (var sdata in printData)
            {
                var len = sdata.Length;
                if (len <= 0)
                    return null;
                int oldFontSize;
                string speaker;
                switch (sdata[0])
                {
                    case "TAG_NORMAL":
                        printer.print(sdata[1]);
                        // Element 2 must be exactly "True" to end the line; otherwise later output
                        // continues on the same line.
                        if (sdata[2].Equals("True"))
                            printer.printLineFeed();
                        break;

                    case "TAG_FEED_LINE":
                        printer.printLineFeed(DecimalUtils.ParseInt(sdata[1]));
                        break;

                    case "TAG_TITLE":
                        // With no third element, the title uses PrintData.FONT_SIZE_MAX.
                        if (len > 2)
                        {
                            var tagSize = sdata[2];
                            printTitle(printer, sdata[1], tagSize);
                        }
                        else
                        {
                            printTitle(printer, sdata[1], PrintData.FONT_SIZE_MAX);
                        }
                        break;

                    case "TAG_2STR":
                        // Uses whatever size the stream currently holds, e.g. 2 after a
                        // TAG_SETSIZE row with "大号".
                        print2Element(printer, sdata[1], sdata[2], printer.getFontSize());
                        break;

                    case "TAG_3STR":
                        print3Element(printer, sdata[1], sdata[2], sdata[3]);
                        break;

                    case "TAG_4STR":
                        print4Element(printer, sdata[1], sdata[2], sdata[3], sdata[4]);
                        break;

                    case "TAG_5STR":
                        print5Str(printer, sdata[1], sdata[2], sdata[3], sdata[4],sdata[5]);
                        break;
                    case "TAG_SETSIZE":
                        var fontSize = sdata[1];
                        // Only "大号" selects size 2; any other text selects 1.
                        var size = fontSize.Equals("大号") ? 2 : 1;
                        printer.setFontSize(size);
                        break;

                    case "TAG_STAR":
                        printer.printAstLine();
                        break;

                    case "TAG_LINE":
                        // The separator is drawn at size 0, then the previous size is restored so
                        // the text that follows keeps its size.
                        oldFontSize = printer.getFontSize();
                        printer.setFontSize(0);
                        printer.printLine();
                        printer.setFontSize(oldFontSize);
                        printer.printLineFeed();
                        break;

                    case "TAG_QRCODE":
                        printer.setAlignCenter();
                        var urlStr = sdata[1];
                        // The key is "QR:" plus the text, e.g. "QR:abc". On a miss the bitmap is
                        // rendered and cached, and if rendering gives no bitmap the row prints
                        // nothing.
                        var bmp = Bitmaps.Get("QR:" + urlStr);
                        if (bmp == null && mEncode != null)
                        {
                            bmp = mEncode.url2Bitmap(urlStr);
                            if (bmp != null)
                                Bitmaps.Put("QR:" + urlStr, bmp, KeyAlreadyExistAction.REPLACE);
                        }

                        if (bmp == null)
                            break;
                        printer.printBitmap(bmp);
                        // An optional caption in element 2 is printed under the code and ends its
                        // line.
                        if (!TextUtils.isEmpty(sdata[2]))
                        {
                            printer.print(sdata[2]);
                            printer.printLineFeed();
                        }
                        break;
                    case "TAG_BARCODE":
                        var barcodeStr = sdata[1];
                        var showHri = false;
                        printer.setAlignLeft();
                        // With no third element the readable line stays off. The flag is part of
                        // the key, e.g. "BAR:True:12345", so the same text with and without it is
                        // cached separately.
                        if (sdata.Length > 2)
                        {
                            showHri = sdata[2].Equals("True");
                        }
                        var barcodeBmp = Bitmaps.Get("BAR:" + showHri + ":" + barcodeStr);
                        if (barcodeBmp == null && mEncode != null)
                        {
                            barcodeBmp = mEncode.barcode2Bitmap(barcodeStr,showHri);
                            if (barcodeBmp != null)
                                Bitmaps.Put("BAR:" + showHri + ":" + barcodeStr, barcodeBmp, KeyAlreadyExistAction.REPLACE);
                        }

                        if (barcodeBmp == null)
                            break;
                        printer.printBitmap(barcodeBmp);
                        printer.printLineFeed();
                        break;

                    case "TAG_PALY_BUZZ":
                        speaker = sdata[1];
                        // The buzzer is only triggered when element 1 is empty.
                        if (TextUtils.isEmpty(speaker))
                        {
                            printer.playBuzzer();
                        }
                        break;
                    case "TAG_PAPERCUT":
                        printer.feedPaperCut();
                        break;
                    case "TAG_FEED_PAPERCUT":
                        printer.feedPaperCutPartial();
                        break;
                    case "TAG_PRINT_ADN_FEED_LINE":
                        printer.printAndFeedLines();
                        break;
                    default:
                        break;
                }
            }
            return printer.getData();
        }


        /// <summary>
        /// Chooses the layout from the row's length instead of a tag. The last element also acts as
        /// a size flag: "MAX" maps to "大号" and size 2, anything else to "小号" and size 1. E.g.
        /// {"Total","12.00","MAX"} has length 3 and prints as two aligned columns at size 2.
        /// </summary>
        private byte[] ConvertCustom2Byte(List<string[]> printData, PrinterPosStream printer)
        {
            if (printData == null)
                return null;
            foreach (var sdata in printData)
            {
                var len = sdata.Length;
                if (len <= 0)
                    return null;

                var tag = sdata[0];
                var data = sdata[len - 1];
                var fontSize = data.Equals("MAX") ? "大号" : "小号";
                var size = fontSize.Equals("大号") ? 2 : 1;
                switch (len)
                {
                    case 1:
                        // A lone "TAG_STAR" prints asterisks; any other single-element row prints
                        // a dashed line and a line feed.
                        if (tag.Equals("TAG_STAR"))
                            printer.printAstLine();
                        else
                        {
                            printer.printLine();
                            printer.printLineFeed();
                        }
                        break;
                    case 2:
                        // The tag itself is the title text, because element 1 only serves as the
                        // size flag.
                        printTitle(printer, tag, fontSize);
                        break;

                    case 3:
                        print2Element(printer, tag, sdata[1], size);
                        break;
                    case 4:
                        // Element 3 is the size flag. "CENTER" pads element 1 with repeats of
                        // element 2, "BAR_CODE" reads element 2 as the readable-line flag, and any
                        // other tag prints nothing.
                        if (tag.Equals("CENTER"))
                            printer.insertStrInMark(sdata[1], sdata[2], size);
                        else if (tag.Equals("BAR_CODE"))
                        {
                            var barcodeStr = sdata[1];
                            var showHri = false;
                            printer.setAlignLeft();
                            // Always true here, since the row has four elements.
                            if (sdata.Length > 2)
                            {
                                showHri = sdata[2].Equals("True");
                            }
                            var barcodeBmp = Bitmaps.Get("BAR:" + showHri + ":" + barcodeStr);
                            if (barcodeBmp == null && mEncode != null)
                            {
                                barcodeBmp = mEncode.barcode2Bitmap(barcodeStr,showHri);
                                if (barcodeBmp != null)
                                    Bitmaps.Put("BAR:" + showHri + ":" + barcodeStr, barcodeBmp, KeyAlreadyExistAction.REPLACE);
                            }

                            if (barcodeBmp == null)
                                break;
                            printer.printBitmap(barcodeBmp);
                            printer.printLineFeed();
                        }
                        break;
                    case 5:
                        // The fifth element is only the size flag, which print4Element ignores
                        // because it sets its own size.
                        print4Element(printer, sdata[0], sdata[1], sdata[2], sdata[3]);
                        break;
                    default:
                        break;
                }
            }
            return printer.getData();
        }


        /// <summary>
        /// Sets the size before padding so the stream's state matches the width printInOneLine
        /// uses; a null right column prints as empty.
        /// </summary>
        private void print2Element(PrinterPosStream printer, string left, string right,int fontSize)
        {
            printer.setFontSize(fontSize);
            printer.printInOneLine(left, right==null?"":right, fontSize);
            printer.printLineFeed();
        }

        /// <summary>
        /// Gives the columns weights 3.5, 1 and 1. endLine returns the assembled text, which is
        /// printed here without a separate line feed.
        /// </summary>
        private void print3Element(PrinterPosStream printer, string str1, string str2, string str3)
        {
            FormatUtil.addLineElement(str1, 3.5f, (int) System.Windows.HorizontalAlignment.Left);
            FormatUtil.addLineElement(str2, 1, (int) System.Windows.HorizontalAlignment.Left);
            FormatUtil.addLineElement(str3, 1, (int) System.Windows.HorizontalAlignment.Left);
            printer.print(FormatUtil.endLine());
        }

        private void print4Element(PrinterPosStream printer, string str1, string str2, string str3, string str4)
        {
            // Switches to the small size first. The weights come from the stream, e.g. 4.5, 3, 2,
            // 2 on 80mm paper and 4.5, 3, 3, 3 otherwise, and the list must hold at least four
            // entries.
            printer.setFontSize(FontSizeStr2Int("小号"));
            List<float> weights = printer.GetFontWeight();
            FormatUtil.addLineElement(str1, weights[0], (int) System.Windows.HorizontalAlignment.Left);
            FormatUtil.addLineElement(str2, weights[1], (int) System.Windows.HorizontalAlignment.Left);
            FormatUtil.addLineElement(str3, weights[2], (int) System.Windows.HorizontalAlignment.Left);
            FormatUtil.addLineElement(str4, weights[3], (int) System.Windows.HorizontalAlignment.Left);
            printer.print(FormatUtil.endLine());
        }

        private void print5Str(PrinterPosStream printer, string str1, string str2, string str3, string str4, string str5)
        {
            // The first column gets weight 2.5 and the other four get 1 each.
            FormatUtil.addLineElement(str1, 2.5f, (int) System.Windows.HorizontalAlignment.Left);
            FormatUtil.addLineElement(str2, 1, (int) System.Windows.HorizontalAlignment.Left);
            FormatUtil.addLineElement(str3, 1, (int) System.Windows.HorizontalAlignment.Left);
            FormatUtil.addLineElement(str4, 1, (int) System.Windows.HorizontalAlignment.Left);
            FormatUtil.addLineElement(str5, 1, (int) System.Windows.HorizontalAlignment.Left);
            printer.print(FormatUtil.endLine());
        }

        private void printTitle(PrinterPosStream printer, string title, string fontSize)
        {
            // Emphasis, centering and the given size apply only to the title line. Afterwards size
            // 0, no emphasis and left alignment are restored, so the next rows start from that
            // state.
            printer.setEmphasizedOn();
            printer.setAlignCenter();
            printer.setFontSize(FontSizeStr2Int(fontSize));
            printer.print(title);
            printer.printLineFeed();
            printer.setFontSize(0);
            printer.setEmphasizedOff();
            printer.setAlignLeft();
        }

        private int FontSizeStr2Int(string fontSizeStr)
        {
            // Returns 2 only for a string equal to PrintData.FONT_SIZE_MAX and 1 otherwise, so
            // callers passing "大号" or "小号" depend on how that constant compares.
            return fontSizeStr.Equals(PrintData.FONT_SIZE_MAX) ? 2 : 1;
        }
    }
}
