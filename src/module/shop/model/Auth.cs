/*
 * Holds one permission entry whose authority is read as three states: "Y" makes able() true, "N"
 * makes unable() true, and any other value, including the empty default, makes both false.
 */
using System;

namespace weltator.module.shop.model
{
    public class Auth
    {
        public int id { get; set; }
        public string name { get; set; } = "";
        public string no { get; set; } = "";
        public string authority { get; set; } = "";
        public string param { get; set; } = "";

        public bool able()
        {
            return !string.IsNullOrEmpty(authority) && authority.Equals("Y");
        }
        public bool unable()
        {
            return !string.IsNullOrEmpty(authority) && authority.Equals("N");
        }
    }
}
