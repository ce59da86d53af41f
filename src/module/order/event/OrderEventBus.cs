/*
 * Broadcasts order lifecycle events to a list of registered watchers. One lazily created shared
 * instance owns the list. Each Notify method walks the list in registration order and calls the
 * matching watcher callback with its argument. Register adds each watcher at most once. UnRegister
 * and Clear call OnUnregister before dropping watchers, while Init empties the list silently. Any
 * registration made before Init is discarded, so watchers have to be registered after Init for a
 * transaction to reach them.
 */
using System.Collections.Generic;
using weltator.module.member.model;
using weltator.module.order.model;

namespace weltator.module.order.@event
{
    /// <summary>
    /// 整个订单生命周期事件的发布订阅中心
    /// </summary>
    public class OrderEventBus
    {
        /// <summary>
        /// Shared instance, created by the first call to Get and reused by every later call.
        /// </summary>
        private static OrderEventBus mInstance;

        public static OrderEventBus Get()
        {
            // The null-coalescing assignment builds the bus only when no instance exists yet, so
            // all callers share one watcher list.
            return mInstance ?? (mInstance = new OrderEventBus());
        }

        /// <summary>
        /// Watchers in the order they were registered; every Notify call visits them in this order.
        /// </summary>
        private List<OrderEventWatcher> mListWatcher = new List<OrderEventWatcher>();

        private OrderEventBus()
        {
        }

        //初始化，一般应该在交易开始的时候初始化事件列表
        public void Init()
        {
            // Drops every watcher without calling OnUnregister, unlike Clear and UnRegister.
            mListWatcher.Clear();
        }

        /// <summary>
        /// 新增支付方式
        /// </summary>
        public void NotifyForAddPayMethod(PayMethod payMethod)
        {
            // A watcher that registers or unregisters from inside this callback changes the list
            // being enumerated, and the enumeration then throws; the same holds for the
            // List.ForEach calls below.
            foreach (OrderEventWatcher watcher in mListWatcher)
            {
                watcher.OnAddPayMethod(payMethod);
            }
        }

        /// <summary>
        /// 手动清除
        /// </summary>
        public void NotifyForManualClear(Order order)
        {
            foreach (OrderEventWatcher watcher in mListWatcher)
            {
                watcher.OnManualClear(order);
            }
        }

        /// <summary>
        /// 会员登录，会员信息录入完成时触发
        /// </summary>
        public void NotifyForMemberLogin(Member member)
        {
            // Unlike most other events, the login event carries the member rather than the order.
            mListWatcher.ForEach(w => w.OnMemberLogin(member));
        }

        /// <summary>
        /// 会员退出时调用
        /// </summary>
        public void NotifyForMemberLogout(Member member)
        {
            mListWatcher.ForEach(w => w.OnMemberLogout(member));
        }

        /// <summary>
        /// 订单数据发送变化时触发，例如添加商品，设置会员，调价，改数量，添加支付方式等都会触发
        /// </summary>
        public void NotifyForOrderDataChanged()
        {
            // Carries no argument, so watchers read whatever order state they need themselves.
            mListWatcher.ForEach(w => w.OnOrderDataChanged());
        }

        /// <summary>
        /// 订单商品数据发生编辑（改数量调价格等操作导致）发送变化时触发
        /// </summary>
        public void NotifyForEditPro(OrderPro pro)
        {
            mListWatcher.ForEach(w => w.OnEditPro(pro));
        }

        /// <summary>
        /// 删除商品时触发
        /// </summary>
        public void NotifyForDelPro(OrderPro pro)
        {
            mListWatcher.ForEach(w => w.OnDelPro(pro));
        }

        /// <summary>
        /// 增加商品时触发
        /// </summary>
        public void NotifyForAddedPro(OrderPro pro)
        {
            mListWatcher.ForEach(w => w.OnAddedPro(pro));
        }

        /// <summary>
        /// 订单预结算，仅进行订单序列化，还未开始支付
        /// </summary>
        public void NotifyForOrderPreFinish(Order order)
        {
            // Fired before payment starts, ahead of NotifyForOrderFinish.
            mListWatcher.ForEach(w => w.OnPreFinish(order));
        }

        /// <summary>
        /// 订单结算之后触发
        /// </summary>
        public void NotifyForOrderFinish(Order order)
        {
            mListWatcher.ForEach(w => w.OnFinish(order));
        }

        /// <summary>
        /// 注册观察者
        /// </summary>
        public void Register(params OrderEventWatcher[] watchers)
        {
            foreach (var watcher in watchers)
            {
                // Contains uses the watcher's equality, so a watcher already in the list is
                // skipped, and one passed twice in the same call is added once.
                if (!mListWatcher.Contains(watcher))
                    mListWatcher.Add(watcher);
            }
        }

        public void UnRegister(params OrderEventWatcher[] watchers)
        {
            foreach (var watcher in watchers)
            {
                if (mListWatcher.Contains(watcher))
                {
                    // The watcher receives itself as the argument and is still in the list while
                    // OnUnregister runs; watchers not in the list get no callback.
                    watcher.OnUnregister(watcher);
                    mListWatcher.Remove(watcher);
                }
            }
        }

        /// <summary>
        /// 全部清空，供彻底释放喇叭使用
        /// </summary>
        public void Clear()
        {
            // Every watcher is told it is being unregistered before the list is emptied below.
            foreach (OrderEventWatcher watcher in mListWatcher)
            {
                watcher.OnUnregister(watcher);
            }

            mListWatcher.Clear();
        }

        /// <summary>
        /// 结算成功后统一交由喇叭清理
        /// </summary>
        /// <param name="order"></param>
        public void notifyForClear(Order order)
        {
            // Only calls OnClear on each watcher; the watcher list itself stays as it is.
            mListWatcher.ForEach(w => w.OnClear(order));
        }
    }
}
