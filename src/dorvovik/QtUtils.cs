/*
 * Builds JSON requests for a secondary customer display and sends them through
 * DorvovikInvoke.DorvovikStartService once Init has loaded the SDK and set the static flag that
 * Enable reports. Until that flag is set, most entry points return early. Once it is set, they
 * route through b2c or pop, which wrap page parameters in an outer envelope and pick a service
 * code. Face payment and member login pass caller callbacks into SDK completion handlers, which
 * parse JSON strings nested inside the result. Checkout calls share state through the per-order
 * caches: callFacePay records the transaction id, ftoken and barcode, reportTradeCall records the
 * trade number and payment source, and reportPayResult and reportTradeFail read them back.
 */
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using weltator.dorvovik.api;
using weltator.module.member.model;
using weltator.module.order;
using weltator.module.order.model;
using weltator.module.runnable;
using weltator.module.runnable.task.result;
using weltator.module.shop;
using weltator.util;
using weltator.view;
using LogHelper = weltator.util.LogHelper;
using RestSharp;
using System.Collections.Generic;

namespace weltator.dorvovik
{
    /// <summary>
    /// This is a single instance that drives the customer-facing screen through the DORVOVIK SDK.
    /// Per-order state is kept in caches keyed by order number.
    /// </summary>
    public class QtUtils
    {
        /// <summary>
        /// Transaction id per order number, reused by callFacePay so repeated face-payment calls
        /// for one order send the same id; reportPayResult copies it into payInfo.
        /// </summary>
        private CacheMap<string, string> mapTransActionId = new CacheMap<string, string>(100);
        /// <summary>
        /// ftoken per order number, written on a successful face verification and read by
        /// formatOrderData for TRADE_REPORT and by reportPayResult.
        /// </summary>
        private CacheMap<string, string> mapNoFToken = new CacheMap<string, string>(100);
        /// <summary>
        /// Barcode per order number, stored only when face verification reports SCAN_BAR_CODE;
        /// reportTradeCall checks only whether a key exists, which marks the trade source as
        /// Barcode.
        /// </summary>
        private CacheMap<string, string> mapNoBarcode = new CacheMap<string, string>(100);
        /// <summary>
        /// Trade number per order number, created in reportTradeCall (and formatOrderData for
        /// TRADE_CALL) and sent later as tradeNo in the result and failure pages.
        /// </summary>
        private CacheMap<string, string> mapNoTradeNo = new CacheMap<string, string>(100);
        /// <summary>
        /// Trade source per order number ("Barcode", "AlipayFace" or "Other"), written by
        /// reportTradeCall and used to choose payType and paymentType later.
        /// </summary>
        private CacheMap<string, string> mapNoPayment = new CacheMap<string, string>(100);
        /// <summary>
        /// Filled asynchronously by DorvovikGetBizTid after a successful init; stays empty until
        /// then, so GetBizTid can return "" early on.
        /// </summary>
        private string mBizTid = "";
        /// <summary>
        /// Counts Init attempts across retries; each task snapshots it so a late SDK callback still
        /// knows which attempt it belongs to.
        /// </summary>
        private int mTryCount = 0;

        private static string appVersion = "1.0.0.0";

        public const string appId = "YOUR_ALIPAY_APP_ID";
        /// <summary>
        /// Page-to-service-code lookup used by b2c and pop; every listed page currently maps to the
        /// same code those methods use as their default.
        /// </summary>
        private static readonly Map<string, string> mServiceCodeMap = new Map<string, string>
            {
                { PAGE_SKU, "BPaaSTemplatePosV1"},
                { PAGE_PAY_RESULT, "BPaaSTemplatePosV1"},
                { PAGE_FACE_VERIFY, "BPaaSTemplatePosV1"},
                { PAGE_TOAST, "BPaaSTemplatePosV1"},
                { PAGE_QRCODE, "BPaaSTemplatePosV1"},
                { PAGE_OPEN_BUSINESS_CARD, "BPaaSTemplatePosV1"},
            };

        /// <summary>
        /// Static, so the init result is shared by every caller of Enable; it flips to true only
        /// when the SDK init callback reports code 1000.
        /// </summary>
        private static bool mIsInitOk = false;

        private const string PAGE_SKU = "sku";
        private const string PAGE_PAY_RESULT = "payResult";
        private const string PAGE_FACE_VERIFY = "faceVerify";
        private const string PAGE_TOAST = "toast";
        private const string PAGE_QRCODE = "qrcode";
        private const string PAGE_OPEN_BUSINESS_CARD = "openBusinessCard";

        private const int TRADE_REPORT = 0;
        private const int TRADE_CALL = 1;
        private const int TRADE_SUC = 2;
        private const int TRADE_FAIL = 3;
        private static QtUtils mInstance;
        /// <summary>
        /// Creates the instance on first call and returns that same object afterwards.
        /// </summary>
        public static QtUtils Get()
        {
            return mInstance ?? (mInstance = new QtUtils());
        }

