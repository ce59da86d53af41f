/*
 * Top-level category with the same fields as Cate plus its children. The children are Cate
 * objects, so they carry no further children.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace weltator.module.product.model
{
    /// <summary>
    /// 商品分类
    /// </summary>
    public class ProGeneralities
    {
        public String id { get; set; }
        public String code { get; set; }
        public String category_name { get; set; }
        public List<Cate> child { get; set; }



    }
}
