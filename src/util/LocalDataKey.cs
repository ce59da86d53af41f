/*
 * Holds string constants used as data keys. Code that reads or writes an entry sees each
 * constant's value, not its name, so renaming a constant is harmless but changing its text points
 * at a different entry.
 */
namespace weltator.util
{
    /// <summary>
    /// 纯粹数据key
    /// </summary>
    public static class LocalDataKey
    {
        public const string SHOP_ID = "SHOP_ID";
        /// <summary>
        /// Name and value differ here: the key text is "Sign".
        /// </summary>
        public const string PSW_MD5 = "Sign";
        public const string PSW = "PSW";
        public const string STAFF_NO = "STAFF_NO";
        public const string SHOP_DATA = "SHOP_DATA";
        public const string SHOP_CONFIG = "SHOP_CONFIG";
        public const string STAFF = "STAFF";
        public const string STAFF_LIST = "STAFF_LIST";

        public const string GET_CATELIST_V2 = "GET_CATELIST_V2";
        public const string SET_PRESET_PRODUCT = "SET_PRESET_PRODUCT";

        public const string SESSIONS_ID = "SESSIONS_ID";
        public const string TOKEN = "TOKEN";
        public const string HANGUP_NO = "HANGUP_NO";
        public const string IGNORE_UPDATE_VERSION = "IGNORE_UPDATE_VERSION";
        /// <summary>
        /// Three distinct keys, so data stored under one is not visible under the others.
        /// </summary>
        public const string QUICK_MENU_LIST = "QUICK_MENU_LIST";
        public const string QUICK_NEWMENU_LIST = "QUICK_NEWMENU_LIST";
        public const string QUICK_NEWMENU_LIST_V2 = "QUICK_NEWMENU_LIST_V2";
        /// <summary>
        /// Two separate keys, so a local and a temporary version id can be held at the same time.
        /// </summary>
        public const string PRO_VER_ID_LOCAL = "PRO_VER_ID_LOCAL";
        public const string PRO_VER_ID_TEMP = "PRO_VER_ID_TEMP";
        public const string PROMOTION_VER_ID = "PROMOTION_VER_ID";
        /// <summary>
        /// This one also differs from its name: the key text is CUR_PRO_UPDATE_TIME.
        /// </summary>
        public const string LATEST_PRO_UPDATE_TIME = "CUR_PRO_UPDATE_TIME";

        public const string BRAND_TITLE = "BRAND_TITLE";
        public const string TICKET_PRO_SUFFIX = "TICKET_PRO_SUFFIX";
        public const string SERIAL_NO = "SERIAL_NO";
        public const string LOCAL_CONFIG = "LOCAL_CONFIG";
        public const string SHOP_SET_CONFIG = "SHOP_SET_CONFIG";
        public const string SHOP_CONF_LIST = "SHOP_CONF_LIST";
        public const string AUTH_LIST = "AUTH_LIST";
        public const string STAFF_AUTH_LIST = "STAFF_AUTH_LIST";
        public const string ALI_MCH_ID = "ALI_MCH_ID";
        public const string AUTH_APP_ID = "AUTH_APP_ID";
        public const string DOMAIN_MAP = "DOMAIN_MAP";
        public const string OSD_IP = "OSD_IP";
        public const string SETTING_LOGIN = "SETTING_LOGIN";
        public const string SETTING_DEVICE = "SETTING_DEVICE";
    }
}