        /// <summary>
        /// Returns at once if init already succeeded; otherwise queues the SDK setup on
        /// TaskManager, and a failure reported by the SDK re-queues Init itself.
        /// </summary>
        public void Init()
        {
            if (mIsInitOk) return;
            var task = new SimpleTask(() =>
            {
                try
                {
                    // Incremented inside the task rather than before queueing, so the count
                    // reflects attempts that actually ran.
                    mTryCount++;
                    var tryCount = mTryCount;
                    var iotPath = Directory.GetCurrentDirectory() + "/iotsdk";
                    var iotDir = new DirectoryInfo(iotPath);
                    // Restores the iotsdk directory from the iotsdk-bk copy when it is missing,
                    // before the SDK is pointed at its files.
                    if (!iotDir.Exists)
                    {
                        var src = new FileInfo(Directory.GetCurrentDirectory() + "/iotsdk-bk");
                        FileUtils.CopyDir(src.ToString(), iotDir.ToString());
                    }

                    var info = new JObject(){
                        {"encode_sys_ansi", 1},
                        {"bpaasSign", "YOUR_BPAAS_SIGN"}
                    };
                    var paramStr = info.ToString();
                    // The API library path must be set before DorvovikInit is called.
                    DorvovikInvoke.SetAPIPathFile(Directory.GetCurrentDirectory() + "/extend/dorvovik/ant-dorvovik/bpaas_api.dll");
                    DorvovikInvoke.DorvovikInit(appId, appVersion, paramStr, (c, s, m, r) =>
                    {
                    }, (code, subCode, msg, result) =>
                    {
                        // A code of 0 is ignored entirely: no flag change, no log and no retry, so
                        // only a later callback with another code decides the outcome.
                        if (code == 0)
                        {
                            return;
                        }

                        mIsInitOk = code == 1000;
                        // Logs only the first attempt's result, so retries do not repeat the same
                        // log line.
                        if (tryCount == 1)
                        {
                            LogHelper.Info($"abcp初始化结果：{code},{subCode},{msg},{result}");
                        }

                        if (mIsInitOk)
                        {
                            // The success toast is shown only when an earlier attempt failed, i.e.
                            // the user already saw the failure toast.
                            if (tryCount > 1)
                            {
                                TaskManager.RunOnUiThread(() =>
                                {
                                    Toast.WarningGlobal("蜻蜓sdk初始化成功", 2);
                                });

                            }
                            DorvovikInvoke.DorvovikGetBizTid(s => { mBizTid = s; });
                        }
                        else
                        {
                            // Failed attempts 1 to 10 each schedule another Init through PostDelay
                            // with 30000, so attempt 11 is the last one queued this way; when
                            // attempt 11 fails, nothing more is scheduled.
                            if (tryCount <= 10)
                            {
                                TaskManager.PostDelay(Init, 30000, true);
                                // The failure toast is shown once, on the first attempt, while
                                // later retries fail silently apart from the flag staying false.
                                if (tryCount == 1)
                                {
                                    TaskManager.RunOnUiThread(() =>
                                    {
                                        Toast.WarningGlobal($"蜻蜓sdk初始化失败，可能影响副屏功能使用：{msg}", 2
                                        );
                                    });
                                }

                            }
                        }
                    });
                }
                catch (Exception e)
                {
                    // An exception here, such as a failed directory copy or SDK load, shows a
                    // toast and logs, but does not schedule a retry.
                    TaskManager.RunOnUiThread(() =>
                    {
                        Toast.WarningGlobal($"蜻蜓副屏初始化失败，可能影响副屏功能使用：{e.Message}", 2
                        );
                    });
                    LogHelper.Error(e, "蜻蜓初始化异常");
                }
            });
            TaskManager.Get().Add2Stack(task, "file", 50);
        }

