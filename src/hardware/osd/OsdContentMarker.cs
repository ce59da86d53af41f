/*
 * Turns order and cashier events into short text for the customer display and sends it through
 * OsdManager. Once RegisterEventWatcher has added the singleton to OrderEventBus, it reacts to
 * product add, delete and edit, to order finish and to manual clear. Other actions, such as the
 * cash drawer, hang-up and logout, are called directly. With a DiJieOsd, product changes redraw
 * the whole current order after clearing the screen; otherwise a one-line note is sent. Each text
 * is built from TextFormatUtil rows padded to _lineByteSize bytes and, with mAppendLineFeed false,
 * joined without line breaks.
 */
using weltator.hardware.printer.util;
using weltator.module.member.model;
using weltator.module.order;
using weltator.module.order.@event;
using weltator.module.order.model;
using weltator.module.shop;
using weltator.module.shop.model;
using weltator.util;
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

namespace weltator.hardware.osd
{
    public class OsdContentMarker : OrderEventWatcher
    {
        /// <summary>
        /// Created lazily by Get(); the constructor is private, so this is the only instance.
        /// </summary>
        private static OsdContentMarker _mInstance;

        /// <summary>
        /// 追加回车
        /// </summary>
        private bool mAppendLineFeed = false;

        public static OsdContentMarker Get()
        {
            return _mInstance ?? (_mInstance = new OsdContentMarker());
        }

        /// <summary>
        /// Affects only text built after this call; a width of 64 also hides the dashed separator
        /// and the shopping-card number in finished-order text.
        /// </summary>
        public void SetLineByteSize(int lineByteSize)
        {
            this._lineByteSize = lineByteSize;
        }

        /// <summary>
        /// Row width in bytes of the ticket encoding used by TextFormatUtil; 40 until
        /// SetLineByteSize changes it.
        /// </summary>
        private int _lineByteSize = 40;

        private OsdContentMarker()
        {
        }

        public void RegisterEventWatcher()
        {
            OrderEventBus.Get().Register(this);
        }

        /// <summary>
        /// With a DiJieOsd the whole order is redrawn; otherwise only the edited line is sent,
        /// without clearing.
        /// </summary>
        private void EditOrderPro(Order order, OrderPro pro)
        {
            if (!Enable())
                return;
            if (isDiJieOsd())
            {
                RefreshOrder(order);
            }
            else
            {
                Osd()
                    .setContent(EditOrderProData(pro));
            }
        }

        private string EditOrderProData(OrderPro pro)
        {
            // The note goes through EndLine as one full-width element, so a long name is cut and
            // ended with ".." to fit the row.
            TextFormatUtil TextFormatUtil = new TextFormatUtil(_lineByteSize);
            return EndLine(null, "修改商品:" + pro.Name + ",数量:" + format(pro.Num) + ",小计:" +
                                 format(pro.GetRealPrice()), TextFormatUtil);
        }

        private static string format(float value)
        {
            return DecimalUtils.Format(value);
        }

        /// <summary>
        /// Decides both the redraw path and whether SetContent(string) clears the screen first.
        /// </summary>
        private bool isDiJieOsd()
        {
            return OsdManager.Get().GetOsd() is DiJieOsd;
        }

        private OsdManager Osd()
        {
            return OsdManager.Get();
        }

        private static bool Enable()
        {
            return OsdManager.Get()
                .Enable();
        }

        private void DelOrderPro(Order order, OrderPro pro)
        {
            if (!Enable())
                return;
            if (isDiJieOsd())
            {
                RefreshOrder(order);
            }
            else
            {
                // In this branch isDiJieOsd() is false, so SetContent does not clear the screen
                // first.
                SetContent(DelOrderProData(pro));
            }
        }

        private void AddOrderPro(Order order, OrderPro pro)
        {
            if (!Enable())
                return;
            if (isDiJieOsd())
            {
                RefreshOrder(order);
            }
            else
            {
                // As with deletes, this branch sends a single row without clearing.
                SetContent(AddOrderProData(pro));
            }
        }

        public void OpenCash(bool manual)
        {
            if (!Enable())
                return;
            // Status notes pass clear=false, so they are shown without clearing first.
            SetContent(OpenCashData(manual), false);
        }

