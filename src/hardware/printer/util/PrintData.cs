/*
 * Collects a print job as an ordered list of string arrays. Element 0 of each array is a TAG_
 * constant, and the elements after it are that command's arguments. Each public method appends one
 * or more entries, and getPrintData hands the list to the caller, which interprets it for the
 * printer. Booleans are stored as their ToString text. The font size is tracked in curFontSize,
 * while Center keeps the line width from the last known paper size.
 */
using System.Collections.Generic;

namespace weltator.hardware.printer.util
{
    public class PrintData
    {
        public const string TAG_NORMAL = "TAG_NORMAL";

        public const string TAG_TITLE = "TAG_TITLE";

        public const string TAG_LINE = "TAG_LINE";

        public const string TAG_STAR = "TAG_STAR";

        public const string TAG_2STR = "TAG_2STR";

        public const string TAG_3STR = "TAG_3STR";

        public const string TAG_4STR = "TAG_4STR";

        public const string TAG_5STR = "TAG_5STR";

        public const string TAG_QRCODE = "TAG_QRCODE";

        public const string TAG_BARCODE = "TAG_BARCODE";

        public const string TAG_SETSIZE = "TAG_SETSIZE";

        public const string TAG_PLAY_BUZZ = "TAG_PALY_BUZZ";

        public const string TAG_PAPERCUT = "TAG_PAPERCUT";

        public const string TAG_FEED_LINE = "TAG_FEED_LINE";

        public const string TAG_FEED_PAPERCUT = "TAG_FEED_PAPERCUT";

        public const string TAG_PRINT_AND_FEED_LINE = "TAG_PRINT_ADN_FEED_LINE";

        /// <summary>
        /// STAR and LINE are single shared arrays that are added by reference every time, so every
        /// separator entry in the list is the same array object.
        /// </summary>
        private string[] STAR = { TAG_STAR };

        private string[] LINE = { TAG_LINE };
        
        /// <summary>
        /// This list grows only by appending. The order of entries is the order of printing.
        /// </summary>
        private readonly List<string[]> printData = new List<string[]>();

        public static string FONT_SIZE_MAX = "大号";

        public static string FONT_SIZE_MID = "中号";

        public static string FONT_SIZE_MIN = "小号";

        /// <summary>
        /// Only setFontSize updates this field. print(fontSize, …) reads it to restore the previous
        /// size afterwards.
        /// </summary>
        public string curFontSize = FONT_SIZE_MAX;
        
        /// <summary>
        /// Line widths are measured in bytes at the normal font: 32 for 58mm paper, 42 for 76mm and
        /// 48 for 80mm.
        /// </summary>
        private const int DefaultLineByteSize = 32;

        private const int LineByteSize80 = 48;

        public static readonly int LineByteSize76 = 42;

        /// <summary>
        /// This starts at the 58mm width and is changed only by Center. An unrecognised paper size
        /// keeps whatever width the last call set.
        /// </summary>
        private int _lineByteSize = DefaultLineByteSize;

        public void printAstLine()
        {
            printData.Add(STAR);
        }

        public void printTitle(string title)
        {
            printData.Add(new string[]
            {
                TAG_TITLE,
                title
            });
        }

        public void printTitle(string title, string fontSize)
        {
            printData.Add(new string[]
            {
                TAG_TITLE,
                title,
                fontSize
            });
        }

        /// <summary>
        /// The line-feed flag is stored as "True" or "False" in the third element.
        /// </summary>
        public void print(string str, bool printLineFeed = true)
        {
            printData.Add(new[]
            {
                TAG_NORMAL,
                str,
                printLineFeed.ToString()
            });
        }

        /// <summary>
        /// Each fed line is a normal entry holding a single space, so count 2 adds two entries and
        /// zero or a negative count adds none.
        /// </summary>
        public void feedLine(int count = 1)
        {
            for (var i = 0; i < count; i++) print(" ");
        }

