using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using weltator.module.product.model;
using weltator.module.promotion.promotionplan;
using weltator.module.shop;
using weltator.module.shop.model;
using weltator.util;

namespace weltator.module.order.model
{
    /// <summary>
    /// 订单商品（购物车的一行）. Prices and promotion reductions are per unit; a rate is the fraction
    /// paid, 0.8 = pay 80%. Every piece of state is a JSON member, so a saved cart or hung-up order
    /// comes back as it was without running promotions again.
    /// </summary>
    public class OrderPro
    {
        public string ProId { get; set; } = "";
        /// <summary>
        /// 规格; "0" when the product has none, matching PromotionPro.getSkuNo.
        /// </summary>
        public string StyleId { get; set; } = "0";
        public string Name { get; set; } = "";
        public string Barcode { get; set; } = "";
        public string loose_bar_code { get; set; } = "";
        /// <summary>
        /// 散称（称重）商品, always on a line of its own
        /// </summary>
        public bool IsLoose { get; set; }
        public string Type { get; set; } = "";
        public string CateId { get; set; } = "";
        public string SupplierId { get; set; } = "";
        public string UnitName { get; set; } = "";
        /// <summary>
        /// 货号
        /// </summary>
        public string No { get; set; } = "";
        public string Remark { get; set; } = "";
        /// <summary>
        /// 导购员
        /// </summary>
        public Staff SaleStaff { get; set; }

        public float Num { get; set; }
        public float OriginalNum { get; set; }
        /// <summary>
        /// 当前单价; whoever raises it (整单加价, 组合) sets it back from OriginalPrice.
        /// </summary>
        public float Price { get; set; }
        public float OriginalPrice { get; set; }

        [JsonProperty]
        private float discount_rate = 1;
        public string DiscountFrom { get; set; } = "";

        public bool IsGift { get; set; }
        public string GiftFrom { get; set; } = "";

        /// <summary>
        /// 会员价档位, 0 = none
        /// </summary>
        public int VipPriceIndex { get; set; }
        /// <summary>
        /// 好友会员价: the saving is booked as "好友会员价优惠"
        /// </summary>
        public bool isFriendPrice { get; set; }
        public List<VipPrice> VipPriceList { get; set; } = new List<VipPrice>();

        /// <summary>
        /// Id of the activity that holds this line, "" when none.
        /// </summary>
        public string PromotionId { get; set; } = "";
        public string PromotionPlanNo { get; set; } = "";
        public float PromotionDiffPrice { get; set; }
        public float PromotionStagedDiffPrice { get; set; }
        public float PromotionComboDiffPrice { get; set; }
        public float PromotionSpecialComboDiffPrice { get; set; }
        [JsonProperty]
        private Dictionary<string, string> attach = new Dictionary<string, string>();

        /// <summary>
        /// 积分换购: money off and points per unit
        /// </summary>
        public float trade_price { get; set; }
        public float trade_bonus { get; set; }
        [JsonProperty]
        private bool use_bonus;

        public OrderPro()
        {
        }

        /// <summary>
        /// Quantity comes from product.num (1 when empty). The shop's price plan is applied at once.
        /// </summary>
        public OrderPro(Product product)
        {
            ProId = product.proid ?? "";
            StyleId = string.IsNullOrEmpty(product.sku_no) ? "0" : product.sku_no;
            Name = product.name ?? "";
            Barcode = product.bar_code ?? "";
            loose_bar_code = product.loose_bar_code ?? "";
            Type = product.type ?? "";
            IsLoose = product.is_loose || Type.Equals("散称");
            CateId = product.cate_id ?? "";
            SupplierId = product.supplier_id ?? "";
            UnitName = product.unit_name ?? "";
            No = product.no ?? "";
            Remark = product.remark ?? "";
            Num = DecimalUtils.Trim(DecimalUtils.Parse(product.num), 4);
            if (Num <= 0) Num = 1;
            OriginalNum = Num;
            Price = OriginalPrice = DecimalUtils.Trim(product.price, 2);
            if (product.vip_price != null) VipPriceList = product.vip_price.Select(p => p.Copy()).ToList();
            PromotionUtils.get().onSale(this);
        }

        public bool IsCombo()
        {
            return Type.Equals("套餐");
        }

        public void addNum(float n)
        {
            Num = DecimalUtils.Trim(Num + n, 4);
        }

        public float GetTotalOriginalPrice()
        {
            return DecimalUtils.Trim(Price * Num, 2);
        }

        public float GetSingleOriginalPrice()
        {
            return Price;
        }

        /// <summary>
        /// Line total after the line's own reductions. GetTotalOriginalPrice() - GetRealPrice() is
        /// what Order.recountDiscountPrice books for this line under "优惠".
        /// </summary>
        public float GetRealPrice()
        {
            if (IsGift) return 0;
            float real = (UseVipPrice() ? getVipPrice() : GetTotalOriginalPrice()) - (IsDiscounted() ? getDiscountedPrice() : 0);
            if (!UseVipPrice())
            {
                real -= DecimalUtils.Trim(Num * (PromotionDiffPrice > 0 ? PromotionDiffPrice : Math.Max(PromotionStagedDiffPrice, 0)), 2);
                if (PromotionComboDiffPrice > 0) real -= DecimalUtils.Trim(Num * PromotionComboDiffPrice, 2);
                if (PromotionSpecialComboDiffPrice > 0) real -= DecimalUtils.Trim(Num * PromotionSpecialComboDiffPrice, 2);
                if (UseBonus() && trade_price > 0) real -= DecimalUtils.Trim(Num * trade_price, 2);
            }
            return Math.Max(DecimalUtils.Trim(real, 2), 0);
        }

