/*
 * Wraps one order kept offline as stored content, with its number, id and date.
 */
using weltator.util;

namespace weltator.module.order.model
{
    public class OffLineOrder
    {
        public int id { get; set; }
        public string no { get; set; }
        public string content { get; set; }
        /// <summary>
        /// date starts as an empty string rather than null, whichever constructor is used.
        /// </summary>
        public string date { get; set; } = "";

        public OffLineOrder(string data, string no)
        {
            this.content = data;
            this.no = no;
        }

        public OffLineOrder()
        {
        }

    }
}