        public void DelHangupOrder()
        {
            if (!Enable())
                return;
            SetContent(DelHangupOrderData(), false);
        }

        public void ClearHangupOrder(int size)
        {
            if (!Enable())
                return;
            SetContent(ClearHangupOrderData(size), false);
        }

        public void Logout(bool handover)
        {
            if (!Enable())
                return;
            // Nothing is shown when no staff is logged in.
            Staff staff = ShopConfigUtils.get()
                .GetCurStaff();
            if (staff != null)
            {
                SetContent(LogoutData(handover, staff), false);
            }
        }

        private void ClearOrder(Order order)
        {
            if (!Enable())
                return;
            SetContent(ClearOrderData(), false);
        }

        public void HangupOrder()
        {
            if (!Enable())
                return;
            SetContent(HangupOrderData(), false);
        }

        /// <summary>
        /// Only the DiJie path sends anything; for other devices the order is not redrawn.
        /// </summary>
        private void RefreshOrder(Order order)
        {
            if (!Enable())
                return;
            if (isDiJieOsd())
            {
                SetContent(RefreshOrderData(order));
            }
            else if (IsSmOsd())
            {
            }
        }

        private static bool IsSmOsd()
        {
            return false;
        }

        private void OrderFinish(Order order)
        {
            if (!Enable())
                return;
            // Product rows are listed only on a DiJieOsd; other devices get totals, payments and
            // order info.
            bool showProList = isDiJieOsd();
            // Through SetContent(string), a DiJieOsd screen is cleared before this text is set.
            SetContent(OnFinishData(order, showProList));
        }

        private void SetContent(string data)
        {
            this.Osd()
                .setContent(data, isDiJieOsd());
        }

        private void SetContent(string data, bool clear)
        {
            this.Osd()
                .setContent(data, clear);
        }

        /// <summary>
        /// Only builds and returns the login line; nothing is sent to the display here.
        /// </summary>
        public string Login(Staff staff)
        {
            TextFormatUtil TextFormatUtil = new TextFormatUtil(_lineByteSize);
            StringBuilder sb = new StringBuilder();
            EndLine(sb, "员工登录：" + staff.no + " " + DateUtils.GetCurFormatDate(), TextFormatUtil);
            return sb.ToString();
        }

        private string LogoutData(bool handover, Staff staff)
        {
            TextFormatUtil TextFormatUtil = new TextFormatUtil(_lineByteSize);
            StringBuilder sb = new StringBuilder();
            string type = handover ? "员工交接班" : "员工退出登录";
            EndLine(sb, type + ":" + staff.no + " " + DateUtils.GetCurFormatDate(), TextFormatUtil);
            return sb.ToString();
        }

        private string OpenCashData(bool manual)
        {
            TextFormatUtil TextFormatUtil = new TextFormatUtil(_lineByteSize);
            StringBuilder sb = new StringBuilder();
            string cash = manual ? "手动开钱箱" : "开钱箱";
            // With no staff logged in, Staff() is null and the cashier number comes out empty.
            string content = cash + " 收银员:" + Staff()
                                 ?.no;
            EndLine(sb, content, TextFormatUtil);
            return sb.ToString();
        }

        private string ClearOrderData()
        {
            TextFormatUtil TextFormatUtil = new TextFormatUtil(_lineByteSize);
            StringBuilder sb = new StringBuilder();
            EndLine(sb, "清空订单", TextFormatUtil);
            return sb.ToString();
        }

