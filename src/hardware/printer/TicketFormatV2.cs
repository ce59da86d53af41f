/*
 * Builds the print job for a sales receipt from an order, as a list of tagged string arrays that
 * PrintData collects. Format appends entries in ticket order: the centered shop name and order
 * header, one block per item line, the totals, the discount and payment lines, member details, the
 * bottom text, a QR code, the shoppe barcode and any attached coupons, then a final feed and paper
 * cut. Shop settings from ShopConfigUtils switch sections on or off, and the LocalData suffix
 * setting picks which code follows each item name. When accumulated printing is on, item lines
 * sharing a barcode may be merged before printing.
 */
using weltator.module.order.model;
using weltator.hardware.printer.util;
using weltator.hardware.printer.model;
using weltator.util;
using weltator.module.shop;
using System.Collections.Generic;
using System;
using System.Linq;
using weltator.module.coupon;

namespace weltator.hardware.printer
{
    /// <summary>
    /// 小票格式化工具类
    /// </summary>
    public static class TicketFormatV2
    {
        /// <summary>
        /// The printer is only read for its spe value, which is passed to PrintData.Center as the
        /// paper size when centering the shop name and the bottom text.
        /// </summary>
        public static List<string[]> Format(Order order, Printer printer)
        {   
            var printData = new PrintData();
            var shopName = ShopConfigUtils.get().GetShop().name;
            //抬头
            printData.setFontSize(PrintData.FONT_SIZE_MAX);
            // Center does not change the font. It only uses the size argument to compute padding,
            // so the setFontSize call just before it must use the same size for the centering to
            // match what is printed.
            printData.Center(shopName, printer.spe, PrintData.FONT_SIZE_MAX);
            printData.setFontSize(PrintData.FONT_SIZE_MIN);
            printData.print("\n");
            printData.print("订单号：" + order.getNo());
            // If finish_time cannot be formatted, the exception is caught and the time line is
            // left out, so the rest of the ticket still prints.
            try
            {
                printData.print("下单时间：" + DateUtils.FormatDate(order.finish_time, true).ToString("yyyy-MM-dd HH:mm:ss"));
            }
            catch (Exception e)
            {
            }
            printData.printLine();
            // A separate list is built so that the merge branch and the printing loop work on
            // their own list object rather than on order.pro_list.
            List<OrderPro> proList = new List<OrderPro>(order.pro_list);
            var mergeProList = new List<OrderPro>();
            // The TICKET_PRO_SUFFIX setting decides both the column label and, for each line,
            // whether the barcode, the item number or nothing is appended to the name. Any other
            // value, including the empty default, gives the name alone.
            var proCodeSuffix = LocalData.Get("TICKET_PRO_SUFFIX", "");
            var proNameStr = proCodeSuffix switch
            {
                "bar_code" => "品名/条码",
                "serialnum" => "品名/编码",
                _ => "品名"
            };

            // Each item prints its name on its own line, followed by a print4Str row with a blank
            // first column, so these four headers line up with the quantity, unit price and
            // subtotal columns.
            printData.print4Str(proNameStr, "数/重", "单价", "小计");
            // 商品汇总
            if (ShopConfigUtils.get().GetCommonGoodsAccumulatedPrinted())
            {
                var mergeList = new List<OrderPro>();
                foreach (var pro in proList)
                {
                    // The first item, items with no barcode and "散称" items are never merged and
                    // always get their own entry. Only other items can join an earlier entry.
                    if (mergeList.Count > 0 && !pro.Barcode.IsEmpty() && !pro.Type.Equals("散称"))
                    {
                        var combined = false;
                        // Candidates are earlier entries with the same non-empty barcode. The
                        // Equals check then decides whether they may merge, so how OrderPro
                        // defines equality controls which lines combine.
                        foreach (var prow in mergeList.Where(prow => prow.Barcode.NotEmpty() && prow.Barcode.Equals(pro.Barcode)))
                        {
                            if (!Equals(prow, pro))
                            {
                                continue;
                            }

                            // The quantity is added to the earlier entry, which keeps its
                            // position. Example: A(2), B, A(1) with matching barcodes gives lines
                            // A(3) and B.
                            prow.Num += pro.Num;
                            combined = true;
                            break;
                        }

                        if (!combined) mergeList.Add(pro.Copy());
                    }
                    else
                    {
                        mergeList.Add(pro.Copy());
                    }
                }

                mergeProList = new List<OrderPro>(mergeList);
            }
            else
            {
                mergeProList = proList;
            }

            // This sums GetRealPrice over the printed lines after any merge. It drives the 实价合计
            // total and the comparison with the amount received.
            var totalRealPrice = 0f;
            for (var i = 0; i < mergeProList.Count; i += 1)
            {
                var pro = mergeProList[i];
                var realPrice = pro.GetRealPrice();
                totalRealPrice += realPrice;
                // Numbering is 1-based and discounted lines get a leading "*", so the third line
                // of a discounted item starts with "*3.".
                var proName = (i + 1) + "." + pro.Name;
                if (pro.HasDiscounts()) proName = "*" + proName;
                var proPrices = Format(pro.GetSingleRealPrice());
                // The quantity keeps 3 decimals (scale 3) instead of the default 2, so weights are
                // not cut short. The unit name follows after a slash.
                var proNums = $"{trim2str(pro.Num, 3)}/{pro.UnitName}";
                var proTotal = Format(realPrice);
                switch (proCodeSuffix)
                {
                    // The code is appended only when it is non-empty. Otherwise the name is
                    // printed without a suffix even though the header shows the combined label.
                    case "bar_code" when !string.IsNullOrEmpty(pro.Barcode):
                        proName = proName + "/" + pro.Barcode;
                        break;
                    case "serialnum" when !string.IsNullOrEmpty(pro.No):
                        proName = proName + "/" + pro.No;
                        break;
                }

                printData.print(proName);
                // For "散称" items, when the hide setting is on, the quantity and unit price become
                // fixed text pointing to the label. The line subtotal is still printed.
                if (pro.Type.Equals("散称") && ShopConfigUtils.get().GetHideTicketRealPrice())
                {
                    proNums = "一份";
                    proPrices = "见标签";
                }

                printData.print4Str(" ", proNums, proPrices, proTotal);
                //商品行附加信息
                var extraInfo = "";
                //拼接优惠原价信息
                var oriPrice = pro.GetTotalOriginalPrice();
                // Both prices are trimmed to 2 decimals and compared with a 0.001 tolerance, so
                // float noise does not trigger the note. Example: a real price of 9.00 against an
                // original of 10.00 adds the 原价 note.
                if (Math.Abs(DecimalUtils.Trim(realPrice, 2) - DecimalUtils.Trim(oriPrice, 2)) > 0.001)
                    extraInfo += "原价:" + DecimalUtils.Trim2Str(oriPrice, 2) + "、";

                if (pro.IsDiscounted()) extraInfo += " " + DecimalUtils.Trim2Str(pro.getDiscountRate(), 2) + "折、";
                if (pro.UseVipPrice()) extraInfo += "会员价、";
                // Assigning here rather than appending means a gift line shows only the gift
                // marker. Any original-price, discount or member-price notes are dropped.
                if (pro.IsGift) extraInfo = "赠送、";
                

                // Each note ends with "、", so the last character is removed before wrapping the
                // notes in parentheses. For example, "原价:10、会员价、" prints as "(原价:10、会员价)".
                if (!string.IsNullOrEmpty(extraInfo)) printData.print("(" + extraInfo.Substring(0, extraInfo.Length - 1) + ")\n");
                if (!string.IsNullOrEmpty(pro.Remark)) printData.print("(备注:" + pro.Remark + ")");
                if (pro.SaleStaff != null) printData.print("(导购员：" + pro.SaleStaff.name + ")");
            }

            printData.printLine();
            var totalInputPrice = 0f;
            var totalDisCountPrice = 0f;
            var eraseZeroPrice = 0f;

            // Entries typed "支付" count as money paid. Every other type counts as a discount, and
            // entries named "抹零" are also summed separately so the original-price total can
            // exclude them.
            foreach (var payMethod in order.pay_list)
            {
                if (payMethod.type.Equals("支付"))
                {
                    totalInputPrice += payMethod.price;
                }
                else
                {
                    totalDisCountPrice += payMethod.price;
                    if (payMethod.name.Equals("抹零")) eraseZeroPrice += payMethod.price;
                }
            }

            //计算找零金额
            var changePrice = order.change_price;
            // Only positive change and save amounts are added to the paid total. Zero or negative
            // values leave it unchanged.
            if (changePrice > 0)
            {
                totalInputPrice += changePrice;
            }

            //计算赠送现金券
            var savePrice = order.save_price;
            if (savePrice > 0)
            {
                totalInputPrice += savePrice;
            }

            // The paid total is trimmed to 2 decimals before it is compared with the real total
            // and printed.
            totalInputPrice = DecimalUtils.Trim(totalInputPrice, 2);

            // The original-price total adds the discounts back but not the rounding-off amount.
            // Example: a real total of 100 and discounts of 10, of which 0.5 is 抹零, prints 109.5.
            if (ShopConfigUtils.get().GetTicketIsDisplaytotalPrice()) printData.print2Str("原价合计：", Format(totalRealPrice + totalDisCountPrice - eraseZeroPrice));

            printData.print2Str("实价合计：", Format(totalRealPrice));

            if (totalDisCountPrice != 0) printData.print2Str("总计优惠：", Format(totalDisCountPrice));

            // The amount received is shown in the totals block only when it differs from the real
            // total by more than 0.01.
            if (Math.Abs(totalRealPrice - totalInputPrice) > 0.01)
                printData.print2Str("实    收：", Format(totalInputPrice));

            printData.printLine();

            // This counts printed lines after any merge, not quantities. The total quantity is
            // printed separately when that setting is on.
            printData.print("件数：" + mergeProList.Count);

            if (ShopConfigUtils.get().GetTicketIsDisplaytotalnum())
                printData.print(string.Format("订单商品总数量：{0}\n", order.getProSum()));

            if (order.sale_staff != null)
            {
                printData.print("销售员：" + order.sale_staff.no);
            }

            if (order.staff != null)
            {
                printData.print("收银员：" + order.staff.no);
            }

            // When the amount received is within 0.01 of the real total, it is printed here as a
            // single line instead.
            if (Math.Abs(totalRealPrice - totalInputPrice) <= 0.01)
            {
                printData.print("实收：" + Format(totalInputPrice));
            }

            // Discount entries are listed first. Points redemption also shows the points spent,
            // formatted from deduct_bonus.
            foreach (var payMethod in order.pay_list.Where(payMethod => payMethod.type.Equals("优惠")))
            {
                if (payMethod.name.Equals("积分换购"))
                {
                    var resultStr = payMethod.deduct_bonus.Format();
                    printData.print(payMethod.name + ":" + Format(payMethod.price) + "(消费积分:" + resultStr + ")");
                }
                else
                {
                    printData.print(payMethod.name + ":" + Format(payMethod.price));
                }
            }

            foreach (var payMethod in order.pay_list.Where(payMethod => payMethod.type.Equals("支付")))
            {
                printData.print(payMethod.name + ":" + Format(payMethod.price));
            }

            // The name is masked: a 1-character name is kept, "AB" becomes "*B" and "ABCD" becomes
            // "A*D". For member numbers, fewer than 4 characters are kept, 4 to 10 characters keep
            // the first and last two ("1234567" gives "12****67"), and 11 or more keep the first 3
            // and characters 7 to 10 ("12345678901" gives "123****8901").
            var member = order.member;
                if (member != null)
                {
                    printData.printLine();
                    var name = member.name;
                    name = name.Length < 3
                        ? name.Length == 2 ? "*" + name.Substring(1) : name
                        : name.Substring(0, 1) + "*" + name.Substring(name.Length - 1);
                    var vipNo = member.vip_no;
                    vipNo = vipNo.Length < 11 ?
                        (vipNo.Length < 4 ? vipNo : vipNo.Substring(0, 2) + "****" + vipNo.Substring(vipNo.Length - 2, 2)) :
                        vipNo.Substring(0, 3) + "****" + vipNo.Substring(7, 4);
                    printData.print("会员：" + name + " 会员号：" + vipNo);
                    printData.print("会员余额：" + member.wallet + " 会员积分：" + Format(member.bonus));
                    if (!string.IsNullOrEmpty(member.consume_bonus))
                        printData.print("本次消费积分:" + member.consume_bonus);
                    if (!string.IsNullOrEmpty(member.update_bonus))
                        printData.print("本次消费获取积分:" + member.update_bonus);
                }

                // The bottom text is looked up again for printing and centered with the small
                // font, using the same paper size as the header.
                if (!string.IsNullOrEmpty(ShopConfigUtils.get().GetShopConfig()?.print_config?.ticket_bottom_text))
                    printData.Center(ShopConfigUtils.get().GetShopConfig()?.print_config?.ticket_bottom_text, printer.spe, PrintData.FONT_SIZE_MIN);

                // The QR code encodes a bill URL built from the shop id and the order number, with
                // a caption underneath.
                if (ShopConfigUtils.get().ticketWithOrderQrcode())
                    printData.printQrCode("https://bill.example/#orderDetail?shop_id=" + ShopConfigUtils.get().GetShopId() + "&no=" + order.getNo(), "电子账单二维码");


                // The shoppe code is printed as a barcode after one blank line.
                var shoppeCode = order.shoppe_code;
                if (shoppeCode.NotEmpty())
                {
                    printData.feedLine();
                    printData.printBarcode(shoppeCode);
                }

                // Each coupon starts with a separator line and the shop name. A cut is added after
                // every coupon except the last, which shares the final cut below.
                var couponBundle = order.coupon_bundle;
                if (couponBundle?.couponList != null)
                {
                    var size = couponBundle.couponList.Count;
                    foreach (var coupon in couponBundle.couponList)
                    {
                        printData.printLine();
                        printData.print(shopName);
                        printData.print(coupon.name);
                        if (coupon.price != 0) printData.print(DecimalUtils.Format(coupon.price) + "元");

                        var barcode = coupon.bar_code;
                        if (!TextUtils.isEmpty(barcode))
                        {
                            printData.printBarcode(barcode);
                        }

                        if (!TextUtils.isEmpty(coupon.qr_code_url))
                        {
                            printData.printQrCode(coupon.qr_code_url);
                        }

                        if (!TextUtils.isEmpty(coupon.bottom_text))
                        {
                            printData.print(coupon.bottom_text);
                        }

                        if (!TextUtils.isEmpty(coupon.remark))
                        {
                            printData.print(coupon.remark);
                        }

                        var i = couponBundle.couponList.IndexOf(coupon);
                        if (i != size - 1)
                        {
                            printData.paperCut();
                        }
                    }
                }
                
                // Two blank lines are fed before the final cut, so the last content clears the
                // cutter.
                printData.feedLine(2);
                printData.paperCut();
                return printData.getPrintData();
            }


            /// <summary>
            /// Quantities go through here with scale 3. Prices use the Format overloads below.
            /// </summary>
            private static string trim2str(float price, int scale = 2)
            {
                return DecimalUtils.Trim2Str(price, scale);
            }

            private static string Format(float price)
            {
                return DecimalUtils.Format(price);
            }

            private static string Format(string price)
            {
                return DecimalUtils.Format(price);
            }
        }
    }
