/*
 * Keeps the current cashier's cart as one shared Order and routes line changes through it. Get
 * builds the single instance on first use, and that loads the lines saved for the current staff
 * number. Line edits may rerun promotion setup, recount the order's discount totals, raise
 * OrderEventBus events and queue a save of the lines through Save2db. Pay methods live on the same
 * Order, but adding or removing them queues no save here. SetEmpty drops the instance, so the next
 * Get reloads from storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using weltator.module.database.dbhelper;
using weltator.module.order;
using weltator.module.order.model;
using weltator.module.order.@event;
using weltator.module.promotion.promotionactivity;
using weltator.module.runnable;
using weltator.module.runnable.task.result;
using weltator.module.shop;
using weltator.util;

namespace weltator.module.order
{
    public partial class OrderManager
    {
        /// <summary>
        /// The single shared instance: Get creates it lazily and SetEmpty resets it to null.
        /// </summary>
        private static OrderManager _sInstance = null;
        private Order mOrder;

        /// <summary>
        /// Starts with an empty Order and then fills it from storage, so a cart saved for the
        /// current staff number is back as soon as Get first runs.
        /// </summary>
        private OrderManager() {
            mOrder = new Order();
            Init();
        }
        public static OrderManager Get()
        {
            return _sInstance != null ? _sInstance : (_sInstance = new OrderManager());
        }

        /// <summary>
        /// Only the first stored row is read, and it holds the whole cart as a JSON list of
        /// OrderPro. When there is no row, or the row parses to null, the cart stays empty.
        /// </summary>
        private void Init()
        {
            List<String> products = Dao().QueryByStaffNo(StaffNo());

            if (products == null||products.Count <= 0) return;

            var target = products[0];
            
            List<OrderPro> olds = JsonUtils.fromJson<List<OrderPro>>(target);

            if (olds != null)
            {
                // The restored lines go through the list overload with splitting on. They are
                // appended as stored, with no member pricing, promotion setup or added-line
                // events, and one save is queued.
                mOrder.clear();
                addPro(olds);
            }
           

            // When more than one row is stored, every row for the staff is deleted and the loaded
            // lines are queued for saving again, so the extra rows are dropped.
            if (products.Count <= 1) return;
            Dao().DeleteByStaffNo(StaffNo());
            Save2db();
           
        }

        /// <summary>
        /// Returns the live list, not a copy. Changing it directly skips the discount recount, the
        /// events and the save that the add and delete methods perform.
        /// </summary>
        public List<OrderPro> GetPros()
        {           
            return mOrder.pro_list;
        }

        private List<PayMethod> GetPays() {
            return mOrder.pay_list;
        }

        /// <summary>
        /// Both public overloads add with splitting on, so each call makes its own line. The index
        /// overload inserts at that position, and a negative index appends.
        /// </summary>
        public void addPro(OrderPro pro)
        {

          
            AddPro(pro);
        }

        public void addPro(OrderPro pro,int index)
        {

         
            AddPro(pro, insertIndex: index);
        }

        private void addPro(IList<OrderPro> pros)
        {
            AddPro(pros);
        }

        /// <summary>
        /// Member pricing is applied first. With a logged-in member, the VIP price index is set
        /// when the shop enables VIP prices. The member's discount rate is set when discounts are
        /// enabled, the line is neither already discounted nor marked undiscounted, and the rate is
        /// above zero. The HasDiscounts check that follows therefore also sees the member discount.
        /// </summary>
        private void AddPro(OrderPro orderPro, bool split = true, int insertIndex = -1)
        {
            bool isDiscount = false;

            if (mOrder.isLogined())
            {
                if (ShopConfigUtils.get().IsEnableVipPrice())
                {
                    orderPro.SetVipPriceIndex(mOrder.member.getVipPriceIndex());
                }

                
                if (ShopConfigUtils.get().IsEnableDiscount() && !orderPro.IsDiscounted()&&!orderPro.IsUnDiscount())
                {
                    var discountRate = mOrder.member.getDiscountRate();
                    if(discountRate>0)orderPro.SetDiscountRate(discountRate,"会员折扣");
                }


                

            }

        

            if (orderPro.HasDiscounts()) isDiscount = true;
            var pros = GetPros();
            // Loose lines always take this path, so they are never merged into an existing line,
            // even when split is false.
            if (split||orderPro.IsLoose)
            {
                if (insertIndex >= 0)
                {
                    pros.Insert(insertIndex, orderPro);
                }
                else {
                    pros.Add(orderPro);
                }

                var isPromotion = PromotionManager.get().setup(orderPro);
                // The discount totals are recounted only when the line carries a discount or setup
                // returned true.
                if (isDiscount || isPromotion) mOrder.recountDiscountPrice();
                OrderEventBus.Get().NotifyForAddedPro(orderPro);

                // Saves without an edit event, because the added-line event was raised just above.
                OnProEdited();
            }
            else
            {
                // Merging needs a barcode. Only the first existing line with a barcode that Equals
                // the new one grows, in both Num and OriginalNum, and the new object itself is not
                // added. A line without a barcode, or with no match, is appended.
                if (!string.IsNullOrEmpty(orderPro.Barcode))
                {
                    foreach (var line in pros.Where(pro => !pro.Barcode.IsEmpty()).Where(pro => pro.Equals(orderPro)))
                    {
                        line.addNum(orderPro.Num);
                        line.OriginalNum += orderPro.Num;
                        var hasPromotion = PromotionManager.get().setup(orderPro);
                        if (isDiscount || hasPromotion) mOrder.recountDiscountPrice();

                        MergeAndResortPros();
                        // On a merge the edit event is raised for the incoming object, and no
                        // added-line event is raised.
                        OnProEdited(orderPro);
                        return;
                    }
                }
                pros.Add(orderPro);

                var isPromotion = PromotionManager.get().setup(orderPro);
                if (isDiscount || isPromotion) mOrder.recountDiscountPrice();
                OrderEventBus.Get().NotifyForAddedPro(orderPro);
                MergeAndResortPros();
                OnProEdited();
            }
        }

        /// <summary>
        /// With split on, the lines are appended as they are and only the discount totals are
        /// recounted. No member pricing, promotion setup or per-line events happen, and one save is
        /// queued.
        /// </summary>
        private void AddPro(IList<OrderPro> pros, bool split = true)
        {
            bool isDiscount = pros.Any(pro => pro.HasDiscounts());

            var list = GetPros();
            if (split)
            {
                list.AddRange(pros);
                if (isDiscount) mOrder.recountDiscountPrice();
                OnProEdited();
            }
            else
            {
                for (int i = 0; i < pros.Count; i++)
                {
                    OrderPro pro = pros[i];
                    foreach (var oPro in list.Where(prow => prow.Equals(pro)))
                    {
                        oPro.addNum(pro.Num);
                        // i-- makes sure the item that shifts into slot i is checked next. Merged
                        // items are removed from the caller's list; each merges into the first
                        // equal line only.
                        pros.RemoveAt(i--);
                        break;
                    }
                }
                // Lines left over get only the member's VIP price index, which is set whenever a
                // member is logged in.
                if (pros.Count != 0)
                {

                    if (mOrder.isLogined())
                    {
                        foreach (var orderPro in pros)
                        {

                            orderPro.SetVipPriceIndex(mOrder.member.getVipPriceIndex());

                        }
                    }
                    list.AddRange(pros);
                }
                // isDiscount was computed before merging, so a line that merged away but carried
                // discounts still triggers the recount.
                if (isDiscount) mOrder.recountDiscountPrice();

                MergeAndResortPros();
                OnProEdited();
            }
        }

        /// <summary>
        /// Matches by reference, not by Equals. An equal but separate line object is left alone,
        /// and then the call does nothing.
        /// </summary>
        public void DelPro(OrderPro pro)
        {
            var pros = GetPros();
            foreach (var orderPro in pros)
            {
                if (ReferenceEquals(orderPro,pro))
                {

                    // The loop returns right after this removal, so the enumerator is never moved
                    // on over the changed list.
                    pros.RemoveAll(p => ReferenceEquals(p, pro));

                    Reporter.Get().DelOrderPro(pro);
                    OrderEventBus.Get().NotifyForDelPro(pro);
                    // Removing the last line also runs clear, which raises the clear event and
                    // queues its own save before the save below.
                    if (pros.Count == 0) clear();
                    bool isPromotion = false;
                    // The promotion and discount checks run on the removed line object, which is
                    // still held after removal.
                    if (PromotionManager.get().promotional(orderPro))
                    {
                        isPromotion = PromotionManager.get().setup(orderPro);
                    }

                    if (isPromotion || orderPro.HasDiscounts() || PromotionManager.get().promotional(orderPro))
                    {
                        mOrder.recountDiscountPrice();
                    }

                    OnProEdited();
                    return;
                }
            }

        }

        /// <summary>
        /// Every line edit ends here. The save is always queued, and the edit event is raised only
        /// when a line is passed.
        /// </summary>
        private void OnProEdited(OrderPro pro = null)
        {
            Save2db();
            if (pro != null)
            {
                OrderEventBus.Get().NotifyForEditPro(pro);
            }
        }

        public Order GetOrder()
        {
            return mOrder;
        }

        public  void addPay(List<PayMethod> pays) {
            foreach (PayMethod payMethod in pays)
            {
                addPay(payMethod);
            }
        }

        public  void addPay(params PayMethod[] pays) {
            foreach (PayMethod payMethod in pays)
            {
                addPay(payMethod);
            }
        }

        /// <summary>
        /// A pay whose UIPrice is zero or less after Trim(2) is ignored. Both branches append, and
        /// no save is queued for pays.
        /// </summary>
        public  void addPay(PayMethod newPay) {
           
            if (newPay.UIPrice.Trim(2) <= 0) return;

            List<PayMethod> pays = GetPays();

            if (newPay.overlap()) {
                pays.Add(newPay);
            } else {
                pays.Add(newPay);
            }

            OrderEventBus.Get().NotifyForAddPayMethod(newPay);
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so any bonus deduction counts. A shopping-card pay
        /// counts only when its pay_no is non-empty.
        /// </summary>
        public  bool hasOnlinePay() {
            foreach (PayMethod pay in GetPays()) {
                if (pay.isBonusDeduct() || (pay.isShoppingCard()) && !String.IsNullOrEmpty(pay.pay_no)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Clears the order, tells the listeners, then queues a save of the now empty line list.
        /// </summary>
        public  void clear() {
           
            mOrder.clear();
            OrderEventBus.Get().notifyForClear(mOrder);
            OnProEdited();
        }



        public void RemovePay(List<PayMethod> pays) {
            RemovePay(pays.ToArray());
        }

        /// <summary>
        /// List.Remove drops the first equal entry for each argument. The discount totals are
        /// recounted only when a removed pay has Type "优惠". No event is raised and no save is
        /// queued.
        /// </summary>
        public void RemovePay(params PayMethod[] pay) {

            bool isDiscount = false;
            List<PayMethod> pays = GetPays();
            foreach (PayMethod payMethod in pay)
            {
                pays.Remove(payMethod);
                if(payMethod.Type.Equals("优惠"))isDiscount = true;
            }


            if (isDiscount)mOrder.recountDiscountPrice();
           
        }

        public  void RemovePayByName(String name) {
            // Removes only the first pay with that name. The break also ends the enumeration right
            // after the list changes.
            foreach (PayMethod payMethod in GetPays().Where(method => method.name.Equals(name))) {
                RemovePay(payMethod);
                break;
            }
        }

        private  ShoppingCartProDao Dao()
        {
           return DaoManager.Get().ShoppingCartProDao();
        }

        private String StaffNo() {
            return ShopConfigUtils.get().GetCurStaff().no;
        }

        private void Save2db()
        {

            // The staff and the lines are taken now, and the saves run one after another on their
            // own queue, so the last edit's save lands last and a later clear or staff change
            // cannot reach an earlier save.
            var staffNo = StaffNo();
            // Only the list is copied; the OrderPro objects are shared. A field edit made to a
            // line before the task runs still reaches this save.
            var pros = new List<OrderPro>(GetPros());
            TaskManager.Get().Add2Stack(new SimpleTask(() => Dao().UpdateByStaffNo(staffNo, pros)), "SAVE_CART");

        }


        /// <summary>
        /// Clears the order without events or a save, then drops the instance. The next Get builds
        /// a new instance, which reloads the stored cart for whoever is the current staff then.
        /// </summary>
        public static void SetEmpty() {
            _sInstance?.mOrder.clear();
            _sInstance = null;
        }

        /// <summary>
        /// Does nothing for a line that is not in the cart, and that check uses Equals.
        /// </summary>
        public  void SetNum(OrderPro pro, float num) {
            if (!contains(pro)) return;

            // Reported before the assignment, so pro.Num still holds the old quantity here.
            Reporter.Get().ModifyOrderProNum(pro, pro.Num, num);

            pro.Num = num;

            //明细数量变更  促销需计算

            //会员折扣须要详细重新计算
            bool calDiscount = PromotionManager.get().setup(pro)||PromotionManager.get().promotional(pro)||pro.HasDiscounts();

            // The condition above calls setup before the other checks, and || skips promotional
            // and HasDiscounts once setup returns true.
            if (calDiscount)
            {
                mOrder.recountDiscountPrice();
            }



            OnProEdited(pro);
        }

        



        /// <summary>
        /// List.Contains compares with Equals rather than by reference, unlike DelPro.
        /// </summary>
        public bool contains(OrderPro orderPro) {
            return mOrder.pro_list.Contains(orderPro);
        }
    }



    

    
}