        /// <summary>
        /// Builds the text in sb and records each appended piece in lineList in the same order, so
        /// the tail can be cut later. The pieces are, per product, a name row and a price, quantity
        /// and subtotal row (only when showProList), then a dashed separator, a totals row, the
        /// payments row and the order-number row.
        /// </summary>
        private string OnFinishData(Order order, bool showProList)
        {
            StringBuilder sb = new StringBuilder();
            TextFormatUtil TextFormatUtil = new TextFormatUtil(_lineByteSize);
            float totalOrgPrice = 0;
            List<string> lineList = new List<string>();
            List<OrderPro> proList = order.pro_list;
            foreach (OrderPro pro in proList)
            {
                // totalOrgPrice sums subtotals even when rows are hidden, so the total is the same
                // either way.
                float orgPrice = pro.GetRealPrice();
                totalOrgPrice += orgPrice;
                if (!showProList)
                {
                    continue;
                }

                string content = pro.Name;
                string price = format(pro.GetSingleRealPrice());
                string num = format(pro.Num);
                string total = format(orgPrice);
                string barcode = pro.Barcode;
                if (!TextUtils.isEmpty(barcode))
                {
                    content += "/" + barcode;
                }

                // The name, plus "/barcode" if present, fills a whole row and is cut with ".."
                // when too long.
                lineList.Add(EndLine(sb, content, TextFormatUtil));
                //一行显示的单价、数量、小计
                TextFormatUtil.addLineElement(price, 12, 2)
                    .addLineElement(num, 12, 2)
                    .addLineElement(total, 12, 2)
                    .addLineElement("", 4, 2);
                // Weights 12, 12, 12 and 4 right-align price, quantity and subtotal. At width 40
                // they get 12, 12 and 12 bytes, and the blank last column the remaining 4. At
                // width 64 they get 19, 19, 19 and 7.
                string lineTxt = TextFormatUtil.endLine();
                if (!mAppendLineFeed)
                {
                    lineTxt = lineTxt.Replace(Environment.NewLine, "");
                }

                sb.Append(lineTxt);
                lineList.Add(lineTxt);
            }

            // The separator counts as one piece even when it is empty at width 64.
            lineList.Add(Line(sb));
            float amount = 0;
            float discount = 0;
            string pays = "支付项:";
            PayMethod card = null;
            foreach (PayMethod payMethod in order.pay_list)
            {
                pays += payMethod.Name + ":" + format(payMethod.price) + "，";
                // Only items of type "支付" count as money received; every other type is added to
                // discount.
                if (payMethod.type.Equals("支付"))
                {
                    amount += payMethod.price;
                }
                else
                {
                    discount += payMethod.price;
                }

                // If several pay methods are shopping cards, the last one is kept.
                if (payMethod.isShoppingCard())
                {
                    card = payMethod;
                }
            }

            //找零金额
            float change = order.change_price;
            // Change and stored change are added to amount, so the 实收 figure includes them.
            if (change > 0)
            {
                amount += change;
            }

            //存零金额
            float saveChange = order.save_price;
            if (saveChange > 0)
            {
                amount += saveChange;
            }

            totalOrgPrice = Trim(totalOrgPrice);
            amount = Trim(amount);
            string payTips = "合计:" + format(Trim(totalOrgPrice))
                                   + " 实收:" + format(Trim(amount));
            if (discount > 0)
            {
                payTips += " 优惠:" + format(Trim(discount));
                // Spaces are removed only here, before change and stored change are appended, so
                // those two keep their leading space.
                payTips = payTips.Replace(" ", "");
            }

            if (change > 0)
            {
                payTips += " 找零:" + format(Trim(change));
            }

            if (saveChange > 0)
            {
                payTips += " 存零:" + format(Trim(saveChange));
            }

            string priceTip = EndLine(sb, payTips, TextFormatUtil);
            lineList.Add(priceTip);

            
            // Payments and order info use a fixed 80-byte width, independent of _lineByteSize, so
            // each piece spans two 40-byte rows.
            TextFormatUtil TextFormatUtilNew = new TextFormatUtil(80);
            if (pays.Length > 0)
            {
                // pays always starts with its label. Dropping the last char removes the "，" after
                // the last payment, or the label's colon if there were no payments.
                pays = pays.Substring(0, pays.Length - 1);
                pays = EndLine(sb, pays, TextFormatUtilNew);
                lineList.Add(pays);
            }

            string ext = "";
            Member member = order.member;
            if (member != null)
            {
                ext += " 会员:" + member.getCardNo();
            }

            // The shopping-card number is left out at width 64.
            if (card != null && _lineByteSize != 64)
            {
                string cardNo = card.card_no;
                if (!TextUtils.isEmpty(cardNo))
                {
                    ext += " 购物卡:" + cardNo;
                }
            }

            if (!TextUtils.isEmpty(ext))
            {
            }

            string no = "单号:" + order.getNo();
            string time = "时间:" + DateUtils.FormatDate(order.finish_time, true)
                                   .ToString("yyyy-MM-dd HH:mm:ss");
            string No = no + " " + time;
            Staff staff = order.staff;
            if (staff != null)
            {
                No += " 收银员:" + staff.no;
            }

            if (!TextUtils.isEmpty(ext))
            {
                No += ext;
            }

            string data = EndLine(sb, No, TextFormatUtilNew);
            lineList.Add(data);
            string result = sb.ToString();
            // Only the last 16 pieces are kept. With product rows shown, 6 products give 12 rows
            // plus 4 fixed pieces, exactly 16, so all is returned. With 7 products there are 18,
            // and the first product's two rows are dropped.
            int count = lineList.Count;
            if (count <= 16)
                return result;
            result = "";
            for (int i = count - 16; i < count; i++)
            {
                result += lineList[i];
            }

            return result;
        }

