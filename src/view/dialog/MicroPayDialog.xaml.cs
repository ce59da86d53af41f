/*
 * Takes one barcode or face payment for the current order's unpaid amount, which is read once when
 * data is initialised. Codes come from three sources: a scan-gun listener, typed text gathered in
 * mPayCode and submitted on Return, or the face-pay SDK callback. Every code goes through
 * OnGetCode, which validates it, shows loading and enqueues a MicroPayWrapperTask that wraps a
 * MicroPayTask. On success OnPayResult flags the PayMethod as face or barcode, hands it to the
 * listener set by SetListener and closes. On failure TaskError announces the failure, shows
 * ShowErrorMessageDialog modally and closes. A 60-second countdown closes the dialog while no
 * payment is running.
 */
using HandyControl.Controls;
using weltator.dorvovik;
using weltator.hardware.scangun;
using weltator.module.hotkey;
using weltator.module.order;
using weltator.module.order.model;
using weltator.module.runnable;
using weltator.module.runnable.task;
using weltator.module.runnable.task.pay;
using weltator.module.runnable.task.result;
using weltator.util;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;

namespace weltator.view.dialog
{



    public partial class MicroPayDialog : BaseDialog
    {
        private Order mOrder;
        /// <summary>
        /// Fixed in InitData. This is the amount charged, even if the order's unpaid price changes
        /// later.
        /// </summary>
        private float mPrice;
        private string mOrderNo;
        /// <summary>
        /// Collects typed characters until Return submits them. Every OnGetCode call empties it
        /// again.
        /// </summary>
        private String mPayCode = "";
        private ScanGunHelper mScanGunHelper;
        private int timeCount = 60;
        /// <summary>
        /// Handed unchanged to each MicroPayWrapperTask created in OnGetCode.
        /// </summary>
        public Action<PayMethod> ActionVerifyCoupon;
        public MicroPayDialog(Window owner = null, bool isFace = false) : base(owner)
        {
            mIsFacePay = isFace;
            InitializeComponent();
        }


        protected override void InitData()
        {
            mOrder = OrderManager.Get().GetOrder();
            mPrice = mOrder.getUnpaidPrice();
            mOrderNo = mOrder.getNo();
            mScanGunHelper = new ScanGunHelper();
            // The scanGun argument is ignored, so every scanned code is handled the same way.
            mScanGunHelper.SetListener((code, scanGun) => OnGetCode(code));

            Map<Key, Action> map = new Map<Key, Action>();
            map.Put(Key.Return, () =>
            {
                // Pressing Return with nothing typed does nothing.
                if (mPayCode.IsEmpty()) return;
                OnGetCode(mPayCode);
            }, KeyAlreadyExistAction.REPLACE);

            HotKeyManager.Get().Register(this, map);
        }

        protected override void InitView()
        {
            FullScreen(false);
            util.ViewOnClick.OnClickDown(bdClose, delegate (object sender, MouseButtonEventArgs args)
            {
                Close();
                args.Handled = true;
            });
            DelayClose();
            if (mIsFacePay)
            {
                // The SDK answers off the UI thread.
                QtUtils.Get().callFacePay(mPrice.Format(), false, (suc, msg, fToken, buyerId) => RunOnUiThread(() => OnFacePayCallback(suc, msg, fToken, buyerId)));
            }
        }



        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);

