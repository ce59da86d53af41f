/*
 * Shows a password prompt that checks typed input against a stored hash and reports the outcome
 * through a callback set with SetListener. InitData loads the stored value and registers the
 * Escape and Return hotkeys. InitView wires the buttons, both on-screen keypads and a one-second
 * countdown that closes the window after 60 ticks. Input comes from the physical keyboard, from
 * crlKeyboard through the KeyboardEventListener methods, or from FullKeyboard through its two
 * delegates, and every confirm path ends in VerificationPsw. The callback gets true on a match and
 * false on Escape, but closing by btClosed or by timeout never invokes it.
 */
using HandyControl.Controls;
using weltator.module.hotkey;
using weltator.util;
using weltator.view.control.keyboard;
using weltator.view.dialog;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Application = System.Windows.Application;
using Panel = System.Windows.Controls.Panel;
using TextBox = HandyControl.Controls.TextBox;
using TextBoxBase = System.Windows.Controls.Primitives.TextBoxBase;
using Keyboard = weltator.util.Keyboard;

namespace weltator.view.window
{
    public partial class InputPswDialog : BaseWindow, KeyboardEventListener
    {
        private string Psw;
       
        /// <summary>
        /// Seconds left before the window closes itself; each DelayClose tick subtracts one, so the
        /// button first shows 59 and the window closes on the 60th tick.
        /// </summary>
        private int timeCount = 60;
        /// <summary>
        /// Result callback; it must be set through SetListener before Escape or a correct password
        /// is handled, since both invoke it directly.
        /// </summary>
        private Action<bool> Action;

        public InputPswDialog()
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            Psw = LocalData.Get("PSW", "");
            Map<Key,Action> map = new Map<Key, Action>();
            map.Put(Key.Escape, Exit, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Return, VerificationPsw, KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, map);
        }

        protected override void InitView()
        {
            FullScreen(false);
            SetPswType();

            // btExit submits the password for checking, while btClosed closes the window without
            // invoking the callback.
            btExit.Click += (sender, args) =>
            {
                VerificationPsw();
                args.Handled = true;
            };
            btClosed.Click += (sender, args) =>
            {
                Close();
                args.Handled = true;
            };

   
            // Keeps the full keyboard as wide as its containing Panel; with any other parent type
            // its width is left unchanged.
            var parent = FullKeyboard.Parent;
            if (parent is Panel)
            {
                (parent as Panel).SizeChanged += (sender, args) =>
                {
                    FullKeyboard.Width = args.NewSize.Width;
                };
            }

            crlKeyboard.SetListener(this);
            // Maps the keypad's function-key labels to backspace, confirm and clear, then returns
            // focus to the password box so the next key lands there; any other label only
            // refocuses.
            FullKeyboard.ActionFun = (s) =>
            {
                switch (s)
                {
                    case "退格":
                        OnClickBackspace();
                        break;
                    case "确定":
                        OnClickConfirm();
                        break;
                    case "清空":
                        tbInputPsw.Clear();
                        break;
                }

                tbInputPsw.Focus();
            };
            FullKeyboard.ActionInput = OnClickNum;
            tbInputPsw.Focus();
            DelayClose();
        }
        private void DelayClose()
        {
            // Reschedules itself once per second instead of using a timer; the isClosed check ends
            // the chain once the window has closed by any path.
            PostDelay(()=> {
                if (isClosed)
                {
                    return;
                }
                --timeCount;
                if (timeCount <= 0)
                {
                    Close();
                }
                else
                {
                    btClosed.Content = string.Format("取消({0}S)",timeCount);
                    DelayClose();
                }
            }, 1000, true);
        }

        private void SetPswType()
        {
            tbInputPsw.SetValue(InfoElement.PlaceholderProperty, "");
            tbInputPsw.SetPasswordType();
        }

        private void Exit()
        {
            Action(false);
            Close();
        }

        private void VerificationPsw()
        {
            string input = tbInputPsw.Text;
            // Rejects empty input before hashing, so an empty entry is never compared against the
            // stored value.
            if (input.IsEmpty())
            {
                ToastWarning("密码不能为空");
                return;
            }

            // The staff password is kept as its MD5, as the login sends it; string.Equals is ordinal.
            if (!(EncryptUtils.Md5(input).Equals(Psw)))
            {
                ToastWarning("密码错误,请重新输入");
                return;
            }
            // The callback runs before Close, so the caller receives the result while the window
            // is still open.
            Action(true);
            Close();
        }
        public void SetListener(Action<bool> action)
        {
            this.Action = action;
        }

        /// <summary>
        /// hint becomes the caption of btExit, the submit button.
        /// </summary>
        public void SetTitle(string title,string hint)
        {
            tbTitle.Text = title;
            btExit.Content = hint;
        }

        /// <summary>
        /// Mouse handler that reveals FullKeyboard; marking the event handled stops the click from
        /// being handled further up the element tree.
        /// </summary>
        private void ShowkeyboartForInput(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            FullKeyboard.Visibility = Visibility.Visible;
            e.Handled = true;
        }
        /// <summary>
        /// Drops the selected characters, then appends; e.g. "1234" with "23" selected and input
        /// "5" gives "145". A full selection clears the box first.
        /// </summary>
        public void OnClickNum(string num)
        {
            TextBox textbox = tbInputPsw;
            var textbox_length = textbox.Text.Length;
            var selected_length = textbox.SelectedText.Length;
            // When the box is empty both lengths are 0, so the else branch clears an already empty
            // box before appending.
            if (selected_length < textbox_length)
            {
                textbox.Text = textbox.Text.Remove(textbox.SelectionStart, selected_length);
            }
            else
            {
                textbox.Clear();
            }

            textbox.AppendText(num);
            textbox.ScrollToEnd();
            // Moves the caret past the new character so the next keypad edit starts from the end.
            textbox.SelectionStart = textbox.Text.Length;
            textbox.Focus();
        }

        public void OnClickDot()
        {
        }

        public void OnClickBackspace()
        {
            // Sends a Back key press and release rather than editing Text, to the password box,
            // which gets back the focus the keypad took.
            tbInputPsw.Focus();
            Keyboard.Type(Key.Back);
        }

        public void OnClickFunctionButton()
        {
        }

        public void OnClickConfirm()
        {
            VerificationPsw();
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // While this window is active, Growl notifications are hosted in its GrowlPanel;
            // OnDeactivated unsets this.
            Growl.SetGrowlParent(GrowlPanel, true);
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            Growl.SetGrowlParent(this.GrowlPanel, false);
        }
    }
}
