/*
 * Carries a summary of the last finished order: the totals and counts as strings and the print
 * rows as string arrays.
 */
using System;
using System.Collections.Generic;

namespace weltator.module.order.model
{
    public class LastOrderModel
    {
        public string no { get; set; }
        public string finish_time { get; set; }
        public string total_price { get; set; }
        public string discount_price { get; set; }
        public string change_price { get; set; }
        public string pro_count { get; set; }
        public List<String[]> print_data { get; set; }


        /// <summary>
        /// Sets every property except no, which stays null until assigned. The arguments put
        /// change_price before discount_price, which differs from the property order.
        /// </summary>
        public  LastOrderModel(string finish_time, string total_price, string change_price, string discount_price, string pro_count, List<string[]> print_data)
        {
           this.finish_time = finish_time;
            this.total_price = total_price;
            this.change_price = change_price;
            this.discount_price = discount_price;
            this.pro_count = pro_count;
            this.print_data = print_data;

           
        }




    }
}
