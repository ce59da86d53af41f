/*
 * Logs a staff member into a shop and prepares the till for that shop. Go validates the input,
 * sends the MD5 of the password and returns RESULT_OFFLINE when the login request throws or gives
 * nothing back. Otherwise it resets the cached managers, stores session and staff data in
 * LocalData, loads shop data through InitShopDataTask, opens the websocket, resends offline orders
 * and loads the shop configuration and OSD. Progress text goes to the listener set by SetListener.
 */
using weltator.hardware.osd;
using weltator.module.database.dbhelper;
using weltator.module.order;
using weltator.module.order.@event;
using weltator.module.product;
using weltator.module.runnable.task.result;
using weltator.module.setting;
using System;
using weltator.net.websocket;

namespace weltator.module.runnable.task {

    using util;
    using net;
    using net.Result;
    using net.RestSharp;
    using module.shop;
    using module.shop.model;

    public class LoginTask : BaseTask<int>
    {
        private readonly string _shopId;
        private readonly string _staffNo;
        private readonly string _password;
        /// <summary>
        /// Go returns RESULT_OK after a full login and RESULT_OFFLINE when the server gave no
        /// reply; other failures go through Error or CheckResult.
        /// </summary>
        public const int RESULT_OK = 0;
        public const int RESULT_OFFLINE = 1;
        public LoginTask(string shopId, string staffNo, string psw) {
            _shopId = shopId;
            _staffNo = staffNo;
            _password = psw;
        }

        private Action<String> LoadingHint { get; set; }
        protected override int Go() {
            if (IsEmpty(_shopId)) Error("店铺编号不能为空");
            if (IsEmpty(_staffNo)) Error("员工号或手机号不能为空");
            if (IsEmpty(_password)) Error("密码不能为空");

            LoadingHint?.Invoke("正在验证登录，请稍后...");
            // The MD5 hash, not the typed password, is sent and later stored under Sign and PSW.
            var psw = EncryptUtils.Md5(_password);
            var @params = Map("shop_id", _shopId)
                .Put("name", _staffNo)
                .Put("password", psw);
            @params.Put("app", "retail");
            LoginResult loginResult = null;
            try
            {
                loginResult = HttpRequester.PostSync<LoginResult>(ApiClient.LOGIN, @params);
            }
            catch (Exception) {
                return RESULT_OFFLINE;
            }

            if (loginResult == null) return RESULT_OFFLINE;
            CheckResult(loginResult);
            // Init resets the cached managers after CheckResult and before LocalData.Init and the
            // writes that follow.
            Init();
            LoadingHint?.Invoke("正在加载店铺配置，请稍后...");
            LocalData.Init(_shopId);

            LocalData.Put("SESSIONS_ID", loginResult.sessionid);
            LocalData.Put("TOKEN", loginResult.jwt_token);
            LocalData.Put("TICKET_PRO_SUFFIX", loginResult.print_ticket_product_append);
            // Only the first shop in the login reply is loaded; its id, not the entered _shopId,
            // is passed to InitShopDataTask.
            var shop = loginResult.shoplist[0];
            LoadingHint?.Invoke("正在加载促销活动，请稍后...");
            var shopResult = new InitShopDataTask(shop.id).Exec();

            CheckResult(shopResult);
            ShopConfigUtils.get().saveStaffInfo(loginResult.staff);
            var result = shopResult.Data;
            ShopConfigUtils.get().saveShop(result.shop);
            ShopConfigUtils.get().saveShopConfig(result.shop_conf);
            LocalData.Put("STAFF_LIST", JsonUtils.toJson(loginResult.staff_list));
            LocalData.PutObj("AUTH_LIST", loginResult.process_auth_list);
            LocalData.PutObj("STAFF_AUTH_LIST", loginResult.staff_permission_config);
            LocalData.Put("ALI_MCH_ID", loginResult.ali_mch_id);
            LocalData.Put("AUTH_APP_ID", loginResult.auth_app_id);
            LocalData.Put("Sign", psw);
            LocalData.Put("PSW", psw);
            LocalData.Put("STAFF_NO", _staffNo);
            LogHelper.OpRecord("员工登录："+_staffNo);

            // The websocket is opened and offline orders are resent only after the session id and
            // token are stored.
            WebSocketManager.Get().Open();
            SyncOfflineOrders();
            LoadingHint?.Invoke("正在加载店铺配置，请稍后...");
            InitShopSetConfig();
            Reporter.Get().Put("登录成功");
            return RESULT_OK;
        }
        /// <summary>
        /// Fetches the shop config list and the set config; a missing result or a failed reply goes
        /// to Error, otherwise both are saved and the cash_ip of the set config is passed to
        /// InitOsd.
        /// </summary>
        private void InitShopSetConfig()
        {
            var shopConfigList = HttpRequester.PostSync<GetShopConfigListResult>(ApiClient.GET_SHOP_CONFIG_LIST, Map());
            if (shopConfigList?.result?.current == null)
            {
                Error("获取配置失败：接口超时");
            }
            if (shopConfigList != null && !shopConfigList.IsSucceed()) Error(shopConfigList.errmsg);
            var config = HttpRequester.PostSync<GetConfigResult>(ApiClient.GET_CONFIG, Map());
            if (config?.result == null)
            {
                Error("获取配置失败：接口超时");
            }
            if (config != null && !config.IsSucceed()) Error(config.errmsg);
            if (shopConfigList != null) ShopConfigUtils.get().SaveShopConfigList(shopConfigList.result.current);
            if (config == null) return;
            ShopConfigUtils.get().SaveShopSetConfig(config.result);
            if (config.result == null) return;
            
            var ip = config.result.cash_ip;
            InitOsd(ip);
        }

