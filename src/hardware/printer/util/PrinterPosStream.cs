/*
 * Builds an ESC/POS command buffer in memory for one ticket. Every helper ends in write, which
 * encodes text with the ticket encoding and appends to a BinaryWriter over a MemoryStream that
 * reset opens with the printer-initialize command. Layout helpers size their output from the paper
 * width string spe ("80mm", "76mm" or anything else) and from the font size that setFontSize
 * records. getData appends a size-0 command, returns the bytes and closes the writer, and the next
 * write starts a new buffer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using weltator.hardware.printer.core;
using weltator.util;
using weltator.@global;

namespace weltator.hardware.printer.util
{
    public class PrinterPosStream
    {
        private BinaryWriter bos;
        private MemoryStream output;
        /// <summary>
        /// Read once when the type loads; printTitle uses it to measure the title.
        /// </summary>
        private readonly static Encoding encoding = Global.TICKET_ENCODING;
        private string spe;

        /// <summary>
        /// The last size passed to setFontSize, kept only on this side and never read back from the
        /// printer.
        /// </summary>
        private int size = 1;
        /// <summary>
        /// Column weights for four-column rows, filled in by the constructor.
        /// </summary>
        private List<float> fontWeight= new List<float>();

        public List<float> GetFontWeight()
        {
            return fontWeight != null ? fontWeight : (fontWeight = new List<float>());
        }

        public PrinterPosStream(string spe)
        {
            this.spe = spe;
            // On 80mm paper the last two columns get weight 2, on narrower paper weight 3, so the
            // first two columns take a larger share on wide paper.
            float weight = spe.Equals("80mm") ? 2 : 3;
            fontWeight.Add(4.5f);
            fontWeight.Add(3f);
            fontWeight.Add(weight);
            fontWeight.Add(weight);
            // Opens the buffer with the initialize command, so each stream starts from the
            // printer's default state.
            reset();
        }

        public string getSpe()
        {
            return spe;
        }

        public void setAlignCenter()
        {
            write(PrinterPosCmd.alignCenter());
        }

        public void setAlignLeft()
        {
            write(PrinterPosCmd.alignLeft());
        }

        public void setAlignRight()
        {
            write(PrinterPosCmd.alignRight());
        }

        public void setEmphasizedOn()
        {
            write(PrinterPosCmd.emphasizedOn());
        }

        public void setEmphasizedOff()
        {
            write(PrinterPosCmd.emphasizedOff());
        }

        public void setFontSize(int size)
        {
            this.size = size;
            write(PrinterPosCmd.fontSizeSetBig(size));
        }

        public void setLineHeight(int height)
        {
            // Values outside 0 to 255 are dropped instead of being cut down by the byte cast.
            if (height >= 0 && height <= 255)
                write(PrinterPosCmd.printLineHeight((byte) height));
        }

        public void printAstLine()
        {
            // getLineWidth counts pairs, so 80mm gives 24 × "**" = 48 asterisks, 76mm gives 40 and
            // other widths 32.
            int width = getLineWidth();
            string str = "";
            while (width > 0)
            {
                str += "**";
                width--;
            }
            print(str);
            printLineFeed();
        }

        public void insertStrInMark(string str, string mark, int fontSize)
        {
            // Marks per side are the line's pairs minus the text length, with the length doubled
            // at size 1. E.g. 80mm, "ABC", size 1: 24 − 6 = 18 marks on each side; at size 2: 24 −
            // 3 = 21. A count of zero or less adds no marks.
            int width = getLineWidth() - (str.Length)*(fontSize == 1 ? 2 : 1);
            string newMark = "";
            while (width > 0)
            {
                newMark += mark;
                width--;
            }
            setAlignCenter();
            setFontSize(fontSize);
            print(newMark + str + newMark);
            // Alignment goes back to left, but the font size stays at fontSize for later text.
            setAlignLeft();
            printLineFeed();
        }

        public void print(string text)
        {
            if (text == null)
                return;
            write(text);
        }

        public void openMoneyBox(bool isStandard)
        {
            // isStandard chooses between two different cash-drawer command sequences.
            if (isStandard)
            {
                write(new byte[] { 0x1B, 0x70, 0x00, 0xFF, 0xFF });
            }
            else
            {
                write(new byte[] { 0x10, 0x14, 0x00, 0x00 });//开钱箱命令
            }
        }

        public void printTitle(string title, int textSize)
        {
            if (title == null) return;
            StringBuilder temp = new StringBuilder();
            // Centers with leading spaces: half of (line width + 1), minus the title's
            // GetBytesLength under the ticket encoding, halved again. E.g. 80mm at size 2 with a
            // 4-byte title: (24/2 − 4)/2 = 4 spaces. A negative count adds no spaces, and no line
            // feed is written.
            int count = ((getLineStringWidth(textSize) + 1)/2 - title.GetBytesLength(encoding)) / 2;
            for (int i = 0; i < count; i++)
            {
                temp.Append(" ");
            }
            temp.Append(title);
            write(temp.ToString());
        }

        public void printLine()
        {
            // Writes getLineWidth pairs of "- ", e.g. 48 characters on 80mm, with no line feed.
            int count = getLineWidth();
            string line = "";
            while (count > 0)
            {
                line += "- ";
                count--;
            }
            print(line);
        }

        private int getLineWidth()
        {
            switch (spe)
            {
                case "80mm":
                    return 24;
                case "76mm":
                    return 20;
                default:
                    return 16;
            }
        }

        public void printInOneLine(string str1, string str2, int textSize=0)
        {
            int lineWidth = getLineStringWidth(textSize);
            // Pads between the two texts so the second ends at the right edge, using the remainder
            // so that overlong text wraps. E.g. 80mm at size 1 (47 columns): widths summing to 10
            // give 37 spaces; a sum of 50 gives 47 − 3 = 44, ending the second text on the wrapped
            // line. A sum that is an exact multiple of the width adds a full line of spaces.
            int count = lineWidth - ((getStringWidth(str1) + getStringWidth(str2)) % lineWidth);
            string temp = "";
            while (count > 0)
            {
                temp += " ";
                count--;
            }
            print(str1 + temp + str2);
        }

        protected int getLineStringWidth(int fontSize)
        {
            switch (spe)
            {
                case "80mm":
                    // Columns per line; size 2 allows roughly half the size-1 count for each paper
                    // width.
                    return fontSize == 2 ? 23 : 47;
                case "76mm":
                    return fontSize == 2 ? 20 : 42;
                default:
                    return fontSize == 2 ? 15 : 31;
            }
        }

        private int getStringWidth(string str)
        {
            var cs = str.ToCharArray();
            int count = 0;
            foreach (char c in cs)
            {
                // Characters that isChinese accepts count as two columns, all others as one.
                count += isChinese(c) ? 2 : 1;
            }
            return count;
        }

        private int getDrawableMaxWidth()
        {
            switch (spe)
            {
                case "80mm":
                    return 500;
                case "76mm":
                    return 460;
                default:
                    return 380;

            }
        }

        private Bitmap scalingBitmap(int maxWidth)
        {
            return null;
        }

        private Bitmap scalingBitmap2(int maxWidth)
        {
            return null;
        }

        public void printBitmap(Bitmap bmp)
        {
            // ESC 3 0 sets line spacing to zero so that the 24-dot bands print edge to edge.
            var dat = "\x1B\x33\x00";
            var data = new byte[dat.Length];
            for (var i = 0; i < dat.Length; i++)
            {
                data[i] = (byte) dat[i];
            }
            write(data);
            data[0] = 0;
            data[1] = 0;
            data[2] = 0;
            var p24Dot = new byte[] {0, 0, 0, 0, 0};
            p24Dot[0] = 0x1B;
            p24Dot[1] = 0x2A;
            p24Dot[2] = 33; //表示24点双密度图像打印模式
            // The width is sent as a low and a high byte, e.g. 300 pixels gives 44 and 1.
            p24Dot[3] = (byte) (bmp.Width%256); //图像宽度
            p24Dot[4] = (byte) (bmp.Width/256); //图形宽度

            // Sends Height/24 + 1 bands, and rows past the bitmap's bottom stay as zero bits; e.g.
            // a height of 48 sends three bands and the third has no dots.
            for (var k = 0; k < bmp.Height/24 + 1; k++)
            {
                write(p24Dot);
                for (var j = 0; j < bmp.Width; j++)
                {
                    for (var m = 0; m < 24; m++)
                    {
                        // Each column takes three bytes, with the top row in the high bit of the
                        // first byte. A pixel prints only when its red channel is exactly 0; e.g.
                        // m = 10 adds 0x80 >> 2 = 0x20 to data[1].
                        if ((k*24 + m) < bmp.Height)
                        {
                            if (bmp.GetPixel(j, k*24 + m).R == 0)
                            {
                                data[m/8] += (byte) (0x80 >> (m%8));
                            }
                        }
                    }
                    write(data);
                    // The bytes are zeroed after each column because bits are added to them, not
                    // assigned.
                    data[0] = 0;
                    data[1] = 0;
                    data[2] = 0;
                }
                //换行
                var newLine = new byte[] {0x0A};
                write(newLine);
            }
            // ESC 2 restores the default line spacing for the text that follows.
            write(new byte[] {0x1B, 0x32});
            write("\n\n");
        }


        private Bitmap scalingBitmap(Bitmap bitmap, int maxWidth)
        {
            if (bitmap == null || bitmap.Width <= 0 || bitmap.Height <= 0)
                return null;
            try
            {
                float ratio = (float) maxWidth/bitmap.Width;
                float width = bitmap.Width*ratio;
                float height = bitmap.Height*ratio;
                Graphics g = Graphics.FromImage(bitmap);
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.DrawImage(bitmap, new Rectangle(0, 0, ((int) width), ((int) height)),
                    new Rectangle(0, 0, bitmap.Width, bitmap.Height), GraphicsUnit.Pixel);
                g.Dispose();
                return bitmap;
            }
            catch (Exception)
            {
                return bitmap;
            }
        }

        public void printLineFeed(int count = 1)
        {
            write(PrinterPosCmd.nextLine(count));
        }

        public void feedPaperCut()
        {
            write(PrinterPosCmd.feedPaperCutAll());
        }

        public void feedPaperCutPartial()
        {
            write(PrinterPosCmd.feedPaperCutPartial());
        }

        public void printAndFeedLines(int line = 1)
        {
            // line is cast to byte, so counts above 255 wrap around.
            write(PrinterPosCmd.printAndFeedLines((byte) line));
        }

        public static bool isChinese(char c)
        {
            // Covers U+4E00 to U+9FBB of the CJK Unified Ideographs block; full-width punctuation
            // and other scripts count as one column.
            return c >= 0x4e00 && c <= 0x9fbb;
        }

        public void reset()
        {
            // Closing the previous writer throws away its content; the new MemoryStream holds only
            // the initialize command.
            bos?.Flush();

            bos?.Close();

            output = new MemoryStream();
            bos = new BinaryWriter(output, Global.TICKET_ENCODING);

            write(PrinterPosCmd.init_printer());
        }

        public byte[] getData()
        {
            // Size 0 is written before the snapshot so the ticket ends at the default size.
            setFontSize(0);
            bos.Flush();
            var result = output.ToArray();
            bos.Close();
            // Setting the writer to null makes the next write call reset, so the same instance can
            // build another ticket.
            bos = null;
            return result;
        }

        public void write(byte[] data)
        {
            if (bos == null)
            {
                reset();
            }
            bos.Write(data);
        }

        public void write(string text)
        {
            write(Global.TICKET_ENCODING.GetBytes(text));
        }

        public int getFontSize()
        {
            return size;
        }

        public void playBuzzer()
        {
        }

        public void PrintBarCode(string barCode, int width = 1, bool showHri = false)
        {
            if (showHri)
            {
                write(PrinterPosCmd.select_font_hri(2));
                write(PrinterPosCmd.select_position_hri(2));
            }

            // Height and width are sent before the print command because the printer applies them
            // to the barcode that follows.
            write(PrinterPosCmd.setBarcodeHeight(80));
            write(PrinterPosCmd.setBarcodeWidth((byte) width));
            write(PrinterPosCmd.print_bar_code2(73, barCode));
        }
    }
}
