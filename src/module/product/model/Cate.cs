/*
 * Plain category record holding an id, a code and a name.
 */
using Newtonsoft.Json;
using System;

namespace weltator.module.product.model
{
    public class Cate
    {
        public String id { get; set; }
        public String code { get; set; }
        public String category_name { get; set; }
    }
}