        /// <summary>
        /// Orders whose sync failed are sent again as FinishOrderTask sent them, and dropped from
        /// the store once the server takes them.
        /// </summary>
        private static void SyncOfflineOrders()
        {
            var dao = DaoManager.Get().OfflineOrderDao();
            foreach (var order in dao.QueryAll())
            {
                // Each callback removes its row only on a successful reply, so a failed order
                // stays in the store for the next call.
                var no = order.no;
                HttpRequester.Post<BaseResult>(ApiClient.SYNC_ORDER, new Map<string, string> { { "order_list", order.content } },
                    res =>
                    {
                        if (res.IsSucceed()) dao.DeleteByNo(no);
                        else LogHelper.Warn("同步离线订单失败：单号" + no + "，返回数据：" + JsonUtils.toJson(res));
                    }, err => LogHelper.Warn("同步离线订单失败：单号" + no + "，可能是网络原因"));
            }
        }

        /// <summary>
        /// The IP is recorded even when empty, which leaves the display uninitialised; otherwise
        /// the display is set up with 16 lines and the content watcher is registered.
        /// </summary>
        private static void InitOsd(string ip) {
            OsdManager.Get().setIP(ip);
            if(string.IsNullOrEmpty(ip)) return;
            OsdManager.Get().init(ip);
            LogHelper.Info("DJ_OSD_INIT_RESULT，ip:" + ip);
            OsdManager.Get().setLineNum(16);
            OsdContentMarker.Get().RegisterEventWatcher();
        }

        /// <summary>
        /// Resets every shared manager to empty and reinitialises the order event bus, so data
        /// loaded for this login starts from empty managers.
        /// </summary>
        private static void Init() {
            ShopConfigUtils.SetEmpty();
            ProPool.SetEmpty();
            DaoManager.SetEmpty();
            HangupOrderManager.SetEmpty();
            OrderManager.SetEmpty();
            AuthManager.SetEmpty();
            GlobalSetting.SetEmpty();
            OsdManager.Get().SetEmpty();
            OrderEventBus.Get().Init();
        }

        /// <summary>
        /// Sets the callback that receives the progress messages Go shows at each stage.
        /// </summary>
        public void SetListener(Action<String> action) {
            LoadingHint = action;
        }
    }
}