        /// <summary>
        /// Builds a row of _lineByteSize dashes and appends it to sb when given; at width 64 it
        /// returns "" and appends nothing.
        /// </summary>
        private string Line(StringBuilder sb = null)
        {
            if (_lineByteSize == 64)
                return "";
            string line = "";
            for (int i = 0; i < _lineByteSize; i++)
            {
                line += "-";
            }

            sb?.Append(line);
            return line;
        }

        private string RefreshOrderData(Order order)
        {
            //先获取所有的商品 总数 金额
            if (order.pro_list == null || order.pro_list.Count == 0)
            {
                // An empty order yields "", which is still sent, after a clear on a DiJie display.
                return "";
            }

            TextFormatUtil TextFormatUtil = new TextFormatUtil(_lineByteSize);
            StringBuilder sb = new StringBuilder();
            LineFeed(sb);
            float totalOrgPrice = 0;
            // Iterates over a copy of pro_list rather than the order's own list.
            List<OrderPro> proList = new List<OrderPro>(order.pro_list);
            foreach (OrderPro pro in proList)
            {
                float orgPrice = pro.GetRealPrice();
                totalOrgPrice += orgPrice;
                string content = pro.Name;
                string price = format(pro.GetSingleRealPrice());
                string num = format(pro.Num);
                string total = format(orgPrice);
                string barcode = pro.Barcode;
                if (!TextUtils.isEmpty(barcode))
                {
                    content += "/" + barcode;
                }

                LineFeed(content, sb);
                EndLine(sb, content, TextFormatUtil);
                //一行显示的单价、数量、小计
                TextFormatUtil.addLineElement(price, 12, 2)
                    .addLineElement(num, 12, 2)
                    .addLineElement(total, 12, 2)
                    .addLineElement("", 4, 2);
                string lineTxt = TextFormatUtil.endLine();
                if (!mAppendLineFeed)
                {
                    lineTxt = lineTxt.Replace(Environment.NewLine, "");
                }

                sb.Append(lineTxt);
            }

            // Unlike the finished-order text, this has no length cap, separator or payments; it
            // ends with the total and the current cashier.
            string totalLine = "合计:" + format(Trim(totalOrgPrice));
            Staff user = Staff();
            if (user != null)
            {
                totalLine += "  收银员:" + user.no;
            }

            EndLine(sb, totalLine, TextFormatUtil);
            return sb.ToString();
        }

        /// <summary>
        /// 一行打印
        /// </summary>
        /// <param name="sb"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        private string EndLine(StringBuilder sb, string str, TextFormatUtil TextFormatUtil)
        {
            // One element of weight 1 spans the whole width: short text is padded with spaces on
            // the right, and long text is cut with "..". The row is returned, and it is also
            // appended to sb when sb is not null.
            TextFormatUtil.addLineElement(str, 1, 0);
            string lineTxt = TextFormatUtil.endLine();
            if (!mAppendLineFeed)
            {
                lineTxt = lineTxt.Replace(Environment.NewLine, "");
            }

            sb?.Append(lineTxt);
            return lineTxt;
        }

        private static void LineFeed(StringBuilder sb)
        {
        }

        private static void LineFeed(string above, StringBuilder sb)
        {
        }

