/*
 * Turns order events and self-service checkout actions into operation-detail log entries. After
 * RegisterEventWatcher subscribes the singleton to OrderEventBus, the member, product, payment and
 * finish callbacks build detail text and pass it to put. put checks the reporting switch and hands
 * an OpLogModel to Reporter.PutDetail. Callbacks with empty bodies log nothing. AddCommitTask
 * separately queues a per-date CommitOpLogTask and tracks its progress in a date-keyed map of
 * FetchLogTask records.
 */
using weltator.module.member.model;
using weltator.module.order.@event;
using weltator.module.order.model;
using weltator.module.other;
using weltator.module.runnable;
using weltator.module.runnable.task;
using weltator.module.runnable.task.result;
using weltator.module.shop;
using weltator.module.shop.model;
using System;

namespace weltator.util
{
    /// <summary>
    /// 操作日志工具类，记录操作明细日志
    /// </summary>
    public class OpDetailUtils:OrderEventWatcher,OpEventWatcher
    {
        /// <summary>
        /// Lazily created by Get on first use and reused after that.
        /// </summary>
        private static OpDetailUtils mInstance;

        /// <summary>
        /// Keyed by the date string passed to AddCommitTask. It holds the latest FetchLogTask for
        /// each date, and its syncing flag blocks a second commit for the same date.
        /// </summary>
        private Map<String, FetchLogTask> mMapTask;
        
        public static OpDetailUtils Get()
        {
            return mInstance ?? (mInstance = new OpDetailUtils());
        }

        private OpDetailUtils()
        {
            mMapTask = new Map<string, FetchLogTask>();
        }




        public void RegisterEventWatcher()
        {
            OrderEventBus.Get().Register(this);
        }

        public void OnMemberLogin(Member member)
        {
            if (member != null)
            {
                put("Windows自助购-会员登录",
                    "登录会员：" + member.getCardNo());
            }
        }

        public void OnMemberLogout(Member member)
        {
            if (member != null)
            {
                put("Windows自助购-会员登出",
                    "登出会员：" + member.getCardNo());
            }
        }

        /// <summary>
        /// Logs the product name with its quantity formatted by Format4 and the unit name, for
        /// example "名称，数量：2件。" style text.
        /// </summary>
        public void OnAddedPro(OrderPro pro)
        {
            var detail = pro.Name + "，数量：" + pro.Num.Format4() + pro.UnitName + "。";
            put("Windows自助购-商品加入购物车", detail);
        }

        public void OnDelPro(OrderPro pro)
        {
        }

        public void OnEditPro(OrderPro pro)
        {
        }

        /// <summary>
        /// Cash payments also log the entered amount alongside the paid amount. Face payments get a
        /// suffix whatever the method.
        /// </summary>
        public void OnAddPayMethod(PayMethod pay)
        {
            var detail = "收款，" + pay.Name + "：" + pay.price.Format() + "。";
            if (pay.name.Equals("现金支付"))
            {
                //现金收款，要显示输入金额与支付金额，支付金额可能为负数（储值模块会产生负数付款方式）
                detail = "收款，" + pay.Name + "：输入金额：" + pay.inputPrice.Format() + "，支付金额：" + pay.price.Format() + "。";
            }
            if (pay.is_face_pay)
            {
                detail += "（刷脸支付）";
            }

            put("Windows自助购-支付收款", detail);
        }

        public void OnOrderDataChanged()
        {
        }

        public void OnPreFinish(Order order)
        {
        }

        public void OnFinish(Order order)
        {
            float totalPrice = order.getTotalPrice();
            float receivedPrice = order.getPaidPrice();
            var preDetail = "结算完成，单号：" + order.getNo() + "，";
            var changePrice = order.change_price;
            // Change is added back onto the paid amount before comparing. For example, total 50,
            // paid 45 and change 5 give received 50, which equals the total, so 实收 and 优惠 are
            // logged. The floats are compared exactly, so any other result logs only the total.
            if (changePrice.CompareTo(0f) > 0)
            { //有找零
                receivedPrice += changePrice;
            }
            if (totalPrice.CompareTo(receivedPrice) == 0)
            {
                var discountPrice = order.getDiscountsPrice();
                preDetail += "总价：" + totalPrice.Format() + "，实收：" + receivedPrice.Format() + "，优惠：" + discountPrice.Format();
            }
            else
            {
                preDetail += "总价：" + totalPrice.Format();
            }

            if (changePrice.CompareTo(0) > 0)
            { //有找零
                preDetail += "，找零：" + changePrice.Format();
            }

            preDetail += "。";
            put("Windows自助购-结算完成", preDetail);
        }