        public void ShowProMenu(Order order)
        {
            // Shows the SKU page with the current order lines, the trade totals and, when present,
            // the member.
            if (!Enable()) return;

            var listPro = order.pro_list;
            // An empty cart without a logged-in member closes the SKU page instead of showing an
            // empty list.
            if (listPro.Count == 0 && !order.isLogined())
            {
                this.pop(PAGE_SKU);
                return;
            }
            var arrPro = new JArray();
            foreach (OrderPro p in listPro)
            {
                var json = new JObject();
                var realPrice = p.GetSingleRealPrice();
                json.Add("actualPrice", "￥" + DecimalUtils.Format(realPrice));
                var price = p.Price;
                var originTotal = p.GetTotalOriginalPrice();
                var realTotal = p.GetRealPrice();
                json.Add("finActualPrice", "￥" + DecimalUtils.Format(realTotal));
                // The struck-through total and unit price are added only when they differ from the
                // real price by more than 0.001, so undiscounted lines show a single price.
                if (Math.Abs(originTotal - realTotal) > 0.001)
                {
                    json.Add("finPrice", "￥" + DecimalUtils.Format(originTotal));
                }
                if (Math.Abs(price - realPrice) > 0.001)
                {
                    json.Add("price", "￥" + DecimalUtils.Format(price));
                }
                json.Add("name", p.Name);
                // Quantity is trimmed to at most 3 decimals and followed by the unit name,
                // prefixed with "x".
                json.Add("number", "x" + DecimalUtils.Trim2Str(p.Num, 3) + p.UnitName);
                arrPro.Add(json);
            }

            // actualAmount is total minus discounts; for example, a total of 100 with 15 discount
            // gives 85.
            var totalPrice = order.getTotalPrice();
            var discountsPrice = order.getDiscountsPrice();
            var trade = new JObject
            {
                {
                    "totalAmount", DecimalUtils.Format(totalPrice)
                },
                {
                    "totalDiscount", DecimalUtils.Format(discountsPrice)
                },
                {
                    "actualAmount", DecimalUtils.Format(totalPrice - discountsPrice)
                }
            };

            var param = new JObject();
            var member = order.member;
            // The member block is optional; without a member only goods and trade are sent.
            if (member != null)
            {
                var memberJson = new JObject
            {
                {
                    "no", member.getCardNo()
                },
                {
                    "balance", DecimalUtils.Format(member.wallet)
                },
                {
                    "point", DecimalUtils.Trim(member.bonus,2)
                },
                {
                    "phoneNo", member.tel
                },
                {
                    "name", member.name
                }
            };
                param.Add("member", memberJson);
            }
            param.Add("goods", arrPro);
            param.Add("trade", trade);

            //发出ABCP请求:
            var serviceParam = new JObject
            {
                {
                    "bpaasExecutor", "dragonfly"
                },
                {
                    "bpaasSign", "YOUR_BPAAS_SIGN"
                },
                {
                    "page", PAGE_SKU
                },
                {
                    "operateType", "show"
                },
                {"params", param.ToString(Newtonsoft.Json.Formatting.None) }
            };

            // The page params are serialized to a string and embedded in the envelope, so the SDK
            // receives JSON nested as a string inside JSON.
            var paramStr = serviceParam.ToString(Newtonsoft.Json.Formatting.None);
            try
            {
                // Both SDK callbacks are empty, so the result of showing the menu is never
                // checked.
                DorvovikInvoke.DorvovikStartService(appId, "BPaaSTemplatePosV1", paramStr, (code, subCode, msg, result) =>
                {
                },
                (code, subCode, msg, result) =>
                {
                });
            }
            catch (Exception e)
            {
                LogHelper.Error(e, "qt_show_menu_err");
            }
        }

        /// <summary>
        /// Shortcut that shows a page with no progress or completion callbacks.
        /// </summary>
        public void b2c(string page, JObject param)
        {
            b2c(page, "show", param, null, null);
        }

        /// <summary>
        /// Wraps the page params in the envelope, picks the service code for the page and starts
        /// the service. Exceptions from the SDK are logged as warnings and not rethrown, so callers
        /// never see a failure.
        /// </summary>
        public void b2c(string page, string op, JObject param, DorvovikInvoke.CallbackResponse onProcess = null,
            DorvovikInvoke.CallbackResponse callback = null)
        {
            if (!Enable()) return;
            //发出ABCP请求:
            var serviceParam = new JObject
            {
                {
                    "bpaasExecutor", "dragonfly"
                },
                {
                    "bpaasSign", "YOUR_BPAAS_SIGN"
                },
                {
                    "page", page
                },
                {
                    "operateType", "show"
                },
                {
                    "params", param.ToString(Newtonsoft.Json.Formatting.None)
                }
            };

            var paramStr = serviceParam.ToString(Newtonsoft.Json.Formatting.None);
            var serviceCode = "BPaaSTemplatePosV1";
            // Falls back to the default service code for pages not in mServiceCodeMap.
            if (mServiceCodeMap.ContainsKey(page))
            {
                serviceCode = mServiceCodeMap.Get(page);
            }

            try
            {
                DorvovikInvoke.DorvovikStartService(appId, serviceCode, paramStr, onProcess, callback);
            }
            catch (Exception e)
            {
                LogHelper.Warn("qtUtilsExp", e);

            }
        }