        /// <summary>
        /// Every amount shown passes through DecimalUtils.Trim with 2 before formatting.
        /// </summary>
        private static float Trim(float price)
        {
            return DecimalUtils.Trim(price, 2);
        }

        /// <summary>
        /// Current staff from the shop config; may be null, and callers check or null-propagate.
        /// </summary>
        private static Staff Staff()
        {
            return ShopConfigUtils.get()
                .GetCurStaff();
        }

        private string ClearHangupOrderData(int size)
        {
            TextFormatUtil TextFormatUtil = new TextFormatUtil(_lineByteSize);
            StringBuilder sb = new StringBuilder();
            EndLine(sb, "清空挂起单 数量：" + size, TextFormatUtil);
            return sb.ToString();
        }

        private string HangupOrderData()
        {
            TextFormatUtil TextFormatUtil = new TextFormatUtil(_lineByteSize);
            StringBuilder sb = new StringBuilder();
            EndLine(sb, "挂起订单", TextFormatUtil);
            return sb.ToString();
        }

        private string DelHangupOrderData()
        {
            TextFormatUtil TextFormatUtil = new TextFormatUtil(_lineByteSize);
            StringBuilder sb = new StringBuilder();
            EndLine(sb, "删除挂起单", TextFormatUtil);
            return sb.ToString();
        }

        private string DelOrderProData(OrderPro pro)
        {
            TextFormatUtil TextFormatUtil = new TextFormatUtil(_lineByteSize);
            StringBuilder sb = new StringBuilder();
            EndLine(sb, "删除商品:" + pro.Name, TextFormatUtil);
            return sb.ToString();
        }

        private string AddOrderProData(OrderPro pro)
        {
            TextFormatUtil TextFormatUtil = new TextFormatUtil(_lineByteSize);
            StringBuilder sb = new StringBuilder();
            float orgPrice = pro.GetRealPrice();
            string content = pro.Name;
            string price = format(pro.GetSingleRealPrice());
            string num = format(pro.Num);
            string total = format(orgPrice);
            string barcode = pro.Barcode;
            if (!TextUtils.isEmpty(barcode))
            {
                content += "/" + barcode;
            }

            // Total weight 64 is split over the row. At width 40 the left-aligned name gets 20
            // bytes, price, quantity and subtotal get 6 each, right-aligned, and the blank last
            // column gets the remaining 2.
            TextFormatUtil.addLineElement(content, 32, 0)
                .addLineElement(price, 10, 2)
                .addLineElement(num, 10, 2)
                .addLineElement(total, 10, 2)
                .addLineElement("", 2, 2);
            string lineTxt = TextFormatUtil.endLine();
            if (!mAppendLineFeed)
            {
                lineTxt = lineTxt.Replace(Environment.NewLine, "");
            }

            sb.Append(lineTxt);
            return sb.ToString();
        }

        public void OnMemberLogin(Member member)
        {
        }

        public void OnMemberLogout(Member member)
        {
        }

        /// <summary>
        /// Product events act on the order currently held by OrderManager, not on one passed in.
        /// </summary>
        public void OnAddedPro(OrderPro pro)
        {
            AddOrderPro(Order(), pro);
        }

        public void OnDelPro(OrderPro pro)
        {
            DelOrderPro(Order(), pro);
        }

        private Order Order()
        {
            return OrderManager.Get()
                .GetOrder();
        }

        public void OnEditPro(OrderPro pro)
        {
            EditOrderPro(Order(), pro);
        }

        public void OnAddPayMethod(PayMethod payMethod)
        {
        }

        public void OnOrderDataChanged()
        {
        }

        public void OnPreFinish(Order order)
        {
        }

        /// <summary>
        /// Finish text is built from the order passed with the event.
        /// </summary>
        public void OnFinish(Order order)
        {
            OrderFinish(order);
        }

        public void OnClear(Order order)
        {
        }

        /// <summary>
        /// A manual clear sends a status note; the plain OnClear handler has no body.
        /// </summary>
        public void OnManualClear(Order order)
        {
            ClearOrder(order);
        }

        public void OnPayError(PayMethod payMethod, String msg)
        {
        }

        public void OnUnregister(OrderEventWatcher watcher)
        {
        }
    }
}