        public void OnClear(Order order)
        {
        }

        public void OnManualClear(Order order)
        {
        }

        public void OnPayError(PayMethod payMethod, String msg)
        {
        }

        public void OnUnregister(OrderEventWatcher watcher)
        {
        }



        private Staff staff()
        {
            return ShopConfigUtils.get().GetCurStaff();
        }

        public void put(String detail)
        {
            if (!reportOpLog()) return;
            put("Windows自助购-其他", detail);
        }


        /// <summary>
        /// Every entry goes to Reporter.PutDetail, which stores it in the detail table only. The
        /// current staff comes from ShopConfigUtils at the moment of logging.
        /// </summary>
        public void put(string type,string detail)
        {
            if (!reportOpLog()) return;
            var model = new OpLogModel(type, staff());
            model.setDetail(detail);
            Reporter.Get().PutDetail(model);
        }

        public void SearchProByBarCode(string code,bool exact)
        {
            if (!reportOpLog()) return;
            var detail = (exact?"精确搜索":"模糊搜索")+" ："+code;
            put("Windows自助购-扫商品码",detail);
        }


        public void ScanPayBarCode(string code,bool isFace)
        {
            if (!reportOpLog()) return;
            var detail = "扫描付款码："+code;
            if(isFace)
            {
                detail += "(刷脸支付)";
            }
            put("Windows自助购-扫付款码", detail);
        }

        /// <summary>
        /// A failure reading the shop config counts as reporting disabled, so logging calls become
        /// no-ops instead of throwing.
        /// </summary>
        private bool reportOpLog()
        {
            try
            {
                return ShopConfigUtils.get().reportOpLog();
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void OnOpenPayDialog()
        {
            put("Windows自助购-其他", "打开支付界面");
        }

        public void OnOpenSettingDialog()
        {
        }

        public void OnSearchMember(string keyword)
        {
        }

        /// <summary>
        /// 添加上报任务
        /// </summary>
        public void AddCommitTask(string date)
        {
            if (!reportOpLog()) return;
            LogHelper.Info("收到提交明细记录请求：" + date);
            //是否当天在本机操作的日志
            bool isNow = date.Equals(DateUtils.FormatDate(DateTime.Now, "yyyy-MM-dd"));

            // A request for a date whose task is still syncing is dropped with a warning.
            var taskMap = mMapTask;
            var task = taskMap.Get(date);
            if (task != null && task.sync_ing)
            {
                //正在上传的任务
                LogHelper.Warn("操作明细日志任务正在上传：" + JsonUtils.toJson(task), null);
                return;
            }

            // A placeholder with sync_ing set is stored before the task is queued, so repeat calls
            // for the same date are refused while it runs. Its other fields stay at their
            // defaults.
            var taskState = new FetchLogTask() { sync_ing = true };
            taskMap.Put(date, taskState, KeyAlreadyExistAction.REPLACE);
            //直接提交添加操作日志任务
            TaskManager.Get().Enqueue(new CommitOpLogTask(date), result =>
            {
                //添加任务的回调！
                if (result.IsSucceed)
                {
                    // On success the entry is replaced by the FetchLogTask the task returned,
                    // marked as not syncing.
                    var fetchLogTask = result.Data;
                    fetchLogTask.sync_ing = false;
                    taskMap.Put(date, fetchLogTask, KeyAlreadyExistAction.REPLACE);
                }
                else
                {
                    // On failure the existing entry is kept, its status is set to 4, and the error
                    // message goes into remark.
                    var fetchLog = taskMap.Get(date);
                    if (fetchLog != null)
                    {
                        fetchLog.status = 4;
                        fetchLog.sync_ing = false;
                        fetchLog.remark = result.ErrMsg;
                    }
                }
            });
        }

    }

    /// <summary>
    /// Progress record for one date's commit. AddCommitTask reads and writes sync_ing, status and
    /// remark, and the other fields come from the task's result.
    /// </summary>
    public class FetchLogTask
    {
        public int total { get; set; }
        public int offset { get; set; }
        public int status { get; set; }
        public int taskId { get; set; }
        public String remark { get; set; }
        public bool sync_ing { get; set; }
    }
}
