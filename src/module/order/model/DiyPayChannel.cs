/*
 * Describes one payment channel configured for a shop, including its timestamps, as string
 * properties only, with an empty constructor and no logic.
 */
using System;

namespace weltator.module.order.model
{
    public class DiyPayChannel
    {
        public String id { get; set; }
        public String shop_id { get; set; }
        public String mch_type { get; set; }
        public String mch_id { get; set; }
        public String create_time { get; set; }
        public String update_time { get; set; }
        public String alias { get; set; }


        public DiyPayChannel()
        {

        }
    }
}
