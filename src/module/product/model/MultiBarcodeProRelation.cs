/*
 * Links an extra barcode, multi_bar_code, to a product by its proid and main bar_code.
 */
using Newtonsoft.Json;
using System;

namespace weltator.module.product.model
{
    public class MultiBarcodeProRelation
    {
        public String proid { get; set; }
        public String multi_bar_code { get; set; }
        public String bar_code { get; set; }


    }
}
