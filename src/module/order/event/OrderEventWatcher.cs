using System;
using weltator.module.member.model;
using weltator.module.order.model;

namespace weltator.module.order.@event
{
    /// <summary>
    /// Receives order, member and payment events raised while an order is being built, paid and
    /// finished.
    /// </summary>
    public interface OrderEventWatcher
    {
        /// <summary>
        /// 观察者 登录
        /// </summary>
        void OnMemberLogin(Member member);
        /// <summary>
        /// 观察者 登出
        /// </summary>
        void OnMemberLogout(Member member);
        /// <summary>
        /// 添加商品
        /// </summary>
        void OnAddedPro(OrderPro pro);

        /// <summary>
        /// 删除商品
        /// </summary>
        void OnDelPro(OrderPro pro);

        /// <summary>
        /// 修改商品
        /// </summary>
        void OnEditPro(OrderPro pro);

        /// <summary>
        /// 添加付款方式
        /// </summary>
        void OnAddPayMethod(PayMethod payMethod);

        void OnOrderDataChanged();

        /// <summary>
        /// 预完成订单 
        /// </summary>
        void OnPreFinish(Order order);

        /// <summary>
        /// 完成订单
        /// </summary>
        void OnFinish(Order order);

        /// <summary>
        /// 清空订单， 切换订单
        /// </summary>
        void OnClear(Order order);

        /// <summary>
        /// Kept separate from OnClear, which also covers switching orders.
        /// </summary>
        void OnManualClear(Order order);

        /// <summary>
        /// 支付失败回调
        /// </summary>
        void OnPayError(PayMethod payMethod, String msg);

        /// <summary>
        /// Receives the watcher being unregistered, which need not be this instance.
        /// </summary>
        void OnUnregister(OrderEventWatcher watcher);
    }
}
