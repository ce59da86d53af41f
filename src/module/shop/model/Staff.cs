using System.Collections.Generic;

namespace weltator.module.shop.model
{
    public class Staff
    {
        public string id { get; set; }
        public string no { get; set; }
        public string name { get; set; }
        public string tel { get; set; }
        public List<Auth> process_auth_list { get; set; }
    }
}