        /// <summary>
        /// Starts face verification on the customer screen. When onlyVerify is false, it reports
        /// through action as (success, error text, barcode, user id). When onlyVerify is true, the
        /// completion handler is empty and action is never called.
        /// </summary>
        public void callFacePay(string amount, bool onlyVerify, Action<bool, string, string, string> action)
        {
            if (!Enable()) return;
            var param = new JObject
            {
                {
                    "cashierType", "updateAmount"
                },
                {
                    "expireTime", "120"
                }
            };

            // In verify-only mode no amount is sent.
            if (!onlyVerify)
            {
                param.Add("amount", amount);
            }

            var transactionId = Utils.GenNo("tid");
            // The order number comes from OrderManager's current order, not from a parameter, so
            // it must be the order being paid.
            var no = OrderManager.Get().GetOrder().getNo();
            // Reusing the cached id means a second call for the same order, for example after a
            // cancel, sends the first call's transaction id.
            if (mapTransActionId.ContainsKey(no))
            {
                transactionId = mapTransActionId.Get(no);
            }
            else
            {
                mapTransActionId.Put(no, transactionId, KeyAlreadyExistAction.REPLACE);
            }

            var serviceParam = new JObject
            {
                {"transactionId", transactionId},
                {"bpaasExecutor", "dragonfly"},
                {"bpaasSign", "YOUR_BPAAS_SIGN"},
                {"page", PAGE_FACE_VERIFY},
                {"operateType", "verify"},
                {"params",param.ToString(Newtonsoft.Json.Formatting.None)}
            };

            var paramStr = serviceParam.ToString(Newtonsoft.Json.Formatting.None);
            DorvovikInvoke.CallbackResponse onFinish = null;
            if (onlyVerify)
            {
                onFinish = (code, subCode, msg, result) =>
                {
                };
            }
            else
            {
                onFinish = (code, subCode, msg, result) =>
                {
                    try
                    {
                        LogHelper.Info($"刷脸回调：{code},{subCode},{msg},{result}");
                        // An outer code other than 1000 fails immediately, using the outer subCode
                        // and message.
                        if (code != 1000)
                        {
                            var errStr = "接口调用失败：\nsubCode:" + subCode + "\nsubMsg:" + msg;
                            action(false, errStr, "", "");
                            return;
                        }
                        JObject jsonObj = null;
                        // The SDK result is a JSON string whose "result" field is itself a JSON
                        // string, so it is parsed twice.
                        var replyJson = JsonUtils.fromJson<JObject>(result, false);
                        if (replyJson != null && replyJson.ContainsKey("result"))
                        {
                            jsonObj = JsonUtils.fromJson<JObject>(replyJson["result"].ToString(), false);
                        }

                        if (jsonObj == null)
                        {
                            var errStr = "接口调用失败：\nsubCode:" + subCode + "\nsubMsg:" + msg;
                            action(false, errStr, "", "");
                            return;
                        }
                        // extInfo is a third level of JSON string; a missing key here throws and
                        // is reported through the catch as a failure with the exception message.
                        var extInfoStr = jsonObj.GetValue("extInfo").ToString();
                        var extInfoJson = JsonUtils.fromJson<JObject>(extInfoStr, false);
                        var initResult = extInfoJson.GetValue("code").Value<int>();

                        var extSubCode = extInfoJson.GetValue("subCode").ToString();
                        var subMsg = extInfoJson.GetValue("subMessage").ToString();

                        // Cancel codes Z6002 and Z6003 are checked before the inner code, so a
                        // cancel is reported even if the inner code were 1000.
                        if (IsCancel(extSubCode))
                        {
                            action(false, "用户取消刷脸", "", "");
                            return;
                        }

                        if (initResult == 1000)
                        {
                            var alipayUid = extInfoJson.GetValue("alipayUid").ToString();
                            var barCode = extInfoJson.GetValue("barCode").ToString();
                            var ftoken = extInfoJson.GetValue("ftoken").ToString();
                            // The ftoken is cached before the barcode check, so it is kept even
                            // when the barcode turns out empty.
                            mapNoFToken.Put(no, ftoken, KeyAlreadyExistAction.REPLACE);

                            if (isScanBarcode(extSubCode))
                            {
                                mapNoBarcode.Put(no, barCode, KeyAlreadyExistAction.REPLACE);
                            }

                            // An empty barcode counts as a failure, but the barcode and user id
                            // are still passed to action.
                            if (string.IsNullOrEmpty(barCode))
                            {
                                action(false, "付款码为空", barCode, alipayUid);
                            }
                            else
                            {
                                action(true, "", barCode, alipayUid);
                            }
                            return;
                        }

                        // When the outer subCode is E00000 and the inner code is not 1000, the
                        // handler returns without calling action, so the caller receives no result
                        // for that attempt.
                        if (subCode.Equals("E00000"))
                        {
                            return;
                        }
                        var errStr1 = "接口调用失败：\nsubCode:" + subCode + "\nsubMsg:" + msg;
                        action(false, errStr1, "", "");
                    }
                    catch (Exception e)
                    {
                        action(false, e.Message, "", "");
                    }
                };
            }

            try
            {
                DorvovikInvoke.DorvovikStartService(appId, "BPaaSTemplatePosV1", paramStr, null, onFinish);
            }
            catch (Exception e)
            {
                LogHelper.Warn("qtUtilsExp", e);

            }
        }


