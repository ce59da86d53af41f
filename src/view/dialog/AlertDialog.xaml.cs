/*
 * Shows a confirm/cancel prompt whose hint and button labels are set by chained calls, and
 * SetClickListener stores the two callbacks and wires both buttons. Enter confirms and Esc cancels
 * through hotkeys registered in InitData. Both confirm paths refuse input that arrives too soon
 * after mLastInputTimeStamp and show a warning instead. Every path closes the dialog, and the
 * buttons react only once SetClickListener has been called.
 */
using weltator.module.hotkey;
using weltator.util;
using System;
using System.Windows;
using System.Windows.Input;

namespace weltator.view.dialog
{
    /// <summary>
    /// 普通确认提示
    /// </summary>
    public partial class AlertDialog : BaseDialog
    {
        private Action _confirmAction = null;

        private Action _cancelAction = null;

        public AlertDialog(Window owner) : base(owner)
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            Map<Key, Action> map = new Map<Key, Action>();
            // Enter uses a stricter gap than the button (400 against 200): with the last input at
            // 1000 and Enter at 1300, 1300 - 400 = 900 < 1000, so it is refused. Here the callback
            // runs before Close, while the button closes first.
            map.Put(Key.Return, () =>
            {
                var currentTime = DateUtils.getTimeStamp();
                if (currentTime - 400 < mLastInputTimeStamp)
                {
                    //操作过快，缺少停留时间，请停留一会儿
                    ToastWarning("请勿操作过快", 2);
                    return;
                }
                _confirmAction?.Invoke();
                Close();
            }, KeyAlreadyExistAction.REPLACE);

            HotKeyManager.Get().Register(this, map);
        }

        protected override bool OnEscKeyDown()
        {
            Close();
            _cancelAction?.Invoke();
            return true;
        }

        protected override void InitView()
        {
        }

        public AlertDialog SetClickListener(Action confirmAction = null, Action cancelAction = null)
        {
            _confirmAction = confirmAction;
            _cancelAction = cancelAction;
            ViewOnClick.OnClickDown(btConfirm, (sender, e) =>
            {
                var currentTime = DateUtils.getTimeStamp();
                if (currentTime - 200 < mLastInputTimeStamp)
                {
                    ToastWarning("请勿操作过快", 2);

                    return;
                }
                Close();
                _confirmAction?.Invoke();
                e.Handled = true;
            });
            ViewOnClick.OnClickDown(btCancel, (sender, e) =>
            {
                Close();
                _cancelAction?.Invoke();
                e.Handled = true;
            });
            return this;
        }

        public AlertDialog SetHint(string hint)
        {
            tvHint.Text = hint;
            return this;
        }

        public AlertDialog SetText(string confirm, string cancel = "取消")
        {
            tbSure.Text = confirm;
            tbEsc.Text = cancel;
            return this;
        }
    }
}
