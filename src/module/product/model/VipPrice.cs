/*
 * Holds one member price as a string with its index. GetPrice parses the string through
 * DecimalUtils.Parse, and Copy makes a separate object with the same two values.
 */
using weltator.util;
using Newtonsoft.Json;
using System;

namespace weltator.module.product.model
{
    public class VipPrice
    {
        public int index { get; set; }
        public String price { get; set; }

        public float GetPrice()
        {
            return DecimalUtils.Parse(price);
        }

        public VipPrice Copy() {
            VipPrice vipPrice = new VipPrice();
            vipPrice.index=this.index;
            vipPrice.price = this.price;
            return vipPrice;
        }
    }
}