            // Each character is appended to the pending code and marked handled, so it is not
            // processed further as ordinary text input.
            mPayCode += e.Text;
            e.Handled = true;
        }
        /// <summary>
        /// Each tick reschedules itself, and the chain stops for good once the dialog is closed or
        /// a payment has started. From 60, the first tick shows "(59S)" and the 60th tick closes
        /// the dialog.
        /// </summary>
        private void DelayClose()
        {
            PostDelay(delegate
            {
                if (isClosed || mIsPaying)
                {
                    return;
                }
                timeCount--;
                if (timeCount <= 0)
                {
                    Close();

                }
                else
                {
                    ShowHintMessage("等待扫码(" + timeCount + "S)");
                    DelayClose();
                }
            }, 1000, true);
        }


        /// <summary>
        /// 收到回调后,microPay接口
        /// </summary>
        private void OnFacePayCallback(bool suc, string msg, string fToken, string buyerId)
        {
            if (suc)
            {
                // A failed face callback is dropped silently, so the dialog stays open until its
                // countdown ends.
                OnGetCode(fToken, true, buyerId);
            }

        }
        private void OnGetCode(string code, bool isFace = false, string buyerId = "")
        {
            //重置payCode
            mPayCode = "";

            if (mIsPaying)
            {
                ToastWarning("请先等待上一笔支付完成");
                return;
            }
            // An invalid code is reported twice, in the hint text and in an alert. The dialog
            // stays open for another scan.
            if (!code.IsPayAuthCode())
            {
                ShowHintMessage("付款码:"+code+ "有误,请重新扫描");
                this.AlertDialog("付款码:" + code + "有误,请重新扫描");
                return;
            }
            OpDetailUtils.Get().ScanPayBarCode(code, isFace);
            mIsPaying = true;
            Loading();
            if (isFace)
            {
                QtUtils.Get().reportTradeCall(mOrder, "刷脸支付");
            }
            else
            {
                // Barcode trades are reported only while the unpaid price still matches mPrice
                // within 0.001. For example, 12.50 against 12.50 is reported, but 12.50 against
                // 7.50 after a partial payment is not.
                if (Math.Abs(mOrder.getUnpaidPrice() - mPrice) < 0.001)
                {
                    QtUtils.Get().reportTradeCall(mOrder, "刷码支付");
                }
            }
            // Any earlier tasks are released before their replacements are created, so only the
            // newest pair remains referenced.
            mPayTask?.Release();
            mPayTask = new MicroPayTask(mPrice, code, mOrderNo);

            mTask?.Release();
            mTask = new MicroPayWrapperTask(mOrder, buyerId, mPayTask)
            {
                ActionVerifyCoupon = ActionVerifyCoupon
            };
            TaskManager.Get().Enqueue(mTask, delegate (TaskResult<PayMethod> payRes)
            {
                OnPayResult(isFace, payRes);
            });
        }
        private void OnPayResult(bool isFace, TaskResult<PayMethod> payRes)
        {
            // A result that arrives after the dialog has closed is ignored, and mIsPaying is left
            // set in that case.
            if (isClosed) return;
            mIsPaying = false;
            if (payRes.IsSucceed)
            {
                PayMethod method = payRes.Data;
                if (method != null)
                {
                    if (isFace)
                    {
                        method.is_face_pay = true;
                    }
                    else
                    {
                        method.is_barcode_pay = true;
                    }
                }
                // Closing can happen while the PayMethod is being flagged, so the check is
                // repeated before the listener runs.
                if (isClosed) return;
                mActionSucceed?.Invoke(method);
                // A paid scan closes this dialog too; what is left is paid from the pay dialog,
                // since this one charges its opening price.
                Close();
            }
            else
            {
                // TaskError shows its error dialog modally and then closes this dialog. The
                // loading overlay is hidden only after that returns.
                TaskError(payRes.ErrMsg);
                gLoading.Visibility = Visibility.Collapsed;
            }
        }
        private void Loading()
        {
            // Resets the countdown, but the countdown chain has already stopped once mIsPaying is
            // set.
            timeCount = 60;
            gLoading.Visibility = Visibility.Visible;
            ShowHintMessage("正在支付，请稍后...");
        }
        public void SetListener(Action<PayMethod> action)
        {
            mActionSucceed = action;
        }
        internal Action<PayMethod> mActionSucceed;
        private void TaskError(String msg)
        {
            if (isClosed) return;
            // The failure announcement is queued on the default queue tag with the value 50, the
            // same call used in the pay dialog.
            TaskManager.Get().Add2Stack(new VoiceBroadcastTask("支付失败，请重新支付"), "DEF_QUEUE_TAG", 50);

            new ShowErrorMessageDialog(msg, mIsFacePay, this).ShowDialog();
            Close();
        }
        private MicroPayWrapperTask mTask;
        private MicroPayTask mPayTask;
        bool mIsPaying;
        bool mIsFacePay;
        private void ShowHintMessage(string message)
        {
            tbHintMessage.Text = message;

        }
    }
}
