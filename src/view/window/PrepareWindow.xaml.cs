using weltator.module.hotkey;
using weltator.module.product;
using weltator.util;
using System;
using System.Windows;
using System.Windows.Input;

namespace weltator.view.window
{
    /// <summary>
    /// 准备对哦购
    /// </summary>
    public partial class PrepareWindow : BaseWindow
    {
        /// <summary>
        /// Start screen: shows the device serial number and hands off to the shopping-basket window
        /// on Enter, or returns to login on Esc.
        /// </summary>
        public PrepareWindow()
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            Map<Key, Action> map = new Map<Key, Action>();
            map.Put(Key.Return, OnEnter, KeyAlreadyExistAction.REPLACE);
            // Enter and the start button both run OnEnter, so either one starts a session.
            HotKeyManager.Get().Register(this, map);
        }

        protected override void InitView()
        {
            FullScreen(false);
            tbSN.Text = "SN：" + DeviceUtils.getSN();
            btBagin.Click += (sender, args) =>
            {
                OnEnter();
                args.Handled = true;
            };
        }

        /// <summary>
        /// 回车动作
        /// </summary>
        private void OnEnter()
        {
            // The next window is shown before this one closes, so a window stays open throughout
            // the handoff.
            new BaginShoppingBasinwindow().Show();
            this.Close();
        }

        protected override bool OnEscKeyDown()
        {
            // Esc goes back to the login window with mIsLogined set, and the true return value
            // marks the key as handled.
            new LoginWindow { mIsLogined = true }.Show();
            Close();
            return true;
        }
    }
}