        /// <summary>
        /// Closes the member card page opened by callFaceLogin.
        /// </summary>
        public void cancelFaceLogin()
        {
            this.pop(PAGE_OPEN_BUSINESS_CARD);

        }

        /// <summary>
        /// Opens the member face login or card page and reports (success, message, member number)
        /// through action. intent "login" shows a success toast on login; "bind" changes which
        /// member field is returned.
        /// </summary>
        public void callFaceLogin(string intent, Action<bool,string, string> action)
        {
            var forLogin = intent.Equals("login");
            var param = new JObject();
            var merchantInfo = new JObject();
            // Merchant pid and app id are added only when stored locally; shop_id and intent are
            // always sent.
            var pid = LocalData.Get("ALI_MCH_ID", "");
            if (!string.IsNullOrEmpty(pid))
            {
                merchantInfo.Add("pid", pid);
            }
            merchantInfo.Add("shop_id", ShopConfigUtils.get().GetShop().id);
            merchantInfo.Add("intent", intent);

            // This local appId hides the class constant, so merchantInfo carries the locally
            // stored value while b2c still starts the service with the constant.
            var appId = LocalData.Get("AUTH_APP_ID", "");
            if (!string.IsNullOrEmpty(appId))
            {
                merchantInfo.Add("appId", appId);
            }

            param.Add("merchantInfo", merchantInfo.ToString());
            b2c(PAGE_OPEN_BUSINESS_CARD, "show", param, null, (code, subCode, msg, resultStr) =>
            {
                try
                {
                    var failMsg = "会员登录失败\n请联系收银员重试";
                    // Each failure path throws, so the catch block below handles all of them:
                    // toast, log and action(false).
                    if (code != 1000)
                    {
                        throw new Exception(failMsg);
                    }
                    var json = JsonUtils.fromJson<JObject>(resultStr, false);
                    var resultSubCode = json.GetValue("subCode")?.Value<string>();
                    // 用户退出
                    if (!string.IsNullOrEmpty(resultSubCode) && (resultSubCode.Equals("Z6016") || resultSubCode.Equals("Z6002")))
                    {
                        return;
                    }
                    json = json.GetValue("result")?.Value<JObject>();
                    int? subResultCode = json?.GetValue("code")?.Value<int>();
                    // 开卡成功：用户开卡成功 10000
                    if (!(subResultCode == 1000 || subResultCode == 10000))
                    {
                        throw new Exception(json?.GetValue("subMessage")?.ToString() ?? failMsg);
                    }
                    var extInfo = json.GetValue("extInfo")?.ToString();
                    // extInfo is a JSON string; if it is missing, Parse throws and the login is
                    // reported as failed.
                    var extra = JObject.Parse(extInfo);
                    var hasMemb = extra.GetValue("member").Value<bool>();
                    // 判断是否有会员
                    if (!hasMemb)
                    {
                        throw new Exception(failMsg);
                    }

                    var memInf = JObject.Parse(extra.GetValue("memberInfo")?.ToString()??string.Empty);
                    var memNoKey = "vip_no";
                    // For "bind" the member number is read from buyer_id instead of vip_no; a
                    // missing key yields null as memNo.
                    if (intent.Equals("bind"))
                    {
                        memNoKey = "buyer_id";
                    }
                    var memNo = memInf.GetValue(memNoKey)?.ToString();
                    var loginType = extra.GetValue("loginType")?.ToString();
                    // 登录成功：用户登录成功 MEMBER_LOGIN 开卡成功：用户开卡成功 MEMBER_OPEN_CARD
                    switch (loginType)
                    {
                        case "MEMBER_LOGIN":
                            var successMsg = "";
                            // A bind success returns a message but shows no toast; only login and
                            // card opening toast on the customer screen.
                            if (forLogin)
                            {
                                successMsg = "会员登录成功";
                                this.toast(successMsg);
                            }
                            else
                            {
                                successMsg = "会员绑定成功";
                            }
                            action(true, successMsg, memNo);
                            break;
                        case "MEMBER_OPEN_CARD":
                            this.toast("会员开卡成功");
                            action(true,"会员开卡成功", memNo);
                            break;
                        default:
                            throw new Exception(failMsg);
                    }
                }
                catch (Exception e)
                {
                    // Reassigns the lambda's msg parameter to the exception text so it is used for
                    // the log, toast and callback.
                    msg = e.Message;
                    LogHelper.Warn($"会员刷脸登录失败：{msg}", null);
                    this.toast(msg);
                    action(false, msg, "");
                }
            });
        }

        // 交易调用：在下单支付时发出
        public void reportTradeCall(Order order, List<PayMethod> payMethodList)
        {
            if (!Enable()) return;
            string payMethod = "";
            // If several entries have type "支付", the last one wins; with none, payMethod stays
            // empty and the trade source becomes Other unless a barcode was cached.
            foreach (PayMethod m in payMethodList)
            {
                if (m.type.Equals("支付"))
                {
                    payMethod = m.name;
                }
            }
            this.reportTradeCall(order, payMethod);
        }