        public void print2Str(string str1, string str2)
        {
            printData.Add(new[]
            {
                TAG_2STR,
                str1,
                str2
            });
        }

        public void print4Str(string str1, string str2, string str3, string str4)
        {
            printData.Add(new[]
            {
                TAG_4STR,
                str1,
                str2,
                str3,
                str4
            });
        }

        public void print3Str(string str1, string str2, string str3)
        {
            printData.Add(new[]
            {
                TAG_3STR,
                str1,
                str2,
                str3
            });
        }

        public void print5Str(string str1, string str2, string str3, string str4, string str5)
        {
            printData.Add(new[]
            {
                TAG_5STR,
                str1,
                str2,
                str3,
                str4,
                str5
            });
        }

        /// <summary>
        /// The empty default for bottomText still produces a three-element entry, so consumers see
        /// the same shape either way.
        /// </summary>
        public void printQrCode(string url, string bottomText = "")
        {
            printData.Add(new[]
            {
                TAG_QRCODE,
                url,
                bottomText
            });
        }

        public void printBarcode(string barcode, bool showHri = true)
        {
            printData.Add(new[]
            {
                TAG_BARCODE,
                barcode,
                showHri.ToString()
            });
        }

        /// <summary>
        /// The field is updated before the tag is added, so curFontSize always reflects the most
        /// recent size command in the list.
        /// </summary>
        public void setFontSize(string fontSize)
        {
            curFontSize = fontSize;
            printData.Add(new[]
            {
                TAG_SETSIZE,
                curFontSize
            });
        }

        public void printLine()
        {
            printData.Add(LINE);
        }

        public void playBuzz(int printId)
        {
            printData.Add(new[]
            {
                TAG_PLAY_BUZZ,
                printId.ToString()
            });
        }

        public void paperCut()
        {
            printData.Add(new[]
            {
                TAG_PAPERCUT
            });
        }

        public void printStar()
        {
            printData.Add(STAR);
        }

        /// <summary>
        /// This returns the internal list itself, so later calls on this PrintData keep changing
        /// the list the caller holds.
        /// </summary>
        public List<string[]> getPrintData()
        {
            return printData;
        }

        /// <summary>
        /// Three entries are added: the new size, the text, and then the old size again. Later
        /// entries therefore keep the size that was in effect before the call.
        /// </summary>
        public void print(string fontSize, string str, bool printLineFeed = true)
        {
            var oldFontSize = curFontSize;
            setFontSize(fontSize);
            print(str, printLineFeed);
            setFontSize(oldFontSize);
        }

        public void AddRange(List<string[]> pd)
        {
            printData.AddRange(pd);
        }

        /// <summary>
        /// 居中打印
        /// </summary>
        /// <param name="input"></param>
        /// <param name="paperSize"></param>
        /// <param name="fontSize"></param>
        public void Center(string input, string paperSize, string fontSize)
        {
            // The large font counts each byte twice and the padding is divided back by the same
            // factor. Example on 58mm paper with "ABCD" (4 bytes) in the large font: count is 8,
            // (16 − 4) / 2 gives 6 spaces. In the small font: count is 4, (16 − 2) / 1 gives 14
            // spaces. Text wider than the line makes j zero or negative, so no padding is added.
            var times = fontSize.Equals(FONT_SIZE_MAX) ? 2 : 1;
            // The byte count depends on Encoding.Default, so for non-ASCII text the padding
            // depends on that encoding's byte width per character.
            var count = System.Text.Encoding.Default.GetByteCount(input) * times;
            var tip = "";
            _lineByteSize = paperSize switch
            {
                "58mm" => DefaultLineByteSize,
                "76mm" => LineByteSize76,
                "80mm" => LineByteSize80,
                _ => _lineByteSize
            };
            var j = (_lineByteSize / 2 - count / 2)/times;
            for (var i = 0; i < j; i++) tip += " ";
            printData.Add(new[]
            {
                TAG_NORMAL,
                tip + input,
                true.ToString()
            });
        }
    }
}
