/*
 * Payment screen for the order held by OrderManager, offering member balance, barcode and face
 * payment. Each successful payment is added through mOrderMng.addPay and then checked in
 * OnPayOnce. Once the order is fully paid, a FinalPayTask runs and may add more payments through
 * ActionOnAddPay. A FinishOrderTask follows, which clears the order and basket, shows
 * FinishPayDialog and closes this screen. mIsPaying blocks a second member payment while one is
 * pending, and it is cleared on each failure path. Growl notifications go to this dialog's panel
 * only while it is active.
 */
using HandyControl.Controls;
using weltator.module.member.model;
using weltator.module.order;
using weltator.module.order.model;
using weltator.module.runnable;
using weltator.module.runnable.pay;
using weltator.module.runnable.task;
using weltator.module.runnable.task.result;
using weltator.dorvovik;
using weltator.net.Result;
using weltator.util;
using weltator.view.window;
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace weltator.view.dialog
{
    /// <summary>
    /// ShowPayMethodDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ShowPayMethodDialog : BaseDialog
    {
        private Order mOrder;
        private OrderManager mOrderMng;
        private bool mIsPaying;
        /// <summary>
        /// Holds the open scan dialog so that a new CodePay call can close it first.
        /// </summary>
        private MicroPayDialog mDialogMicroPay;
        public ShowPayMethodDialog(Window owner) : base(null)
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            mOrderMng = OrderManager.Get();
            mOrder = mOrderMng.GetOrder();
        }


        protected override void InitView()
        {
            //退出
            util.ViewOnClick.OnClickDown(tbExit, delegate (object sender, MouseButtonEventArgs args)
            {
                Close();
                args.Handled = true;
            });
            //会员支付
            util.ViewOnClick.OnClickDown(gMemberPay, delegate (object sender, MouseButtonEventArgs args)
            {
                MemberPay();
                args.Handled = true;
            });
            //刷码支付
            util.ViewOnClick.OnClickDown(gCodePay, delegate (object sender, MouseButtonEventArgs args)
            {
                CodePay();
                args.Handled = true;
            });
            //刷脸支付
            util.ViewOnClick.OnClickDown(gFacePay, delegate (object sender, MouseButtonEventArgs args)
            {
                FacePay();
                args.Handled = true;
            });

            RefreshUi();
        }

        /// <summary>
        /// Closes any earlier scan dialog and opens a new modal one. Both the coupon action and the
        /// success listener move to the UI thread and add a non-null PayMethod to the order. A null
        /// success result only refreshes the totals.
        /// </summary>
        private void CodePay(bool isFace = false)
        {

            mDialogMicroPay?.Close();
            mDialogMicroPay = new MicroPayDialog(this, isFace);

            mDialogMicroPay.ActionVerifyCoupon = method =>
            {
                RunOnUiThread(() =>
                {
                    if (method == null) return;
                    mOrderMng.addPay(method);
                    OnPayOnce(method);
                });
            };

            mDialogMicroPay.SetListener(method =>
            {
                RunOnUiThread(() =>
                {
                    if (method != null)
                    {
                        mOrderMng.addPay(method);
                        OnPayOnce(method);
                    }
                    else
                    {
                        RefreshUi();
                    }
                    
                });
            });
            mDialogMicroPay.ShowDialog();
           
        }

        private void MemberPay()
        {
            // A customer who is not logged in gets the login keyboard only, and this call returns
            // without paying. Tapping member pay again after login starts the payment.
            if (!mOrder.isLogined())
            {
                BaseKeyboardInputDialog dialogKeyboard = new BaseKeyboardInputDialog(this, 1);
                dialogKeyboard.SetListener((member) =>
                {
                    mOrder.loginMember(member);
                    ToastSuccess("会员: " + member.vip_no + " 已登录");
                    RefreshUi();

                });
                dialogKeyboard.Closed += delegate (object sender, EventArgs args)
                {
                    RefreshUi();
                };
                dialogKeyboard.ShowDialog();
                
                return;
            }
            if (mIsPaying)
            {
                ToastWarning("请先等待上一笔支付完成");
                return;
            }
            Member member  = mOrder.member;
            // Wallet and unpaid price are both put through Trim(2) before comparison. For example,
            // a wallet of 20.00 against 25.50 unpaid is refused with a warning and an alert.
            float walletfloat = member.wallet.Trim(2);
            float unpaidPrice = mOrder.getUnpaidPrice().Trim(2);
            if (walletfloat < unpaidPrice)
            {
                ToastWarning("会员余额不足，请选择其它支付方式");
                this.AlertDialog("会员余额不足，请选择其它支付方式");
                return;
            }
            PayMethod balancePayMethod = new PayMethod("余额支付", unpaidPrice.Trim(2), 0);
            string vipNo = member.vip_no;
            // Set before enqueueing and cleared at the start of the callback, whatever the result.
            mIsPaying = true;
            TaskManager.Get().Enqueue(new MemberPayTask(vipNo, mOrder.getNo(), unpaidPrice), delegate (TaskResult<VipPayResult> result)
            {
                mIsPaying = false;
                if (result.IsSucceed)
                {
                    //第一步先扣除会员余额，这里扣除余额比较随便，
                    member.wallet = (member.wallet.Trim(2) - unpaidPrice).Trim2Str(2);
                    // The payment record gets the member number and the pay_no returned by the
                    // server before it is added on the UI thread.
                    balancePayMethod.card_no = vipNo;
                    balancePayMethod.pay_no = result.Data.pay_no;
                    RunOnUiThread(() =>
                    {
                        mOrderMng.addPay(balancePayMethod);
                        OnPayOnce(balancePayMethod);
                    });
                }
                else
                {
                    TaskManager.Get().Add2Stack(new VoiceBroadcastTask("支付失败，请重新支付"), "DEF_QUEUE_TAG", 50);
                    ToastWarning(result.ErrMsg);
                }
            });



        }


        private void FacePay()
        {

            // Face pay is the scan dialog in its face mode.
            CodePay(true);

        }

        private void RefreshUi()
        {
            Order order = mOrder;
            if (order == null) return;

            // The product count is turned into a string, parsed as an int and formatted again, so
            // the "件" count is shown as a whole number.
            tbOrderCount.Text = "应付(" + order.getProSum().ToString(CultureInfo.InvariantCulture).ParseInt().ToString(CultureInfo.InvariantCulture) + "件)";
            tbOrderPrice.Text = order.getUnpaidPrice().Format();
            // The member balance line is filled and made visible only once a member is logged in.
            // It is never hidden again here.
            if (!order.isLogined()) return;
            tbMemberBalance.Text = "余额剩余：" + order.member.wallet.Format();
            tbMemberBalance.Visibility = Visibility.Visible;
        }
        private void OnPayOnce(PayMethod payMethod)
        {
            
            ToastSuccess(payMethod.Name + " 收款" + payMethod.price.Format() + "元");
            // A partial payment only clears mIsPaying. A full payment moves on to the final pay
            // and finish sequence.
            bool payUp = mOrder.isPayup();
            ThreadPool.GetAvailableThreads(out int wt, out int iot);
            LogHelper.Info($"支付完成，isPayup：{payUp}，存量线程数量：{wt}，{iot}");
            if (payUp)
            {
                PreFinishOrder();
            }
            else
            {
                mIsPaying = false;
            }
        }
        private void PreFinishOrder()
        {
            FinalPayTask finalPayTask = new FinalPayTask(mOrder);
            finalPayTask.ActionOnAddPay =
                p =>
                {
                    // Payments added by the final pay task are wrapped in lock(this) around
                    // addPay.
                    lock (this)
                    {

                        mOrderMng.addPay(p);
                    }


                };
            TaskManager.Get().Enqueue(finalPayTask, (res) =>
            {
                // Face pay is cancelled whether the final pay succeeded or failed.
                QtUtils.Get().cancelFacePay();
                Order order = mOrder;
                if (res.IsSucceed)
                {
                    // Paid-up status is checked again, because the final pay task may have changed
                    // the order's payments. If it is not paid up, the screen stays open with
                    // mIsPaying cleared.
                    if (order.isPayup())
                    {
                        
                        QtUtils.Get().ShowProMenu(order);
                        // ShowProMenu is called with the order before the finish task is queued.
                        TaskManager.Get().Enqueue(new FinishOrderTask(order), OnOrderFinish);

                    }
                    else
                    {
                        LogHelper.Warn("finalPayTask后没有完全结账", order);
                        mIsPaying = false;
                    }
                }
                else
                {
                    LogHelper.Warn("finalPayTask失败", res.Exception);
                    this.HintDialog(res.ErrMsg, true);
                    ToastWarning(res.ErrMsg);
                    mIsPaying = false;
                }

            });
        }
        private void OnOrderFinish(TaskResult<Boolean> result)
        {
            if (!result.IsSucceed)
            {
                ToastWarning(result.ErrMsg);
                LogHelper.Error(result.Exception, "OnOrderFinish异常");
                mIsPaying = false;
                return;
            }

            TaskManager.Get().Add2Stack(new VoiceBroadcastTask("支付完成,请带好您的物品"), "DEF_QUEUE_TAG", 50);
            // The order manager and the static basket list are cleared before FinishPayDialog is
            // shown. This screen closes only after that modal dialog returns.
            mOrderMng.clear(); 
            BaginShoppingBasinwindow.mOrderPros.Clear();
            new FinishPayDialog(this).ShowDialog();
            Close();
            
        }
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // Notifications are attached to GrowlPanel while this dialog is active and detached
            // again in OnDeactivated.
            Growl.SetGrowlParent(GrowlPanel, true);
            //提示弹窗添加
        }
        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            Growl.SetGrowlParent(GrowlPanel, false);

        }
    }
}
