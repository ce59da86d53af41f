/*
 * The login response. It carries the session tokens, the current staff and full staff list, the
 * shops, and permission lists, plus payment and printing options. Staff and Staff lists have the
 * same types that ShopConfigUtils reads under STAFF and STAFF_LIST.
 */
using System.Collections.Generic;
using weltator.module.shop.model;

namespace weltator.net.Result
{
    public class LoginResult : BaseResult
    {
        public string jwt_token { get; set; }
        public string sessionid { get; set; }
        public string latest_version_id { get; set; }

        /// <summary>
        /// 当前店员
        /// </summary>
        public Staff staff { get; set; }

        public List<Shop> shoplist { get; set; }

        /// <summary>
        /// 店员列表
        /// </summary>
        public List<Staff> staff_list { get; set; }
        /// <summary>
        /// 权限列表
        /// </summary>
        public List<Auth> process_auth_list { get; set; }
        /// <summary>
        /// 店员权限配置
        /// </summary>
        public List<StaffAuth> staff_permission_config { get; set; }

        public string ali_mch_id { get; set; }
        public string shop_smid { get; set; }
        public string shoplogo_url { get; set; }
        public string open_online_mall { get; set; }
        /// <summary>
        /// 信用卡分期付款服务商户授权平台的授权ID，为空则无法开启银行卡分期
        /// </summary>
        public string auth_app_id { get; set; }
        /// <summary>
        /// 条码， print_qrcode
        /// </summary>
        public string print_ticket_product_append { get; set; } = "bar_code";
        /// <summary>
        /// Unlike the members above, this is a public field rather than a property, and it starts
        /// as "否".
        /// </summary>
        public string handover_not_print = "否";
    }
}
