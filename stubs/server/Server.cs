// Stand-in for the shop's backend: the cloud service behind weltator.net.ApiClient (28 endpoints at
// <prefix>api/<lower-case constant name>) and the push websocket of WebSocketManager (<prefix>ws).
// The real backend can't be had, so this small program answers the client from a seed file and
// does the work itself: it checks passwords and issues tokens, pages and versions the products,
// stores synced orders and logs, charges payment codes and member wallets, moves points and
// registers and consumes coupons. It is a separate program and does not reference src/.
//
// What seed.json holds (the ids tests use):
// - shop "1001" (维尔塔演示超市) with shop_conf, shop_config_list (able_operate_log "收银日志",
//   cart password "8888"), set_config (cash_ip "").
// - staff "001" 张敏 tel 13800000001 password "123456" (stored plain);
//   staff "002" 李强 tel 13800000002 password "888888" (stored as md5). LOGIN takes md5 hex.
// - products proid 1..18, bar code "690123450" + proid in 3 digits + EAN check (1 -> 6901234500011,
//   10 -> 6901234500103, 18 -> 6901234500189), except the weighed product 2. Of note:
//   1 可口可乐 3.00 (extra bar codes 6901234599916, 6901234599923 in the multi-barcode list; vip price);
//   2 红富士苹果 weighed, type "散称", bar_code (PLU) "10002", 12.80/kg; 18 早餐套餐 type "套餐";
//   the rest type "普通". All start at product version 1.
// - activities (template_type: id -> product): 打折促销 101 -> 3 (0.8); 特价活动 102 -> 4 (1.50);
//   第二件打折 103 -> 5 (0.5); 满折促销 104 -> 6 (2 pcs 0.9); 满件活动 105 -> 7 (3.00 each in whole 3s: 3 for 9.00);
//   满减活动 106 -> category 31 (products 8, 9; 50 off 10); 积分换购 107 -> 10 (49.90 + 500 points,
//   members only); 搭赠促销 108 -> buy 2 of 11 get 1 of 12; 组合活动 109 -> 13 + 14 for 9.00;
//   组合特价活动 110 -> 15 (6.00) + 16 (10.00); 满额返券 111 -> spend 30 get coupon template "21".
//   Price plan PP0001 -> product 17 at 5.00.
// - members 80000001 王芳 tel 13900000001 wallet 200.00 bonus 1000 (ali_user_id 2088000000000001);
//   80000002 赵磊 tel 13900000002 wallet 5.00 bonus 50.
// - vouchers 910001 满50减10; 910002 无门槛5元 (owned by ali_user_id 2088000000000001);
//   910003 套餐券 for product 18; 910004 already used by order OLD0001.
// Member numbers and voucher codes are digits, as the keypad dialogs take them; item numbers
// (a001..) and spelling codes (cn_py, e.g. kkkl) are lower case, as the on-screen keyboard types.
// - pay accounts, chosen by the longest prefix of the auth code: "13" pays at once (fee 0.6%);
//   "28" stays NEED_QUERY for 2 polls then pays; "10" has 1.00 (more is refused "余额不足");
//   "25" has 1.00 and is pending for 1 poll, then refused. Any other code is refused.
//   A paid code reports its account's openid (the payer at the channel) where the seed gives one.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace weltator.server
{
    /// <summary>
    /// One request as it arrived: the API name (for example "login") and its form fields.
    /// </summary>
    public class Call
    {
        public string Api;
        public Dictionary<string, string> Form;
    }

    public class Server
    {
        public const string DefaultPrefix = "http://127.0.0.1:8090/";

        /// <summary>
        /// Every request is handled under this lock; tests may take it while reading the state.
        /// </summary>
        public readonly object Lock = new object();
        public string Prefix;
        /// <summary>
        /// The seed, changed in place: products, members (wallet, bonus), vouchers (status),
        /// pay accounts (balance), activities.
        /// </summary>
        public JObject Seed;
        public int ProductVersion = 1;
        public string ProductUpdateTime = Now();
        public int PromotionVersion = 1;
        /// <summary>The most rows a list page holds, whatever _page_size asks (0 = no limit).</summary>
        public int MaxPageSize;
        /// <summary>proid -> the product version that last changed it.</summary>
        public readonly Dictionary<string, int> ProductVersions = new Dictionary<string, int>();
        /// <summary>{ver, proid, bar_code} per change; bar_code is the one before the change, proid "-100" = multi bar codes.</summary>
        public readonly List<JObject> ProductChanges = new List<JObject>();
        /// <summary>token -> {token, sessionid, shop_id, staff_id, staff_no, cash_sn, login_time}.</summary>
        public readonly Dictionary<string, JObject> Sessions = new Dictionary<string, JObject>();
        /// <summary>order_info.no -> the synced SyncOrderModel as sent.</summary>
        public readonly Dictionary<string, JObject> Orders = new Dictionary<string, JObject>();
        /// <summary>pay_no -> {pay_no, kind (code/wallet), order_no, auth_code|card_no, price, state (NEED_QUERY/SUCCESS/FAIL), polls_left, ...}.</summary>
        public readonly Dictionary<string, JObject> Payments = new Dictionary<string, JObject>();
        /// <summary>order_no -> {card_no, bonus_num, bonus_price, bonus}.</summary>
        public readonly Dictionary<string, JObject> BonusUpdates = new Dictionary<string, JObject>();
        /// <summary>order no -> {no, vip_no, price, update_bonus, pay_info}.</summary>
        public readonly Dictionary<string, JObject> VipPayResults = new Dictionary<string, JObject>();
        public readonly List<JObject> OpLogs = new List<JObject>();
        public readonly List<JObject> DetailOpLogs = new List<JObject>();
        /// <summary>task_id -> {task_id, date, status, total_count, suc_count, offset, remark}.</summary>
        public readonly Dictionary<string, JObject> FetchTasks = new Dictionary<string, JObject>();
        public readonly List<JObject> ErrorLogs = new List<JObject>();
        /// <summary>cash_sn (or token) -> the versions the device last reported through PRODUCT_VER_QUERY.</summary>
        public readonly Dictionary<string, JObject> DeviceVersions = new Dictionary<string, JObject>();
        /// <summary>Websocket session id -> {token, shop_id, cash_sn}.</summary>
        public readonly Dictionary<string, JObject> WsClients = new Dictionary<string, JObject>();
        public readonly List<string> WsReceived = new List<string>();
        /// <summary>Files served by GET at /download/&lt;name&gt;.</summary>
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public readonly List<Call> Calls = new List<Call>();
        /// <summary>APIs named here answer with a failure, as a backend in trouble does.</summary>
        public readonly HashSet<string> Refused = new HashSet<string>();

        private HttpServer mHttp;
        private int mSeq;
        private Dictionary<string, Func<Dictionary<string, string>, JObject, JObject>> mApis;
        private static readonly HashSet<string> NoTokenApis =
            new HashSet<string> { "login", "check_already_login", "commit_log", "query_latest_version" };

        public static void Main(string[] args)
        {
            var server = new Server();
            server.Start(args.Length > 0 ? args[0] : DefaultPrefix, args.Length > 1 ? args[1] : null);
            Console.WriteLine("weltator.server: HTTP " + server.Prefix + "api/..., websocket " +
                              server.Prefix.Replace("http", "ws") + "ws (Ctrl+C stops)");
            var quit = new ManualResetEvent(false);
            Console.CancelKeyPress += (o, e) => { e.Cancel = true; quit.Set(); };
            quit.WaitOne();
            server.Stop();
        }

        public void Start(string prefix = DefaultPrefix, string seedPath = null)
        {
            Prefix = prefix.EndsWith("/") ? prefix : prefix + "/";
            if (seedPath == null)
            {
                seedPath = Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location) ?? ".", "seed.json");
                if (!File.Exists(seedPath)) seedPath = "seed.json";
            }
            Seed = JObject.Parse(File.ReadAllText(seedPath, Encoding.UTF8));
            foreach (JObject p in Arr("products")) ProductVersions[(string)p["proid"]] = 1;
            var soft = Seed["soft"] as JObject;
            if (soft != null && S(soft, "file") != "") Files[S(soft, "file")] = Encoding.UTF8.GetBytes(S(soft, "file_text"));
            mApis = new Dictionary<string, Func<Dictionary<string, string>, JObject, JObject>>
            {
                {"login", Login}, {"check_already_login", CheckAlreadyLogin}, {"get_shop_info", GetShopInfo},
                {"get_activity_list", (f, s) => Ok(new JObject {["result"] = new JObject {["activity"] = Arr("activities").DeepClone()}})},
                {"get_promotion_plan", (f, s) => Ok(new JObject {["list"] = Arr("plans").DeepClone()})},
                {"success_callback", (f, s) => Ok(null)},
                {"get_catelist_v2", (f, s) => Ok(new JObject {["result"] = Arr("categories").DeepClone()})},
                {"get_shop_config_list", (f, s) => Ok(new JObject {["result"] = new JObject {["current"] = Seed["shop_config_list"].DeepClone()}})},
                {"get_config", (f, s) => Ok(new JObject {["result"] = Seed["set_config"].DeepClone()})},
                {"get_latest_pro_ver", (f, s) => Ok(new JObject {["result"] = new JObject {["latest_version_id"] = ProductVersion.ToString(), ["update_time"] = ProductUpdateTime}})},
                {"get_product_list", (f, s) => Page(f, Arr("products").Cast<JObject>().Select(ProductOut), 5000)},
                {"get_multi_barcode_pro_relation_list", (f, s) => Page(f, Arr("multi_barcodes").Cast<JObject>(), 2000)},
                {"fetch_diff_pro_list", FetchDiffProList}, {"product_ver_query", ProductVerQuery},
                {"query_member", QueryMember}, {"query_coupon", QueryCoupon}, {"query_coupon_by_no_cpt", QueryCouponByNo},
                {"verify_coupon_by_no_cpt", VerifyCoupon}, {"off_line_pay", OffLinePay}, {"off_line_query", OffLineQuery},
                {"update_bonus", UpdateBonus}, {"sync_order", SyncOrder}, {"vip_pay_result", VipPayResult},
                {"register_coupon_v2", RegisterCoupon}, {"report_op_log", (f, s) => StoreLogs(f, OpLogs)},
                {"commit_detail_op_log", (f, s) => StoreLogs(f, DetailOpLogs)},
                {"report_fetch_task_progress", ReportFetchTaskProgress}, {"commit_log", CommitLog},
                {"query_latest_version", QueryLatestVersion},
            };
            var uri = new Uri(Prefix);
            var address = uri.Host == "localhost" ? IPAddress.Loopback : IPAddress.Parse(uri.Host);
            mHttp = new HttpServer(address, uri.Port);
            mHttp.OnPost += (o, e) => Handle(e);
            mHttp.OnGet += (o, e) => Handle(e);
            mHttp.AddWebSocketService<WsClient>("/ws", c => c.Owner = this);
            mHttp.Start();
        }

        public void Stop()
        {
            if (mHttp != null && mHttp.IsListening) mHttp.Stop();
        }

        // ---------------------------------------------------------------- test hooks

        /// <summary>
        /// Changes (or, for an unknown proid, adds) a product, advances the global product version and
        /// records it for that product, so GET_LATEST_PRO_VER, FETCH_DIFF_PRO_LIST and
        /// PRODUCT_VER_QUERY report it.
        /// </summary>
        public void ChangeProduct(string proid, Action<JObject> change)
        {
            lock (Lock)
            {
                var pro = FindProduct(proid);
                if (pro == null)
                {
                    var nextId = Arr("products").Select(p => (int?)p["id"] ?? 0).DefaultIfEmpty(0).Max() + 1;
                    pro = new JObject { ["id"] = nextId, ["proid"] = proid, ["name"] = "", ["bar_code"] = "", ["price"] = "0.00", ["type"] = "普通" };
                    Arr("products").Add(pro);
                }
                var oldBarCode = S(pro, "bar_code");
                change(pro);
                ProductVersion++;
                ProductUpdateTime = Now();
                ProductVersions[proid] = ProductVersion;
                ProductChanges.Add(new JObject { ["ver"] = ProductVersion, ["proid"] = proid, ["bar_code"] = oldBarCode == "" ? S(pro, "bar_code") : oldBarCode });
            }
        }

        public void UpdateProductPrice(string proid, string price)
        {
            ChangeProduct(proid, p => p["price"] = price);
        }

        /// <summary>
        /// Changes the multi-barcode relation list; PRODUCT_VER_QUERY then lists proid "-100".
        /// </summary>
        public void ChangeMultiBarcodes(Action<JArray> change)
        {
            lock (Lock)
            {
                change(Arr("multi_barcodes"));
                ProductVersion++;
                ProductUpdateTime = Now();
                ProductChanges.Add(new JObject { ["ver"] = ProductVersion, ["proid"] = "-100", ["bar_code"] = "" });
            }
        }

        /// <summary>
        /// Changes activities or plans (given the seed) and advances the promotion version.
        /// </summary>
        public void ChangePromotions(Action<JObject> change)
        {
            lock (Lock)
            {
                change(Seed);
                PromotionVersion++;
            }
        }

        public void Broadcast(string json)
        {
            mHttp.WebSocketServices["/ws"].Sessions.Broadcast(json);
        }

        public void SendCommitOpLog(string date)
        {
            Broadcast(new JObject { ["type"] = "commit_op_log", ["date"] = date }.ToString(Formatting.None));
        }

        public void NotifyProUpdate()
        {
            Broadcast(new JObject { ["type"] = "pro_update" }.ToString(Formatting.None));
        }

        public JObject FindProduct(string proid)
        {
            return Arr("products").Cast<JObject>().FirstOrDefault(p => S(p, "proid") == proid);
        }

        /// <summary>Member by vip_no, card_no or phone.</summary>
        public JObject FindMember(string code)
        {
            if (string.IsNullOrEmpty(code)) return null;
            return Arr("members").Cast<JObject>().FirstOrDefault(m => S(m, "vip_no") == code || S(m, "card_no") == code || S(m, "tel") == code);
        }

        public JObject FindVoucher(string no)
        {
            if (string.IsNullOrEmpty(no)) return null;
            return Arr("vouchers").Cast<JObject>().FirstOrDefault(v => string.Equals(S(v, "no"), no.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The pay account whose prefix is the longest one the auth code starts with.</summary>
        public JObject FindPayAccount(string authCode)
        {
            return Arr("pay_accounts").Cast<JObject>().Where(a => S(a, "prefix") != "" && authCode.StartsWith(S(a, "prefix")))
                .OrderByDescending(a => S(a, "prefix").Length).FirstOrDefault();
        }

        // ---------------------------------------------------------------- HTTP plumbing

        private void Handle(HttpRequestEventArgs e)
        {
            var req = e.Request;
            var path = req.Url.AbsolutePath.Trim('/');
            byte[] body;
            string type = "application/json; charset=utf-8";
            int status = 200;
            if (path.StartsWith("download/", StringComparison.OrdinalIgnoreCase))
            {
                lock (Lock) Files.TryGetValue(Uri.UnescapeDataString(path.Substring(9)), out body);
                type = "application/octet-stream";
                if (body == null) { status = 404; body = new byte[0]; }
            }
            else if (path.StartsWith("api/", StringComparison.OrdinalIgnoreCase))
            {
                string text;
                using (var reader = new StreamReader(req.InputStream, Encoding.UTF8)) text = reader.ReadToEnd();
                var form = ParseForm(text);
                foreach (string key in req.QueryString.AllKeys.Where(k => k != null && !form.ContainsKey(k))) form[key] = req.QueryString[key];
                JObject reply;
                lock (Lock)
                {
                    reply = Dispatch(path.Substring(4).ToLowerInvariant(), form);
                }
                body = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
            }
            else
            {
                status = 404;
                body = Encoding.UTF8.GetBytes("{\"errcode\":\"404\",\"errmsg\":\"not found\"}");
            }
            var res = e.Response;
            res.StatusCode = status;
            // Each reply closes its connection: a kept-alive one the server has since dropped (say a
            // restart between tests) loses the client's next request under Mono.
            res.KeepAlive = false;
            res.ContentType = type;
            res.ContentLength64 = body.Length;
            res.OutputStream.Write(body, 0, body.Length);
            res.Close();
        }

        private JObject Dispatch(string api, Dictionary<string, string> form)
        {
            Calls.Add(new Call { Api = api, Form = form });
            Func<Dictionary<string, string>, JObject, JObject> handler;
            if (!mApis.TryGetValue(api, out handler)) return Fail("未知接口：" + api, "404");
            if (Refused.Contains(api)) return Fail("服务器繁忙，请稍后再试", "500");
            JObject session = null;
            if (!NoTokenApis.Contains(api))
            {
                session = FindSession(F(form, "token"), F(form, "sessionid"));
                if (session == null) return Fail("登录已失效，请重新登录", "401");
            }
            try
            {
                return handler(form, session);
            }
            catch (Exception ex)
            {
                return Fail("服务器异常：" + ex.Message, "500");
            }
        }

        private JObject FindSession(string token, string sessionId)
        {
            JObject session;
            if (token != "" && Sessions.TryGetValue(token, out session)) return session;
            return sessionId == "" ? null : Sessions.Values.FirstOrDefault(s => S(s, "sessionid") == sessionId);
        }

        private static Dictionary<string, string> ParseForm(string text)
        {
            var form = new Dictionary<string, string>();
            foreach (var pair in (text ?? "").Split('&'))
            {
                if (pair.Length == 0) continue;
                var i = pair.IndexOf('=');
                var key = Decode(i < 0 ? pair : pair.Substring(0, i));
                form[key] = i < 0 ? "" : Decode(pair.Substring(i + 1));
            }
            return form;
        }

        private static string Decode(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }

        // ---------------------------------------------------------------- small helpers

        private static JObject Ok(JObject payload)
        {
            var reply = new JObject { ["errcode"] = "0", ["errmsg"] = "" };
            if (payload != null) reply.Merge(payload);
            return reply;
        }

        private static JObject Fail(string msg, string code = "1")
        {
            return new JObject { ["errcode"] = code, ["errmsg"] = msg };
        }

        private JArray Arr(string key)
        {
            var arr = Seed[key] as JArray;
            if (arr == null) Seed[key] = arr = new JArray();
            return arr;
        }

        private static string F(Dictionary<string, string> form, string key)
        {
            string value;
            return form.TryGetValue(key, out value) && value != null ? value.Trim() : "";
        }

        private static string S(JToken obj, string key)
        {
            var value = obj?[key];
            return value == null || value.Type == JTokenType.Null ? "" : value.ToString();
        }

        /// <summary>Lenient number: "1.5", "1,5", " 2 ", "" (0).</summary>
        public static double Num(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return 0;
            s = s.Trim();
            s = s.Contains(".") ? s.Replace(",", "") : s.Replace(',', '.');
            double d;
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
        }

        private static double Round2(double d)
        {
            return Math.Round(d, 2, MidpointRounding.AwayFromZero);
        }

        private static string Money(double d)
        {
            return Round2(d).ToString("0.00", CultureInfo.InvariantCulture);
        }

        private static string Now()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        private static string Md5(string s)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(s)).Select(b => b.ToString("x2")));
        }

        private string NextId(string prefix)
        {
            return prefix + DateTime.Now.ToString("yyyyMMddHHmmss") + (++mSeq).ToString("D4");
        }

        private static JArray ParseArray(string json)
        {
            try { return JArray.Parse(json); } catch (Exception) { return null; }
        }

        private JObject ProductOut(JObject p)
        {
            var o = (JObject)p.DeepClone();
            var cate = Arr("categories").SelectMany(c => new[] { c }.Concat((c["child"] as JArray ?? new JArray()).Children()))
                .FirstOrDefault(c => S(c, "id") == S(p, "cate_id"));
            if (o["category_name"] == null) o["category_name"] = S(cate, "category_name");
            if (o["vip_price"] == null) o["vip_price"] = new JArray();
            foreach (var key in new[] { "is_loose", "deprecated", "intercept_promotion" })
                if (o[key] == null) o[key] = false;
            foreach (var key in new[] { "loose_bar_code", "sku_no", "serial_num", "supplier_id", "supplier_name", "origin", "expire_date" })
                if (o[key] == null) o[key] = "";
            return o;
        }

        private static JObject MemberOut(JObject m)
        {
            var o = (JObject)m.DeepClone();
            o.Remove("ali_user_id");
            if (o["join_activity_data"] == null) o["join_activity_data"] = new JArray();
            if (o["activity_product_left_num"] == null) o["activity_product_left_num"] = new JArray();
            return o;
        }

        private static JObject VoucherOut(JObject v)
        {
            var o = (JObject)v.DeepClone();
            foreach (var key in new[] { "used_order", "used_time", "ali_user_id", "vip_no", "bottom_text" }) o.Remove(key);
            return o;
        }

        private JObject Page(Dictionary<string, string> form, IEnumerable<JObject> items, int defaultSize)
        {
            var all = items.ToList();
            var size = (int)Num(F(form, "_page_size"));
            if (size <= 0) size = defaultSize;
            if (MaxPageSize > 0) size = Math.Min(size, MaxPageSize);
            var page = Math.Max(1, (int)Num(F(form, "_page")));
            var lastPage = Math.Max(1, (all.Count + size - 1) / size);
            return Ok(new JObject
            {
                ["result"] = new JObject
                {
                    ["total"] = all.Count, ["per_page"] = size, ["current_page"] = page, ["last_page"] = lastPage,
                    ["data"] = new JArray(all.Skip((page - 1) * size).Take(size))
                }
            });
        }

        // ---------------------------------------------------------------- login and shop

        private JObject Login(Dictionary<string, string> form, JObject none)
        {
            var shop = (JObject)Seed["shop"];
            if (F(form, "shop_id") != S(shop, "id")) return Fail("店铺不存在：" + F(form, "shop_id"));
            var name = F(form, "name");
            var staff = Arr("staff").Cast<JObject>().FirstOrDefault(s => name != "" && (S(s, "no") == name || S(s, "tel") == name));
            if (staff == null) return Fail("员工不存在");
            var expected = S(staff, "password_md5") != "" ? S(staff, "password_md5") : Md5(S(staff, "password"));
            if (!string.Equals(expected, F(form, "password"), StringComparison.OrdinalIgnoreCase)) return Fail("密码错误");
            var cashSn = F(form, "cash_sn");
            // One login per cash register: a new login there ends the earlier one.
            foreach (var old in Sessions.Values.Where(s => S(s, "cash_sn") == cashSn).ToList()) Sessions.Remove(S(old, "token"));
            var session = new JObject
            {
                ["token"] = Guid.NewGuid().ToString("N"), ["sessionid"] = Guid.NewGuid().ToString("N"), ["shop_id"] = S(shop, "id"),
                ["staff_id"] = S(staff, "id"), ["staff_no"] = S(staff, "no"), ["cash_sn"] = cashSn, ["login_time"] = Now()
            };
            Sessions[S(session, "token")] = session;
            var auths = Arr("process_auth_list");
            Func<JObject, JObject> staffOut = s => new JObject
                { ["id"] = S(s, "id"), ["no"] = S(s, "no"), ["name"] = S(s, "name"), ["tel"] = S(s, "tel"), ["process_auth_list"] = auths.DeepClone() };
            var reply = Ok(new JObject
            {
                ["jwt_token"] = session["token"], ["sessionid"] = session["sessionid"], ["latest_version_id"] = ProductVersion.ToString(),
                ["staff"] = staffOut(staff), ["shoplist"] = new JArray(shop.DeepClone()),
                ["staff_list"] = new JArray(Arr("staff").Cast<JObject>().Select(staffOut)),
                ["process_auth_list"] = auths.DeepClone(), ["staff_permission_config"] = Arr("staff_permission_config").DeepClone()
            });
            if (Seed["login_extra"] != null) reply.Merge(Seed["login_extra"]);
            return reply;
        }

        private JObject CheckAlreadyLogin(Dictionary<string, string> form, JObject none)
        {
            var staffNo = F(form, "staff_no");
            var staff = Arr("staff").Cast<JObject>().FirstOrDefault(s => S(s, "no") == staffNo || S(s, "tel") == staffNo);
            var no = staff == null ? staffNo : S(staff, "no");
            var other = Sessions.Values.FirstOrDefault(s => S(s, "staff_no") == no && S(s, "shop_id") == F(form, "shop_id") && S(s, "cash_sn") != F(form, "cash_sn"));
            return Ok(new JObject
            {
                ["return_data"] = new JObject
                {
                    ["login_status"] = other == null ? 0 : 1,
                    ["login_msg"] = other == null ? "" : "该账号已在收银机" + S(other, "cash_sn") + "登录（" + S(other, "login_time") + "）"
                }
            });
        }

        private JObject GetShopInfo(Dictionary<string, string> form, JObject session)
        {
            var shopId = F(form, "shop_id");
            if (shopId != "" && shopId != S(session, "shop_id")) return Fail("无权访问该店铺");
            return Ok(new JObject { ["shop"] = Seed["shop"].DeepClone(), ["shop_conf"] = Seed["shop_conf"].DeepClone() });
        }

        // ---------------------------------------------------------------- product versions

        private JObject FetchDiffProList(Dictionary<string, string> form, JObject session)
        {
            var begin = (int)Num(F(form, "version_begin"));
            var end = F(form, "version_end") == "" ? ProductVersion : (int)Num(F(form, "version_end"));
            if (end < begin) return Fail("版本号异常");
            var changed = Arr("products").Cast<JObject>()
                .Where(p => { int v; return ProductVersions.TryGetValue(S(p, "proid"), out v) && v >= begin && v <= end; });
            return Ok(new JObject { ["data"] = new JArray(changed.Select(ProductOut)) });
        }

        private JObject ProductVerQuery(Dictionary<string, string> form, JObject session)
        {
            var device = S(session, "cash_sn") != "" ? S(session, "cash_sn") : S(session, "token");
            var reported = new JObject { ["pro_version_id"] = F(form, "pro_version_id"), ["promotion_version_id"] = F(form, "promotion_version_id"), ["time"] = Now() };
            DeviceVersions[device] = reported;
            var since = (int)Num(F(form, "pro_version_id"));
            JArray prolist = null;
            // Oldest change per product since that version: its bar code is the one the device holds.
            var changes = ProductChanges.Where(c => (int)c["ver"] > since).GroupBy(c => S(c, "proid")).Select(g => g.First()).ToList();
            if (since == 0) changes = Arr("products").Cast<JObject>().Select(p => new JObject { ["proid"] = S(p, "proid"), ["bar_code"] = S(p, "bar_code") }).ToList();
            if (since < ProductVersion && changes.Count > 0)
                prolist = new JArray(changes.Select(c => new JObject { ["proid"] = S(c, "proid"), ["bar_code"] = S(c, "bar_code") }));
            return Ok(new JObject
            {
                ["latest_version_id"] = ProductVersion.ToString(), ["promotion_version_id"] = PromotionVersion.ToString(),
                ["pro_update_time"] = ProductUpdateTime, ["prolist"] = prolist
            });
        }

        // ---------------------------------------------------------------- members and coupons

        private JObject QueryMember(Dictionary<string, string> form, JObject session)
        {
            var member = FindMember(F(form, "vip_no")) ?? FindMember(F(form, "phone"));
            return member == null ? Fail("找不到该会员") : Ok(new JObject { ["result"] = MemberOut(member) });
        }

        private JObject QueryCoupon(Dictionary<string, string> form, JObject session)
        {
            var userId = F(form, "ali_user_id");
            var owner = Arr("members").Cast<JObject>().FirstOrDefault(m => userId != "" && S(m, "ali_user_id") == userId);
            var list = Arr("vouchers").Cast<JObject>().Where(v => Usable(v) && userId != "" &&
                (S(v, "ali_user_id") == userId || owner != null && S(v, "vip_no") == S(owner, "vip_no")));
            return Ok(new JObject { ["result"] = new JArray(list.Select(VoucherOut)) });
        }

        private static bool Usable(JObject voucher)
        {
            return S(voucher, "status") == "" || S(voucher, "status") == "未使用";
        }

        private JObject QueryCouponByNo(Dictionary<string, string> form, JObject session)
        {
            var voucher = FindVoucher(F(form, "no"));
            if (voucher == null) return Fail("券码不存在");
            if (!Usable(voucher)) return Fail("该券" + S(voucher, "status"));
            return Ok(new JObject { ["result"] = VoucherOut(voucher) });
        }

        private JObject VerifyCoupon(Dictionary<string, string> form, JObject session)
        {
            var voucher = FindVoucher(F(form, "no"));
            var orderNo = F(form, "order_no");
            if (voucher == null) return Fail("券码不存在");
            if (!Usable(voucher) && S(voucher, "used_order") != orderNo) return Fail("该券已被其他订单使用");
            if (orderNo == "") return Fail("订单号不能为空");
            if (Usable(voucher))
            {
                voucher["status"] = "已使用";
                voucher["used_order"] = orderNo;
                voucher["used_time"] = Now();
            }
            return Ok(new JObject { ["result"] = new JObject { ["code"] = S(voucher, "no"), ["price"] = S(voucher, "price"), ["use_limit"] = S(voucher, "limit") } });
        }

        private JObject RegisterCoupon(Dictionary<string, string> form, JObject session)
        {
            var codes = F(form, "noList").Split(',').Select(c => c.Trim()).Where(c => c != "").ToList();
            if (codes.Count == 0) return Fail("noList不能为空");
            var list = new JArray();
            foreach (var code in codes)
            {
                var voucher = FindVoucher(code);
                if (voucher == null)
                {
                    // "1" + coupon_id + time + check: a coupon template; "0" + 6-digit amount in fen + ...: cash coupon.
                    var template = code.StartsWith("1")
                        ? Arr("coupon_templates").Cast<JObject>().Where(t => code.StartsWith("1" + S(t, "id"))).OrderByDescending(t => S(t, "id").Length).FirstOrDefault()
                        : null;
                    if (template == null && !(code.StartsWith("0") && code.Length >= 7)) return Fail("无法识别的券码：" + code);
                    voucher = template != null
                        ? (JObject)template.DeepClone()
                        : new JObject { ["id"] = "", ["type"] = "现金券", ["name"] = "现金券", ["price"] = Money(Num(code.Substring(1, 6)) / 100), ["limit"] = "0" };
                    voucher["no"] = code;
                    voucher["status"] = "未使用";
                    voucher["stack_num"] = 0;
                    voucher["allow_other_discount"] = "是";
                    voucher["vip_no"] = F(form, "vip_no");
                    Arr("vouchers").Add(voucher);
                }
                list.Add(new JObject
                {
                    ["no"] = code, ["name"] = S(voucher, "name"), ["url"] = Prefix + "coupon/" + code,
                    ["bottom_text"] = S(voucher, "bottom_text"), ["remark"] = "满" + S(voucher, "limit") + "减" + S(voucher, "price")
                });
            }
            return Ok(new JObject { ["result"] = new JObject { ["couponList"] = list } });
        }

        private JObject UpdateBonus(Dictionary<string, string> form, JObject session)
        {
            var member = FindMember(F(form, "card_no"));
            if (member == null) return Fail("会员不存在");
            var orderNo = F(form, "order_no");
            if (orderNo == "" || !BonusUpdates.ContainsKey(orderNo))
            {
                var bonus = Round2((double)member["bonus"] + Num(F(form, "bonus_num")));
                if (bonus < 0) return Fail("会员积分不足，当前积分" + member["bonus"]);
                member["bonus"] = bonus;
                if (orderNo != "")
                    BonusUpdates[orderNo] = new JObject
                        { ["card_no"] = S(member, "vip_no"), ["bonus_num"] = Num(F(form, "bonus_num")), ["bonus_price"] = Num(F(form, "bonus_price")), ["bonus"] = bonus };
            }
            return Ok(new JObject { ["bonus"] = S(member, "bonus"), ["wallet"] = S(member, "wallet") });
        }

        private JObject VipPayResult(Dictionary<string, string> form, JObject session)
        {
            JObject info;
            try { info = JObject.Parse(F(form, "pay_info_json")); } catch (Exception) { return Fail("pay_info_json格式错误"); }
            var member = FindMember(F(form, "vip_no"));
            if (member == null) return Fail("会员不存在");
            var no = S(info, "no");
            JObject done;
            if (no == "" || !VipPayResults.TryGetValue(no, out done))
            {
                // One point per whole yuan paid.
                var points = Math.Floor(Num(S(info, "price")));
                member["bonus"] = Round2((double)member["bonus"] + points);
                done = new JObject { ["no"] = no, ["vip_no"] = S(member, "vip_no"), ["price"] = S(info, "price"), ["update_bonus"] = points.ToString(CultureInfo.InvariantCulture), ["pay_info"] = info };
                if (no != "") VipPayResults[no] = done;
            }
            return Ok(new JObject { ["result"] = new JObject { ["vip"] = MemberOut(member), ["update_bonus"] = S(done, "update_bonus") } });
        }

        // ---------------------------------------------------------------- payments

        private JObject OffLinePay(Dictionary<string, string> form, JObject session)
        {
            var price = Round2(Num(F(form, "price")));
            var orderNo = F(form, "no") != "" ? F(form, "no") : F(form, "order_no");
            if (price <= 0) return Fail("支付金额错误");
            if (orderNo == "") return Fail("订单号不能为空");
            var cardNo = F(form, "card_no");
            var authCode = F(form, "auth_code");
            if (cardNo == "" && authCode == "") return Fail("付款码不能为空");
            var key = cardNo != "" ? "wallet|" + orderNo + "|" + cardNo + "|" + Money(price) : "code|" + orderNo + "|" + authCode;
            var pay = Payments.Values.FirstOrDefault(p => S(p, "key") == key);
            if (pay != null) return PayReply(pay);
            if (cardNo != "")
            {
                var member = FindMember(cardNo);
                if (member == null) return Fail("会员不存在");
                var wallet = Num(S(member, "wallet"));
                if (wallet < price) return Fail("会员余额不足，当前余额" + Money(wallet));
                member["wallet"] = Money(wallet - price);
                if (member["cash_balance"] != null) member["cash_balance"] = Money(Math.Max(0, Num(S(member, "cash_balance")) - price));
                pay = NewPay(key, "wallet", orderNo, price, "余额支付");
                pay["card_no"] = S(member, "vip_no");
                pay["state"] = "SUCCESS";
                return PayReply(pay);
            }
            var account = FindPayAccount(authCode);
            if (account == null) return Fail("付款码无效，请刷新付款码后重试");
            var first = authCode.Substring(0, 1);
            pay = NewPay(key, "code", orderNo, price, S(account, "pay_method") != "" ? S(account, "pay_method")
                : first == "1" ? "微信支付" : first == "2" ? "支付宝支付" : first == "6" ? "银联支付" : "移动支付");
            pay["auth_code"] = authCode;
            pay["account"] = S(account, "prefix");
            pay["openid"] = S(account, "openid");
            pay["polls_left"] = (int?)account["pending_polls"] ?? 0;
            pay["state"] = "NEED_QUERY";
            if ((int)pay["polls_left"] <= 0) Settle(pay);
            return PayReply(pay);
        }

        private JObject NewPay(string key, string kind, string orderNo, double price, string payMethod)
        {
            var pay = new JObject
            {
                ["pay_no"] = NextId("P"), ["key"] = key, ["kind"] = kind, ["order_no"] = orderNo, ["price"] = Money(price),
                ["pay_method"] = payMethod, ["fee"] = "0.00", ["create_time"] = Now()
            };
            Payments[S(pay, "pay_no")] = pay;
            return pay;
        }

        private void Settle(JObject pay)
        {
            var account = Arr("pay_accounts").Cast<JObject>().FirstOrDefault(a => S(a, "prefix") == S(pay, "account"));
            var price = Num(S(pay, "price"));
            var balance = Num(S(account, "balance"));
            if (account == null || balance < price)
            {
                pay["state"] = "FAIL";
                pay["errmsg"] = "余额不足";
                return;
            }
            account["balance"] = Money(balance - price);
            pay["fee"] = Money(price * ((double?)account["fee_rate"] ?? 0));
            pay["state"] = "SUCCESS";
            pay["finish_time"] = Now();
        }

        private static JObject PayReply(JObject pay)
        {
            switch (S(pay, "state"))
            {
                case "NEED_QUERY":
                    return new JObject { ["errcode"] = "NEED_QUERY", ["errmsg"] = "用户支付中，请稍候", ["pay_no"] = pay["pay_no"] };
                case "FAIL":
                    return new JObject { ["errcode"] = "1", ["errmsg"] = pay["errmsg"], ["pay_no"] = pay["pay_no"] };
            }
            return Ok(new JObject
            {
                ["pay_no"] = pay["pay_no"], ["pay_method"] = pay["pay_method"], ["price"] = pay["price"], ["discount_price"] = "0.00",
                ["openid"] = S(pay, "openid"), ["fee_info"] = new JObject { ["fee"] = pay["fee"], ["fee_back_price"] = pay["fee"] }
            });
        }

        private JObject OffLineQuery(Dictionary<string, string> form, JObject session)
        {
            JObject pay;
            if (!Payments.TryGetValue(F(form, "pay_no"), out pay)) return Fail("支付单不存在");
            if (S(pay, "state") == "NEED_QUERY")
            {
                var left = (int)pay["polls_left"];
                if (left > 0) pay["polls_left"] = left - 1;
                else Settle(pay);
            }
            return PayReply(pay);
        }

        // ---------------------------------------------------------------- orders and logs

        private JObject SyncOrder(Dictionary<string, string> form, JObject session)
        {
            var list = ParseArray(F(form, "order_list"));
            if (list == null) return Fail("order_list格式错误");
            var nos = list.OfType<JObject>().Select(o => S(o["order_info"], "no")).ToList();
            if (nos.Count == 0 || nos.Any(no => no == "")) return Fail("订单号不能为空");
            foreach (JObject order in list.OfType<JObject>()) Orders[S(order["order_info"], "no")] = order;
            return Ok(new JObject { ["count"] = nos.Count });
        }

        private JObject StoreLogs(Dictionary<string, string> form, List<JObject> store)
        {
            var list = ParseArray(F(form, "data"));
            if (list == null) return Fail("data格式错误");
            var added = 0;
            foreach (JObject row in list.OfType<JObject>())
            {
                var flagId = S(row, "flag_id");
                if (flagId != "" && store.Any(r => S(r, "flag_id") == flagId)) continue;
                if (F(form, "task_id") != "") row["task_id"] = F(form, "task_id");
                store.Add(row);
                added++;
            }
            return Ok(new JObject { ["data"] = new JObject { ["count"] = added.ToString() } });
        }

        private JObject ReportFetchTaskProgress(Dictionary<string, string> form, JObject session)
        {
            var taskId = F(form, "task_id");
            JObject task;
            if (taskId == "" || !FetchTasks.TryGetValue(taskId, out task))
            {
                taskId = (FetchTasks.Count + 1).ToString();
                FetchTasks[taskId] = task = new JObject { ["task_id"] = taskId, ["shop_id"] = F(form, "shop_id"), ["date"] = F(form, "date"), ["create_time"] = Now() };
            }
            foreach (var key in new[] { "status", "total_count", "suc_count", "offset", "remark" })
                if (form.ContainsKey(key)) task[key] = F(form, key);
            return Ok(new JObject { ["data"] = new JObject { ["task_id"] = taskId } });
        }

        private JObject CommitLog(Dictionary<string, string> form, JObject none)
        {
            JToken data;
            try { data = JToken.Parse(F(form, "data")); } catch (Exception) { data = F(form, "data"); }
            ErrorLogs.Add(new JObject { ["msg"] = F(form, "msg"), ["data"] = data, ["time"] = Now() });
            return Ok(new JObject { ["data"] = new JObject() });
        }

        private JObject QueryLatestVersion(Dictionary<string, string> form, JObject none)
        {
            var soft = Seed["soft"] as JObject;
            if (soft == null) return Fail("没有可用的版本");
            var o = (JObject)soft.DeepClone();
            o.Remove("file");
            o.Remove("file_text");
            o["soft_url"] = Prefix + "download/" + Uri.EscapeDataString(S(soft, "file"));
            o["admin_attachmen_id"] = "";
            return Ok(new JObject { ["soft"] = o });
        }

        /// <summary>
        /// One websocket client at /ws?token=..&amp;shop_id=..&amp;cash_sn=..; an unknown token is closed.
        /// </summary>
        private class WsClient : WebSocketBehavior
        {
            public Server Owner;

            protected override void OnOpen()
            {
                var query = Context.QueryString;
                lock (Owner.Lock)
                {
                    if (!Owner.Sessions.ContainsKey(query["token"] ?? ""))
                    {
                        Context.WebSocket.Close(CloseStatusCode.PolicyViolation, "invalid token");
                        return;
                    }
                    Owner.WsClients[ID] = new JObject { ["token"] = query["token"], ["shop_id"] = query["shop_id"] ?? "", ["cash_sn"] = query["cash_sn"] ?? "" };
                }
            }

            protected override void OnMessage(MessageEventArgs e)
            {
                lock (Owner.Lock) Owner.WsReceived.Add(e.Data);
            }

            protected override void OnClose(CloseEventArgs e)
            {
                lock (Owner.Lock) Owner.WsClients.Remove(ID);
            }
        }
    }
}
