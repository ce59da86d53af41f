/*
 * Builds every backend endpoint once, on first use of the class, by joining the ServerUrl setting
 * with a fixed path such as "api/login". HttpRequester posts to these strings as they are, and
 * WebSocketManager derives its socket address from HOST. The values never change while the process
 * runs, so a changed setting is only seen after a restart.
 */
using System.Configuration;

namespace weltator.net
{
    /// <summary>
    /// The backend's endpoints, under the address in the ServerUrl setting.
    /// </summary>
    public static class ApiClient
    {
        /// <summary>
        /// Read from the program's own config file, whichever process has loaded it.
        /// </summary>
        public static readonly string HOST = ConfigurationManager.OpenExeConfiguration(typeof(ApiClient).Assembly.Location)
            .AppSettings.Settings["ServerUrl"].Value;

        public static readonly string CHECK_ALREADY_LOGIN = HOST + "api/check_already_login";
        public static readonly string COMMIT_DETAIL_OP_LOG = HOST + "api/commit_detail_op_log";
        public static readonly string COMMIT_LOG = HOST + "api/commit_log";
        public static readonly string FETCH_DIFF_PRO_LIST = HOST + "api/fetch_diff_pro_list";
        public static readonly string GET_ACTIVITY_LIST = HOST + "api/get_activity_list";
        public static readonly string GET_CATELIST_V2 = HOST + "api/get_catelist_v2";
        public static readonly string GET_CONFIG = HOST + "api/get_config";
        public static readonly string GET_LATEST_PRO_VER = HOST + "api/get_latest_pro_ver";
        public static readonly string GET_MULTI_BARCODE_PRO_RELATION_LIST = HOST + "api/get_multi_barcode_pro_relation_list";
        public static readonly string GET_PRODUCT_LIST = HOST + "api/get_product_list";
        public static readonly string GET_PROMOTION_PLAN = HOST + "api/get_promotion_plan";
        public static readonly string GET_SHOP_CONFIG_LIST = HOST + "api/get_shop_config_list";
        public static readonly string GET_SHOP_INFO = HOST + "api/get_shop_info";
        public static readonly string LOGIN = HOST + "api/login";
        public static readonly string OFF_LINE_PAY = HOST + "api/off_line_pay";
        public static readonly string OFF_LINE_QUERY = HOST + "api/off_line_query";
        public static readonly string PRODUCT_VER_QUERY = HOST + "api/product_ver_query";
        public static readonly string QUERY_COUPON = HOST + "api/query_coupon";
        public static readonly string QUERY_COUPON_BY_NO_CPT = HOST + "api/query_coupon_by_no_cpt";
        public static readonly string QUERY_LATEST_VERSION = HOST + "api/query_latest_version";
        public static readonly string QUERY_MEMBER = HOST + "api/query_member";
        public static readonly string REGISTER_COUPON_V2 = HOST + "api/register_coupon_v2";
        public static readonly string REPORT_FETCH_TASK_PROGRESS = HOST + "api/report_fetch_task_progress";
        public static readonly string REPORT_OP_LOG = HOST + "api/report_op_log";
        public static readonly string SUCCESS_CALLBACK = HOST + "api/success_callback";
        public static readonly string SYNC_ORDER = HOST + "api/sync_order";
        public static readonly string UPDATE_BONUS = HOST + "api/update_bonus";
        public static readonly string VERIFY_COUPON_BY_NO_CPT = HOST + "api/verify_coupon_by_no_cpt";
        public static readonly string VIP_PAY_RESULT = HOST + "api/vip_pay_result";
    }
}