        public float GetSingleRealPrice()
        {
            return Num == 0 ? 0 : DecimalUtils.Trim(GetRealPrice() / Num, 2);
        }

        #region 折扣

        public void SetDiscountRate(float rate, string from = "")
        {
            discount_rate = rate;
            DiscountFrom = from ?? "";
        }

        public float getDiscountRate()
        {
            return discount_rate;
        }

        /// <summary>
        /// A rate above 1 (整单加价) is not a discount.
        /// </summary>
        public bool IsDiscounted()
        {
            return discount_rate >= 0 && discount_rate < 1;
        }

        public void cancelDiscount()
        {
            SetDiscountRate(1);
        }

        /// <summary>
        /// Money the rate takes off, counted on the member price when one applies.
        /// </summary>
        public float getDiscountedPrice()
        {
            float total = UseVipPrice() ? getVipPrice() : GetTotalOriginalPrice();
            return DecimalUtils.Trim(total - DecimalUtils.Trim(total * discount_rate, 2), 2);
        }

        /// <summary>
        /// 不参与优惠的商品
        /// </summary>
        public bool IsUnDiscount()
        {
            return ShopConfigUtils.get().IsUndiscount(ProId);
        }

        public bool HasDiscounts()
        {
            return IsGift || IsDiscounted() || UseVipPrice() || HasReduceOfPromotion();
        }

        #endregion

        #region 赠送

        public void SetGift(bool gift, string from)
        {
            IsGift = gift;
            GiftFrom = gift ? from : "";
        }

        public float getGiftPrice()
        {
            return GetTotalOriginalPrice();
        }

        #endregion

        #region 会员价

        public void SetVipPriceIndex(int index, bool isFriendPrice = false)
        {
            VipPriceIndex = index;
            this.isFriendPrice = isFriendPrice;
        }

        private VipPrice GetVipPriceTier()
        {
            return VipPriceIndex <= 0 ? null : VipPriceList?.FirstOrDefault(p => p.index == VipPriceIndex);
        }

        /// <summary>
        /// Only a tier price above 0 and below the current price counts.
        /// </summary>
        public bool UseVipPrice()
        {
            VipPrice tier = GetVipPriceTier();
            return !IsGift && tier != null && tier.GetPrice() > 0 && tier.GetPrice() < Price;
        }

        /// <summary>
        /// Line total at the member price.
        /// </summary>
        public float getVipPrice()
        {
            return UseVipPrice() ? DecimalUtils.Trim(GetVipPriceTier().GetPrice() * Num, 2) : GetTotalOriginalPrice();
        }

        public void CancelVipPrice()
        {
            SetVipPriceIndex(0);
        }

        #endregion

        #region 促销

        public bool HasReduceOfPromotion()
        {
            return PromotionDiffPrice > 0 || PromotionStagedDiffPrice > 0 || PromotionComboDiffPrice > 0
                   || PromotionSpecialComboDiffPrice > 0 || (UseBonus() && trade_price > 0);
        }

        public bool isMarkdownOfPromotion()
        {
            return HasReduceOfPromotion();
        }

        public void PutAttachValue(string key, string value)
        {
            attach[key] = value ?? "";
        }

        public void RemoveAttachValue(string key)
        {
            attach.Remove(key);
        }

        public void SetUseBonus(bool useBonus)
        {
            use_bonus = useBonus;
        }

        public bool UseBonus()
        {
            return use_bonus;
        }

        /// <summary>
        /// Points for the whole line.
        /// </summary>
        [JsonIgnore]
        public float Trade_bonus => DecimalUtils.Trim(trade_bonus * Num, 2);

        #endregion

        /// <summary>
        /// An independent line with the same state; SaleStaff is shared.
        /// </summary>
        public OrderPro Copy()
        {
            OrderPro pro = (OrderPro)MemberwiseClone();
            pro.VipPriceList = VipPriceList?.Select(p => p.Copy()).ToList();
            pro.attach = new Dictionary<string, string>(attach);
            return pro;
        }

        /// <summary>
        /// Lines are equal when everything but the quantity is: such lines can be merged. A loose
        /// line equals only itself.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            OrderPro pro = obj as OrderPro;
            if (pro == null || IsLoose || pro.IsLoose) return false;
            return ValueKey().Equals(pro.ValueKey());
        }

        public override int GetHashCode()
        {
            return (ProId + "|" + StyleId + "|" + Barcode).GetHashCode();
        }

        private string ValueKey()
        {
            return string.Join("|", ProId, StyleId, Barcode, Price.Trim(2), OriginalPrice.Trim(2), discount_rate.Trim(5), DiscountFrom,
                IsGift, GiftFrom, VipPriceIndex, isFriendPrice, PromotionId, PromotionPlanNo, PromotionDiffPrice.Trim(2),
                PromotionStagedDiffPrice.Trim(2), PromotionComboDiffPrice.Trim(2), PromotionSpecialComboDiffPrice.Trim(2),
                use_bonus, trade_price.Trim(2), trade_bonus.Trim(2), Remark, SaleStaff?.id,
                string.Join(",", attach.Select(a => a.Key + "=" + a.Value)));
        }
    }
}