        /// <summary>
        /// Closes any open face page, determines the trade source, caches a fresh trade number and
        /// source for the order, and shows the pending-payment page unless the payment came from
        /// face or a scanned barcode.
        /// </summary>
        public void reportTradeCall(Order order, string payMethod)
        {
            if (!Enable()) return;
            this.cancelFacePay();
            var no = order.getNo();
            var jsonObject = this.formatOrderData(TRADE_CALL, order);
            var scanBarCode = this.mapNoBarcode.ContainsKey(no);
            var tradeSource = "Other";
            // A barcode cached by callFacePay takes priority over the payMethod name.
            if (scanBarCode || payMethod.Equals("刷码支付"))
            {
                tradeSource = "Barcode";
            } else if (payMethod.Equals("刷脸支付"))
            {
                tradeSource = "AlipayFace";
            }

            jsonObject.Add("tradeSource", tradeSource);
            // The trade number is the shop id, "_" and a timestamp; for example, shop 12 at
            // timestamp T gives "12_T". It replaces any trade number formatOrderData stored just
            // above.
            var tradeNo = ShopConfigUtils.get().GetShop().id + "_" + DateUtils.getTimeStamp();
            mapNoTradeNo.Put(no, tradeNo, KeyAlreadyExistAction.REPLACE);
            mapNoPayment.Put(no, tradeSource, KeyAlreadyExistAction.REPLACE);
            if (payMethod.Equals("刷脸支付") | scanBarCode)
            {
                // 不用调用通知
            }
            else notifyCallPay(tradeNo, tradeSource);
        }

        // 交易成功
        public void reportTradeSuc(Order order)
        {
            if (!Enable()) return;
            this.cancelFacePay();
            this.reportPayResult(order);
        }

        // 交易失败
        public void reportTradeFail(Order order, string errMsg)
        {
            if (!Enable()) return;
            this.cancelFacePay();
            var orderJson = new JObject
            {
                {
                    "payStatus", 2
                },
                {
                    "subMsg", errMsg
                }
            };

            var no = order.getNo();
            if (mapNoTradeNo.ContainsKey(no))
            {
                var tradeNo = mapNoTradeNo.Get(no);
                orderJson.Add("tradeNo", tradeNo);
            }

            // Unlike notifyCallPay, payTrade is embedded here as an object rather than a string.
            var payRequest = new JObject
            {
                {
                    "payTrade", orderJson
                }
            };

            if (mapNoPayment.ContainsKey(no))
            {
                var payment = mapNoPayment.Get(no);
                payRequest.Add("paymentType", payment);
            }

            this.b2c(PAGE_PAY_RESULT, payRequest);
        }

        /// <summary>
        /// Shows the pay result page in a loading state for a trade that has started but not been
        /// paid, with timeout 20 and the POS default result view.
        /// </summary>
        private void notifyCallPay(string tradeNo, string tradeSource)
        {
            if (!Enable()) return;
            var payTrade = new JObject
            {
                {
                    "tradeNo", tradeNo
                },
                {
                    "dynamicIdType", "pos_pay"
                },
                {
                    "openApiAppid", appId
                },
                // payStatus=1代表交易发起，待付款
                {
                    "payStatus", 1
                }
            };

            var config = new JObject();
            config.Add("isShowPosDefaultPayResult", true);
            config.Add("isOpenLoading", true);
            config.Add("timeout", 20);

            // payTrade and config are serialized to strings before being placed in the request.
            var jo = new JObject
            {
                {
                    "payTrade", payTrade.ToString()
                },
                {
                    "config", config.ToString()
                },
                {
                    "paymentType", tradeSource
                }
            };
            b2c(PAGE_PAY_RESULT, jo);
        }

