/*
 * Collects one line of text from the on-screen keypad, physical keys or a scanner. The type number
 * given to the constructor decides how it is resolved: coupon (0), member (1), product barcode (2)
 * or authorization password (3), and any other number is treated as member. Every input path
 * funnels into OnEnter, which runs the matching query. On success the result goes to the callback
 * stored by the matching SetListener overload and the dialog closes; on failure the box is cleared
 * and a warning shown. Coupons are looked up on the server, and UsedCoupon then turns the voucher
 * into a payment for the current order.
 */
using weltator.module.coupon;
using weltator.module.hotkey;
using weltator.module.member.model;
using weltator.module.order;
using weltator.module.order.model;
using weltator.module.product;
using weltator.module.product.model;
using weltator.module.runnable;
using weltator.module.runnable.task;
using weltator.module.shop;
using weltator.net;
using weltator.net.RestSharp;
using weltator.net.Result;
using weltator.util;
using weltator.view.control.keyboard;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace weltator.view.dialog
{
    /// <summary>
    /// 带有键盘输入框的对话框
    /// </summary>
    public partial class BaseKeyboardInputDialog : BaseDialog, KeyboardEventListener
    {
        /// <summary>
        /// Chooses both the hint text in InitView and the query in OnEnter, so the two switches
        /// must be kept in step.
        /// </summary>
        private int Type = 0;

        private Action<PayMethod> _payAction = null;

        private Action<Member> _memberAction = null;

        private Action<Product> _proAction = null;

        private Action _passwordAction = null;

        public BaseKeyboardInputDialog(Window owner, int type = 0) : base(owner)
        {
            Type = type;
            InitializeComponent();
        }

        protected override void InitData()
        {
            crlKeyboard.SetListener(this);
            Map<Key, Action> map = new Map<Key, Action>();
            // Backspace, Escape and Enter are bound here so they work without the keypad; Escape
            // closes without calling any listener.
            map.Put(Key.Back, BackSpace, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Escape, Close, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Return, OnEnter, KeyAlreadyExistAction.REPLACE);

            HotKeyManager.Get().Register(this, map);
        }

        protected override void InitView()
        {
            switch (Type)
            {
                case 0:
                    tbHingMessage.Text = "请输入或扫码优惠券码";
                    break;
                case 1:
                    tbHingMessage.Text = "请输入手机号或会员号";
                    break;
                case 2:
                    tbHingMessage.Text = "请输入商品条码";
                    break;
                case 3:
                    tbHingMessage.Text = "请输入授权密码";
                    break;
                default:
                    tbHingMessage.Text = "请输入手机号或会员号";
                    break;
            }

            btClose.Click += (sender, args) =>
            {
                Close();
                args.Handled = true;
            }; 
            btEnter.Click += (sender, args) =>
            {
                OnEnter();
                args.Handled = true;
            };
        }

        protected override void AfterInit()
        {
            //切换到密码类型
            if (Type.Equals(3))
            {
                // Password mode is applied only after initialization: the placeholder is cleared
                // and tvInput is switched to password display through ViewUtils.
                SetPswType();
            }
        }

        public void SetPswType()
        {
            // 设置水印
            tvInput.SetValue(HandyControl.Controls.InfoElement.PlaceholderProperty, "");
            ViewUtils.SetPasswordType(tvInput);
        }

        /// <summary>
        /// The window sees text before any child does, so typed or scanned characters are appended
        /// to the box even when it does not have focus.
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            tvInput.AppendText(e.Text);
        }

        private void BackSpace()
        {
            // Drops the last character, so "138" becomes "13"; an empty box stays empty.
            var txt = tvInput.Text;
            var length = txt.Length;
            tvInput.Text = length > 0 ? txt.Substring(0, length - 1) : tvInput.Text;
        }

        private void OnEnter()
        {
            var input = tvInput.Text;
            if (input.IsEmpty())
            {
                ToastWarning("输入不能为空", 2);
                return;
            }
            switch (Type)
            {
                case 0:
                    QueryCoupon(input);
                    break;
                case 1:
                    QueryMember(input);
                    break;
                case 2:
                    QueryProduct(input);
                    break;
                case 3:
                    ValidatePassword(input);
                    break;
                default:
                    QueryMember(input);
                    break;
            }
        }

        private void QueryMember(string input)
        {
            // The member lookup runs asynchronously, and isClosed stops the callback from touching
            // a dialog the user has already closed. SetListener(Action<Member>) must have been
            // called before this.
            TaskManager.Get().Enqueue(new QueryMemberTask(input), result =>
            {
                if (isClosed) return;
                if (result.IsSucceed)
                {
                    _memberAction.Invoke(result.Data);
                    Close();
                }
                else
                {
                    tvInput.Clear();
                    ToastWarning(result.ErrMsg, 2);
                }
            });
        }

        private void QueryProduct(string input)
        {
            // The product lookup is local and synchronous through ProPool, keyed by the typed
            // barcode; the product listener must already be set.
            var product = ProPool.Get().GetProduct(input);
            if (product != null)
            {
                _proAction.Invoke(product);
                Close();
            } else
            {
                tvInput.Clear();
                ToastWarning("未找到条码" + input + "的商品", 2);
            }
        }

        private void ValidatePassword(string input)
        {
            // The input is compared exactly with the shop's configured cart-editing password, and
            // on a match the parameterless listener runs.
            var password = ShopConfigUtils.get().EditShoppingCartPsw();
            if (password.Equals(input))
            {
                _passwordAction.Invoke();
                Close();
            } else
            {
                tvInput.Clear();
                ToastWarning("密码错误，请重新输入", 2);
            }
        }

        private void QueryCoupon(string input)
        {
            // The order is read once here, and the same instance is later checked and changed by
            // UsedCoupon.
            var mOrder = OrderManager.Get().GetOrder();
            var param = new ParamsMap()
                    .Put("no", input)
                    .Put("pay_price", mOrder.getUnpaidPrice())
                    .Put("order_no", mOrder.getNo())
                    .Put("appid", "YOUR_APP_ID");

            HttpRequester.Post<QueryCouponResult>(ApiClient.QUERY_COUPON_BY_NO_CPT, param, data =>
            {
                Voucher v;
                try
                {
                    // A failed result, a missing voucher or any exception from
                    // CouponUtils.isEnable lands in the catch and shows a global warning. Unlike a
                    // network error, this keeps the input box filled.
                    if (!data.IsSucceed() || data.result == null)
                    {
                        LogHelper.Warn("该券码不可用", data.getErrMsg());
                        throw new Exception("该券码不可用：" + data.getErrMsg());
                    }

                    v = data.result;
                    CouponUtils.isEnable(v, mOrder);
                }
                catch (Exception e)
                {
                    Toast.WarningGlobal(e.Message, 2);
                    return;
                }
                UsedCoupon(v, mOrder);

            }, err =>
            {
                // Network or request errors clear the box and warn inside the dialog.
                tvInput.Clear();
                ToastWarning(err, 2);
            });
        }

        private void UsedCoupon(Voucher voucher, Order mOrder)
        {
            try
            {
                if (voucher == null)
                {
                    throw new Exception("错误的券");
                }
                // The payment starts from the price set by the PayMethod factory; package coupons
                // then replace it with the package line's original unit price.
                var payMethod = PayMethod.newVoucherPaymethod(voucher, mOrder.getNo());
                //用券原价计算
                var type = voucher.type;
                var packageProid = voucher.package_proid;
                //套餐券
                if (!String.IsNullOrEmpty(type) && type.Equals("套餐券"))
                {
                    // A package coupon needs an order line of type 套餐 whose ProId equals the
                    // voucher's package_proid; without one, an exception ends the coupon use.
                    var orderPro = mOrder.pro_list.FirstOrDefault(pro => pro.ProId.Equals(packageProid) && pro.Type.Equals("套餐"));
                    if (orderPro == null)
                    {
                        throw new Exception("未找到套餐商品:" + voucher.name);
                    }
                    // Any discount on that line (gift flag, discount, promotion difference) is
                    // removed and the order discount recounted, so the coupon pays against an
                    // undiscounted line.
                    if (orderPro.HasDiscounts())
                    {
                        orderPro.SetGift(false, "普通赠送");
                        orderPro.cancelDiscount();
                        orderPro.PromotionDiffPrice = 0;
                        //没有使用赠券的情况下与券叠加
                        mOrder.recountDiscountPrice();
                    }
                    payMethod.price = orderPro.GetSingleOriginalPrice();
                }
                //检查用券价格是否符合优惠券限制规则
                CouponUtils.CheckPriceAllow(voucher, mOrder);
                var unpaidPrice = mOrder.getUnpaidPrice();
                // The payment is capped at the unpaid amount, so a 50 voucher against 30 unpaid
                // becomes 30. With 0 or less unpaid, the price is left unchanged.
                if (payMethod.price.Gt(unpaidPrice) && unpaidPrice.Gt(0))
                {
                    payMethod.price = unpaidPrice;
                }

                var card_no = payMethod.card_no;
                // A coupon whose card_no already appears among the order's coupon payments is
                // refused with a warning, and the dialog stays open.
                foreach (PayMethod item in mOrder.pay_list.Where(method => method.is_coupon && method.card_no.Equals(card_no)))
                {
                    ToastWarning("不能使用相同优惠券：" + item.name, 2);
                    return;
                }

                // SetListener(Action<PayMethod>) must have been called; the dialog closes only
                // after the payment has been handed over.
                _payAction.Invoke(payMethod);
                Close();
            }
            catch (Exception e)
            {
                Toast.WarningGlobal(e.Message, 2);
            }
        }

        /// <summary>
        /// Each of the four overloads fills the callback for one dialog type, and only the one
        /// matching Type is ever used.
        /// </summary>
        public void SetListener(Action<PayMethod> action)
        {
            _payAction = action;
        }

        public void SetListener(Action<Member> action)
        {
            _memberAction = action;
        }

        public void SetListener(Action<Product> action)
        {
            _proAction = action;
        }

        public void SetListener(Action action)
        {
            _passwordAction = action;
        }

        public void OnClickNum(string num)
        {
            tvInput.AppendText(num);
        }

        /// <summary>
        /// The keypad's dot key adds nothing here, and OnClickFunctionButton likewise does nothing.
        /// </summary>
        public void OnClickDot()
        {
            //ignore
        }

        public void OnClickBackspace()
        {
            BackSpace();
        }

        public void OnClickFunctionButton()
        {

        }

        public void OnClickConfirm()
        {
            OnEnter();
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            HandyControl.Controls.Growl.SetGrowlParent(GrowlPanel, true);       // 主窗体激活时向 Growl 提供主窗体元素信息用于定位Growl消息位置
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            HandyControl.Controls.Growl.SetGrowlParent(GrowlPanel, false);      // 主窗体非激活时向 Growl 提供主窗体元素信息用于定位Growl消息位置
        }
    }
}
