using System;
using System.Collections.Generic;
using System.Linq;
using weltator.hardware.osd;
using weltator.module.database.dbhelper;
using weltator.module.order.model.hanguporder;
using weltator.module.promotion.promotionactivity;
using weltator.module.shop;
using weltator.util;

namespace weltator.module.order
{
    /// <summary>
    /// 挂单: the current staff's held orders, keyed by hang_up_id and stored as one JSON row per
    /// staff. The first Get loads them, like OrderManager does with the cart.
    /// </summary>
    public class HangupOrderManager
    {
        private static HangupOrderManager _sInstance;
        private Map<string, HangupOrder> mOrders;

        private HangupOrderManager()
        {
            var rows = Dao().QueryByStaffNo(StaffNo());
            if (rows != null && rows.Count > 0) mOrders = JsonUtils.fromJson<Map<string, HangupOrder>>(rows[0].content_json);
            if (mOrders == null) mOrders = new Map<string, HangupOrder>();
        }

        public static HangupOrderManager Get()
        {
            return _sInstance ?? (_sInstance = new HangupOrderManager());
        }

        public static void SetEmpty()
        {
            _sInstance = null;
        }

        /// <summary>
        /// Oldest first.
        /// </summary>
        public List<HangupOrder> GetList()
        {
            return mOrders.Values.OrderBy(order => order.hang_up_id).ToList();
        }

        public int Count()
        {
            return mOrders.Count;
        }

        /// <summary>
        /// Holds the cart and empties it. Refused (false) for an empty cart or when the shop's
        /// maximum number of held orders is reached.
        /// </summary>
        public bool Hangup()
        {
            var order = OrderManager.Get().GetOrder();
            if (order.pro_list.Count == 0) return false;
            var max = ShopConfigUtils.get().GetMaxHangupCount().ParseInt();
            if (max > 0 && mOrders.Count >= max) return false;
            var hangupOrder = new HangupOrder
            {
                hang_up_id = DateUtils.getTimeStamp().ToString(),
                order_no = order.getNo(),
                hangup_no = order.getHangUpNoStr()
            };
            // createHangUpNo leaves storing the day's counter to its caller.
            Config.Set(DateTime.Now.ToString("yyyy-MM-dd") + Config.Get("SHOP_ID"), order.getSerialNoInt().ToString());
            hangupOrder.swap(order);
            mOrders.Put(hangupOrder.hang_up_id, hangupOrder);
            Save();
            OsdContentMarker.Get().HangupOrder();
            OrderManager.Get().clear();
            return true;
        }

        /// <summary>
        /// Replaces the cart with the held order (lines as they were held, its member and order no),
        /// works its promotions out again and drops it from the held list.
        /// </summary>
        public void Restore(string hangUpId)
        {
            var hangupOrder = mOrders.Get(hangUpId);
            if (hangupOrder == null) return;
            var manager = OrderManager.Get();
            manager.clear();
            manager.GetOrder().setNo(hangupOrder.order_no);
            manager.GetOrder().loginMember(hangupOrder.member);
            manager.RestorePros(hangupOrder.pro_list);
            PromotionManager.get().setupOrder(manager.GetOrder());
            manager.GetOrder().recountDiscountPrice();
            mOrders.Remove(hangUpId);
            Save();
        }

        public void Delete(string hangUpId)
        {
            var hangupOrder = mOrders.Get(hangUpId);
            if (hangupOrder == null) return;
            Reporter.Get().DelHangupOrder(hangupOrder);
            OsdContentMarker.Get().DelHangupOrder();
            mOrders.Remove(hangUpId);
            Save();
        }

        public void Clear()
        {
            Reporter.Get().ClearHangupOrder(mOrders);
            OsdContentMarker.Get().ClearHangupOrder(mOrders.Count);
            mOrders.Clear();
            Save();
        }

        private void Save()
        {
            Dao().UpdateByStaffNo(StaffNo(), mOrders);
        }

        private HangupOrderDao Dao()
        {
            return DaoManager.Get().HangupOrderDao();
        }

        private string StaffNo()
        {
            return ShopConfigUtils.get().GetCurStaff().no;
        }
    }
}