        /// <summary>
        /// Builds an order summary for the given trade status. For TRADE_CALL it also caches a new
        /// trade number, and for TRADE_REPORT it adds the cached ftoken. Amounts pass through
        /// DecimalUtils.parse2fen.
        /// </summary>
        public JObject formatOrderData(int tradeStatus, Order order)
        {
            var no = order.getNo();
            var totalPrice = order.getTotalPrice();
            var jsonObject = new JObject
            {
                {
                    "tradeStatus", tradeStatus
                },
                {
                    "orderNo", no
                }
            };
            var tradeNo = ShopConfigUtils.get().GetShop().id + "_" + DateUtils.getTimeStamp();
            if (TRADE_CALL == tradeStatus)
            {
                // 交易调用生成tradeNo
                mapNoTradeNo.Put(no, tradeNo, KeyAlreadyExistAction.REPLACE);
            }
            if (tradeStatus == TRADE_REPORT && mapNoFToken.ContainsKey(no))
            {
                var ftoken = mapNoFToken.Get(no);
                jsonObject.Add("ftoken", ftoken);
            }

            // tradeId is a fresh timestamp on every call, so two calls for one order produce
            // different ids.
            var tradeId = DateUtils.getTimeStamp().ToString() ?? "";
            jsonObject.Add("tradeId", tradeId);
            float totalAmount;
            // A successful trade reports the paid amount from getPayTypePrice; other statuses use
            // getProRealPrice.
            if (tradeStatus == TRADE_SUC)
            {
                totalAmount = order.getPayTypePrice();

            }
            else
            {
                totalAmount = order.getProRealPrice();

            }

            jsonObject.Add("amount", DecimalUtils.parse2fen(totalAmount));
            jsonObject.Add("totalAmount", DecimalUtils.parse2fen(totalPrice));
            var discount = order.getDiscountsPrice();
            // Discount and change are added only when positive, so zero values are omitted rather
            // than sent as 0.
            if (discount > 0)
            {
                jsonObject.Add("discountAmount", DecimalUtils.parse2fen(discount));
            }

            if (order.change_price > 0)
            {
                var change = DecimalUtils.parse2fen(order.change_price);
                if (Debug.debug)
                {
                    LogHelper.Info("qtChange："+change);
                }
                jsonObject.Add("changeAmount", change);
            }

            // Only successful trades get finish time, the payment list, the chosen payment name
            // and member data.
            if (tradeStatus == TRADE_SUC)
            {
                jsonObject.Add("finishTime", order.finish_time);
                var paymentList = new JsonArray();//付款方式
                var orderPayList = order.pay_list;
                foreach (PayMethod pm in orderPayList)
                {
                    var payload = new JObject();
                    payload.Add("name", pm.name);
                    payload.Add("type", pm.type);
                    payload.Add("amount", DecimalUtils.parse2fen(pm.price));
                    paymentList.Add(payload);
                }

                // Each entry's rank: discounts last, aggregated payments first; the sort compares
                // both entries' ranks.
                Func<object, int> rank = o =>
                {
                    var entry = (JObject)o;
                    var type = entry.GetValue("type")?.ToString();
                    if (type != null && type.Equals("优惠"))
                        return 10;
                    // 线下聚合支付方式
                    var name = entry.GetValue("name")?.ToString();
                    if (name != null && (name.Equals("支付宝支付") || name.Equals("微信支付")))
                    {
                        return -10;
                    }
                    return 0;
                };
                // For example, entries of type "优惠", a cash entry and "微信支付" rank 10, 0 and -10,
                // so the sorted order is "微信支付", cash, then the discount.
                paymentList.Sort((o, o1) => rank(o) - rank(o1));
                if (paymentList.Count > 0)
                {
                    // The first entry after sorting becomes "payment", so an aggregated payment is
                    // preferred and a discount is chosen only if it is the only entry.
                    jsonObject.Add("payment", ((JObject)paymentList[0]).GetValue("name")?.ToString());
                }

                var member = order.member;
                if (member != null)
                {
                    var memberJson = new JObject
                    {
                        {
                            "name", member.name
                        },
                        {
                            "no", member.getCardNo()
                        },
                        {
                            "balance", DecimalUtils.parse2fen(member.wallet)
                        },
                        {
                            "bonus", member.bonus
                        }
                    };
                    jsonObject.Add("member", memberJson);
                }
            }

            return jsonObject;
        }

