/*
 * Shows the pre-shopping start screen with the device SN. Enter or the start button opens the
 * shopping window and closes this one. F1 or the settings button opens the device settings dialog
 * modally. Esc returns to a LoginWindow marked as logged in.
 */
using weltator.module.hotkey;
using weltator.module.product;
using weltator.util;
using weltator.view.dialog;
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
        public PrepareWindow()
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            Map<Key, Action> map = new Map<Key, Action>();
            map.Put(Key.Return, OnEnter, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.F1, ShowSetting, KeyAlreadyExistAction.REPLACE);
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
            btSetting.Click += (sender, args) =>
            {
                ShowSetting();
                args.Handled = true;
            };
        }

        /// <summary>
        /// 设备设置: the receipt printer's name and paper size.
        /// </summary>
        private void ShowSetting()
        {
            // ShowDialog blocks until the settings dialog closes, so this screen takes no input
            // meanwhile.
            new DeviceSettingDialog(this).ShowDialog();
        }

        /// <summary>
        /// 回车动作
        /// </summary>
        private void OnEnter()
        {
            // The next window is shown before this one closes.
            new BaginShoppingBasinwindow().Show();
            this.Close();
        }

        protected override bool OnEscKeyDown()
        {
            new LoginWindow { mIsLogined = true }.Show();
            Close();
            return true;
        }
    }
}
