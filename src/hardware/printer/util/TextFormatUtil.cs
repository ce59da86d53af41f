/*
 * Lays out fixed-width text rows, measured in bytes of Global.TICKET_ENCODING. Callers add
 * elements with addLineElement, each with a weight and an alignment, then call endLine. It splits
 * the row width among them by weight, pads or cuts each to its share and clears the elements for
 * the next row. The width comes from a paper spec (32, 42 or 48 bytes) or is given directly.
 * Elements accumulate on the instance, so one instance builds one row at a time.
 */
using weltator.@global;
using weltator.util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace weltator.hardware.printer.util
{
    public class TextFormatUtil
    {
        /// <summary>
        /// Row widths in bytes per paper spec: 32 by default, 42 for "76mm" and 48 for "80mm".
        /// </summary>
        private static int DEFAULT_LINE_BYTE_SIZE = 32;
        private static int LINE_BYTE_SIZE_80 = 48;
        private static int LINE_BYTE_SIZE_76 = 42;
        private static String SEPARATOR = "$";

        private int lineByteSize = DEFAULT_LINE_BYTE_SIZE;

        private readonly StringBuilder sb = new StringBuilder();
        private readonly List<TextWeightBean> lineElements = new List<TextWeightBean>();

        public TextFormatUtil(string spe = "")
        {
            SetSpe(spe);
        }

        public TextFormatUtil(int lineByteSize)
        {
            this.lineByteSize = lineByteSize;
        }

        public string getLineTitle(string title, int multiple)
        {
            sb.Clear();
            // Left padding is half the leftover space. For example, width 32, multiple 1 and an
            // 8-byte title give (32 - 8) / 2 = 12 spaces. A title wider than the width gets none.
            for (int i = 0; i < (lineByteSize / multiple - getBytesLength(title)) / 2; i++)
            {
                sb.Append(" ");
            }

            sb.Append(title);
            // Ends with "\n", while endLine rows end with Environment.NewLine.
            sb.Append("\n");
            return sb.ToString();
        }

        public void setLineByteSize(int lineByteSize)
        {
            this.lineByteSize = lineByteSize;
        }

        /// <summary>
        /// 根据权重获取对应的文本
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        private string GetLineTextAccordingWeight(IList<TextWeightBean> list)
        {
            // Locks on this instance while the shared sb is rebuilt.
            lock (this)
            {
                sb.Clear();
                float sumSize = 0;
                float totalWeight = list.Sum(t => t.getWeight());
                for (int i = 0; i < list.Count; i++)
                {
                    TextWeightBean textWeightBean = list[i];
                    string showText = textWeightBean.getText();
                    int align = textWeightBean.getAlign();
                    int holdSize = 0;
                    // Each column gets the floor of its weight share, and the last takes whatever
                    // is left, so the row sums to lineByteSize bytes. For example, weights 2, 1
                    // and 1 at width 30 give 15, 7 and 8.
                    if (i == list.Count - 1)
                    {
                        holdSize = (int)(lineByteSize - sumSize);
                    }
                    else
                    {
                        holdSize = (int)(textWeightBean.getWeight() / totalWeight * lineByteSize);
                    }

                    sumSize += holdSize;
                    showText = formatText(showText, holdSize, align);
                    sb.Append(showText);
                }

                sb.Append(Environment.NewLine);
                return sb.ToString();
            }
        }

        /// <summary>
        /// 添加一行的元素
        /// </summary>
        /// <param name="element">元素内容</param>
        /// <param name="weight">权重</param>
        /// <returns>this</returns>
        public TextFormatUtil addLineElement(string element, float weight = 1, int align = 0)
        {
            // Elements build up until endLine or Clear is called.
            lineElements.Add(new TextWeightBean(element, weight, align));
            return this;
        }

        /// <summary>
        /// 把一行的每个元素作为一栏显示出来
        /// </summary>
        /// <returns>显示一行的字符串</returns>
        public String endLine()
        {
            String str = GetLineTextAccordingWeight(lineElements);
            // Clearing here lets the next row start empty.
            lineElements.Clear();
            return str;
        }

        private string formatText(string showText, int holdSize, int align)
        {
            int txtSize = getBytesLength(showText);
            // Text over its share is cut by subText. Shorter text is padded: align 0 adds spaces
            // after, align 2 adds them before, and align 1 adds none.
            if (txtSize > holdSize)
            {
                showText = subText(showText, holdSize);
            }
            else
            {
                for (int i = 0; i < holdSize - txtSize; i++)
                {
                    if (align == 0)
                    {
                        showText += " ";
                    }
                    else if (align == 1)
                    {
                    }
                    else if (align == 2)
                    {
                        showText = " " + showText;
                    }
                }
            }

            return showText;
        }

        /// <summary>
        /// Chars are kept until the running byte count passes holdSize minus the bytes of "..". The
        /// char that crossed is dropped. For example, with one byte per char, "ABCDEFGH" at size 6
        /// becomes "ABCD..". A column too narrow for the dots is left blank.
        /// </summary>
        private string subText(string showText, int holdSize)
        {
            int byteCount = 0;
            int endIndex = 0;
            int dotsSize = getBytesLength("..");
            for (int i = 0; i < showText.Length; i++)
            {
                string intercept = showText.Substring(i, 1);
                byteCount += getBytesLength(intercept);
                endIndex = i;

                if (byteCount > holdSize - dotsSize)
                {
                    break;
                }
            }

            showText = showText.Substring(0, endIndex) + (holdSize < dotsSize ? "" : "..");
            return formatText(showText, holdSize, 0);
        }

        private static int getMaxLength(Object[] msgs)
        {
            int maxLength = 0;
            foreach (var msg in msgs)
            {
                var msgLength = getBytesLength(msg.ToString());
                if (msgLength > maxLength)
                {
                    maxLength = msgLength;
                }
            }

            return maxLength;
        }

        /// <summary>
        /// Adds one element of "- " repeated lineByteSize / 2 times, so width 32 gives 16 pairs, 32
        /// chars. It appears only after endLine.
        /// </summary>
        public void WriteLine()
        {
            var text = new StringBuilder();
            var line = lineByteSize / 2;
            while (line > 0)
            {
                text.Append("- ");
                line--;
            }

            addLineElement(text.ToString());
        }

        private static int getBytesLength(String msg)
        {
            // A null string is measured as the text "null".
            return getBytes(msg ?? "null")
                .Length;
        }

        private static byte[] getBytes(string text)
        {
            return Global.TICKET_ENCODING.GetBytes(text);
        }

        /// <summary>
        /// 设置内容居中显示
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public string Center(string input)
        {
            // This measures with Encoding.Default rather than TICKET_ENCODING. For example, width
            // 48 and 10 bytes give 24 - 5 = 19 spaces.
            int strlen = Encoding.Default.GetByteCount(input);
            string space = "";
            for (int i = 0, len = lineByteSize / 2 - strlen / 2; i < len; i++)
            {
                space += " ";
            }

            return space + input;
        }

        /// <summary>
        /// 设置字体大小
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public string FontSize(string input)
        {
            // Returns the text unchanged.
            return input;
        }

        public void SetSpe(string spe)
        {
            // An unrecognized spec keeps the current width.
            if (string.IsNullOrEmpty(spe))
            {
                lineByteSize = DEFAULT_LINE_BYTE_SIZE;
            }
            else if (spe.Equals("80mm"))
            {
                lineByteSize = LINE_BYTE_SIZE_80;
            }
            else if (spe.Equals("76mm"))
            {
                lineByteSize = LINE_BYTE_SIZE_76;
            }
        }

        public void Clear()
        {
            // Resets both the buffer and any pending row elements.
            sb.Clear();
            lineElements.Clear();
        }
    }
}