        // 完成闭环,显示付款结果
        public void reportPayResult(Order order)
        {
            if (!Enable()) return;
            var no = order.getNo();
            var discountsList = new JArray();
            var authCode = "";
            var payList = order.pay_list;
            foreach (PayMethod pm in payList)
            {
                var method = pm.type;
                // "优惠" entries are listed as discounts; for "支付" entries, the last non-empty
                // auth_code is kept as the barcode.
                if (method.Equals("优惠"))
                {
                    var discount = new JObject
                    {
                        {
                            "amount", "￥" + DecimalUtils.Format(pm.price)
                        },
                        {
                            "name", pm.name
                        }
                    };

                    discountsList.Add(discount);
                } else if (method.Equals("支付"))
                {
                    // 支付码
                    if (!string.IsNullOrEmpty(pm.auth_code))
                    {
                        authCode = pm.auth_code;
                    }
                }
            }

            var payInfo = new JObject
            {
                {
                    "totalAmount", DecimalUtils.Format(order.getTotalPrice())
                },
                {
                    "actualAmount", DecimalUtils.Format(order.getPayTypePrice())
                }
            };

            if (order.change_price > 0)
            {
                payInfo.Add("changeAmount", DecimalUtils.Format(order.change_price));
            }

            payInfo.Add("payChannel", "pos_offline");

            if (discountsList.Count > 0)
            {
                payInfo.Add("discountList", discountsList);
            }

            var config = new JObject
            {
                {
                    "isShowPosDefaultPayResult", true
                }
            };
            // Without a cached payment source, payType stays "Other" and timeout 10.
            var timeout = 10;
            var payment = mapNoPayment.Get(no);
            var payType = "Other";
            if (mapNoPayment.ContainsKey(no))
            {
                if (payment.Equals("Barcode"))
                {
                    timeout = 10;
                    payType = "bar_code";
                }
                else if (payment.Equals("AlipayFace"))
                {
                    // For a face payment the method returns here, before anything is sent.
                    payType = "face";
                    return;
                }
            }

            payInfo.Add("payType", payType);
            config.Add("timeout", timeout);

            // payStatus 0 marks a completed payment on this page, as opposed to 1 in notifyCallPay
            // and 2 in reportTradeFail.
            var payTrade = new JObject
            {
                {
                    "payStatus", 0
                }
            };

            if (mapNoTradeNo.ContainsKey(no))
            {
                var tradeNo = mapNoTradeNo.Get(no);
                payTrade.Add("tradeNo", tradeNo);
            }

            // The transactionId and ftoken cached by callFacePay are attached only for a non-empty
            // order number that has them.
            if (!string.IsNullOrEmpty(no))
            {
                if (mapTransActionId.ContainsKey(no))
                {
                    payInfo.Add("transactionId", mapTransActionId.Get(no));
                }

                if (mapNoFToken.ContainsKey(no))
                {
                    payInfo.Add("ftoken", mapNoFToken.Get(no));
                }
            }

            if (!string.IsNullOrEmpty(authCode))
            {
                payInfo.Add("bar_code", authCode);
            }

            // payTrade stays an object while config and payInfo are sent as JSON strings.
            var req = new JObject
            {
                {
                    "payTrade", payTrade
                },
                {
                    "config", config.ToString()
                },
                {
                    "payInfo", payInfo.ToString()
                }
            };

            if (mapNoPayment.ContainsKey(no))
            {
                req.Add("paymentType", payment);
            }

            b2c(PAGE_PAY_RESULT, "show", req, null, (code, subCode, msg, result) =>
            {
            });
        }

        /// <summary>
        /// Shows a text toast on the customer screen with duration 3000, sent through b2c so the
        /// message is nested under "params".
        /// </summary>
        public void toast(string msg)
        {
            if (!Enable()) return;
            //发出ABCP请求:
            var serviceParam = new JObject
            {
                {
                    "message", msg
                },
                {
                    "duration", 3000
                }
            };

            b2c(PAGE_TOAST, "show", serviceParam, null, null);
        }

        /// <summary>
        /// True only for the exact subCode SCAN_BAR_CODE; null or empty gives false.
        /// </summary>
        private bool isScanBarcode(string subCode)
        {
            return !string.IsNullOrEmpty(subCode) && subCode.Equals("SCAN_BAR_CODE");
        }

        /// <summary>
        /// True for Z6002 or Z6003; callFaceLogin separately treats Z6016 and Z6002 as the user
        /// leaving.
        /// </summary>
        private bool IsCancel(string subCode)
        {
            return !string.IsNullOrEmpty(subCode) &&
                   (subCode.Equals("Z6002") || subCode.Equals("Z6003"));
        }

        public void cancelFacePay()
        {
            pop(PAGE_FACE_VERIFY);
        }

        /// <summary>
        /// Sends a "pop" operation for the page, with no params field. The envelope uses the
        /// default indented ToString rather than the compact form used elsewhere, and SDK
        /// exceptions are logged as warnings and not rethrown.
        /// </summary>
        public void pop(string page)
        {
            if (!Enable()) return;
            var strParam = "";
            {
                //发出ABCP请求:
                var serviceParam = new JObject
                {
                    {
                        "bpaasExecutor", "dragonfly"
                    },
                    {
                        "bpaasSign", "YOUR_BPAAS_SIGN"
                    },
                    {
                        "page", page
                    },
                    {
                        "operateType", "pop"
                    }
                };

                strParam = serviceParam.ToString();
            }
            var serviceCode = "BPaaSTemplatePosV1";

            if (mServiceCodeMap.ContainsKey(page))
            {
                serviceCode = mServiceCodeMap.Get(page);
            }

            try
            {
                DorvovikInvoke.DorvovikStartService(appId, serviceCode, strParam, null, null);
            }
            catch (Exception e)
            {
                LogHelper.Warn("qtUtilsExp", e);

            }
        }

        /// <summary>
        /// Reflects only the static init result; it does not check whether the singleton exists.
        /// </summary>
        public static bool Enable()
        {
            return mIsInitOk;
        }

        /// <summary>
        /// Returns the trade number cached for the order number by reportTradeCall or
        /// formatOrderData.
        /// </summary>
        public string getTradeNoPayOrderNo(string no)
        {
            return mapNoTradeNo.Get(no);
        }

        /// <summary>
        /// Empty until a successful init callback has fetched the biz tid.
        /// </summary>
        public string GetBizTid()
        {
            return mBizTid;
        }
    }
}
