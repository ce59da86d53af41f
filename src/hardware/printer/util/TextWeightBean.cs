/*
 * Immutable holder for one TextFormatUtil row element: its text, its weight (share of the row
 * width) and its alignment code (0 pads after, 2 pads before).
 */
using System;

namespace weltator.hardware.printer.util
{
    public class TextWeightBean
    {
        private String text;
        private float weight;
        private int align;

        public TextWeightBean(string text, float weight, int align = 0)
        {
            this.text = text;
            this.weight = weight;
            this.align = align;
        }

        public String getText()
        {
            return text;
        }

        public int getAlign()
        {
            return align;
        }

        public float getWeight()
        {
            return weight;
        }
    }
}
