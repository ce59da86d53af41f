using weltator.dorvovik;
using weltator.hardware.scangun;
using weltator.module.hotkey;
using weltator.module.member.model;
using weltator.module.order;
using weltator.module.order.@event;
using weltator.module.order.model;
using weltator.module.other;
using weltator.module.product;
using weltator.module.product.model;
using weltator.module.runnable;
using weltator.module.runnable.task;
using weltator.module.shop;
using weltator.util;
using weltator.view.control;
using weltator.view.dialog;
using weltator.view.model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace weltator.view.window
{
    /// <summary>
    /// 购物车: the selling screen. Every action changes the cart through OrderManager and then
    /// copies OrderManager.Get().GetPros() into mOrderPros, the list the screen shows. Changes made
    /// elsewhere (the pay dialog) reach the list through the OrderEventWatcher callbacks.
    /// </summary>
    public partial class BaginShoppingBasinwindow : BaseWindow, OrderEventWatcher
    {
        /// <summary>
        /// The lines on screen. ShowPayMethodDialog clears it once an order is paid.
        /// </summary>
        public static ObservableCollection<OrderPro> mOrderPros = new ObservableCollection<OrderPro>();

        private ScanGunHelper mScanGunHelper;

        /// <summary>
        /// The function keys: each key's action, and the buttons showing them as "Name(Key)".
        /// </summary>
        private Map<Key, Action> mKeyActions = new Map<Key, Action>();
        private List<MenuItemModel> mMenus = new List<MenuItemModel>();

        public BaginShoppingBasinwindow()
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            AddMenu(Key.F1, "输入条码", InputBarcode);
            AddMenu(Key.F2, "搜索", ShowSearch);
            AddMenu(Key.F3, "会员", LoginMember);
            AddMenu(Key.F4, "退出会员", LogoutMember);
            AddMenu(Key.F5, "支付", Pay);
            AddMenu(Key.F6, "优惠券", UseVoucher);
            AddMenu(Key.F7, "数量+1", () => ChangeNum(1));
            AddMenu(Key.F8, "数量-1", () => ChangeNum(-1));
            AddMenu(Key.Delete, "删除", DeletePro);
            AddMenu(Key.F9, "清空", ClearOrder);
            // F10 is skipped: WPF reports it as Key.System, so it never reaches the hotkey map.
            AddMenu(Key.F11, "挂单", Hangup);
            AddMenu(Key.F12, "取单", RestoreHangup);
            HotKeyManager.Get().Register(this, mKeyActions);

            mScanGunHelper = new ScanGunHelper();
            mScanGunHelper.SetListener((code, scanGun) => OnScan(code));
            OrderEventBus.Get().Register(this);
        }

        protected override void InitView()
        {
            FullScreen(false);
            icMenu.ItemsSource = mMenus;
            lvPros.ItemsSource = mOrderPros;
            sbSearch.KeyDown += (sender, args) =>
            {
                if (args.Key != Key.Return) return;
                Search(sbSearch.Text);
                args.Handled = true;
            };
            // A touch on the search box brings up the full keyboard, as F2 does; its confirm key
            // searches. The box handles its own mouse-up, so the preview event is used.
            sbSearch.PreviewMouseLeftButtonUp += (sender, args) => ShowSearch();
            FullKeyboard.ActionInput = s => sbSearch.AppendText(s);
            FullKeyboard.ActionFun = s =>
            {
                switch (s)
                {
                    case "退格":
                        if (sbSearch.Text.Length > 0) sbSearch.Text = sbSearch.Text.Substring(0, sbSearch.Text.Length - 1);
                        break;
                    case "确定":
                        Search(sbSearch.Text);
                        FullKeyboard.Visibility = Visibility.Collapsed;
                        break;
                    case "清空":
                        sbSearch.Clear();
                        break;
                }
            };
            RefreshList();
        }

        private void AddMenu(Key key, string name, Action action)
        {
            mKeyActions.Put(key, action);
            mMenus.Add(new MenuItemModel(key, name, ""));
        }

        /// <summary>
        /// A function button runs the same action as its key.
        /// </summary>
        private void OnClickMenu(object sender, RoutedEventArgs e)
        {
            var menu = (MenuItemModel)((FrameworkElement)sender).DataContext;
            mKeyActions.Get(menu.ShortCut)?.Invoke();
            e.Handled = true;
        }

        /// <summary>
        /// Copies the cart into the list and shows the member, item count and amount due.
        /// </summary>
        private void RefreshList()
        {
            var selected = lvPros.SelectedItem;
            mOrderPros.Clear();
            foreach (var pro in OrderManager.Get().GetPros())
            {
                mOrderPros.Add(pro);
            }
            lvPros.SelectedItem = selected;

            Order order = OrderManager.Get().GetOrder();
            tbMember.Text = order.isLogined() ? "会员：" + order.member.name : "";
            tbCount.Text = "共" + order.getProSum().Format3() + "件";
            tbTotal.Text = "应付：" + order.getUnpaidPrice().Format();
            QtUtils.Get().ShowProMenu(order);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);
            // Text typed into the search box is a keyword, not a scan.
            if (sbSearch.IsKeyboardFocusWithin) return;
            // The scanner's text goes to the helper, which hands back each whole code to OnScan.
            mScanGunHelper.Analysis(e);
        }

        private void OnScan(string code)
        {
            ProPool.Get().FindProByCode(code, result =>
            {
                if (result.IsSucceed)
                {
                    AddProduct(result.Data.ProList[0]);
                    return;
                }
                ToastWarning(result.ErrMsg);
                TaskManager.Get().Add2Stack(new VoiceBroadcastTask("未找到商品"), "DEF_QUEUE_TAG", 50);
                OpDetailUtils.Get().SearchProByBarCode(code, true);
            });
        }

        private void AddProduct(Product product)
        {
            OrderManager.Get().addPro(new OrderPro(product));
            RefreshList();
        }

        /// <summary>
        /// 手输条码
        /// </summary>
        private void InputBarcode()
        {
            var dialog = new BaseKeyboardInputDialog(this, 2);
            dialog.SetListener((Product product) => AddProduct(product));
            dialog.ShowDialog();
        }

        private void ShowSearch()
        {
            sbSearch.Focus();
            FullKeyboard.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 关键字搜索: each product found becomes a tile; a click on a tile adds it to the cart.
        /// </summary>
        private void Search(string keyword)
        {
            spSearchResult.Children.Clear();
            if (keyword.IsEmpty()) return;
            OpDetailUtils.Get().SearchProByBarCode(keyword, false);
            TaskManager.Get().Enqueue(new SearchProByKeywordTask(keyword), result =>
            {
                if (!result.IsSucceed) return;
                foreach (var product in result.Data.ProList)
                {
                    var prop = new PropControl { DataContext = product };
                    util.ViewOnClick.OnClickDown(prop, delegate (object sender, MouseButtonEventArgs args)
                    {
                        AddProduct(product);
                        args.Handled = true;
                    });
                    spSearchResult.Children.Add(prop);
                }
            });
        }

        /// <summary>
        /// Runs the action at once, or after the authorisation password when the shop has set one.
        /// </summary>
        private void Authorize(Action action)
        {
            if (ShopConfigUtils.get().EditShoppingCartPsw().IsEmpty())
            {
                action();
                return;
            }
            var dialog = new BaseKeyboardInputDialog(this, 3);
            dialog.SetListener(action);
            dialog.ShowDialog();
        }

        private OrderPro SelectedPro()
        {
            var pro = lvPros.SelectedItem as OrderPro;
            if (pro == null) ToastWarning("请先选择商品");
            return pro;
        }

        private void ChangeNum(int step)
        {
            var pro = SelectedPro();
            if (pro == null) return;
            if (pro.Num + step < 1)
            {
                ToastWarning("数量不能小于1");
                return;
            }
            Authorize(() =>
            {
                OrderManager.Get().SetNum(pro, pro.Num + step);
                RefreshList();
            });
        }

        private void DeletePro()
        {
            var pro = SelectedPro();
            if (pro == null) return;
            Authorize(() =>
            {
                OrderManager.Get().DelPro(pro);
                RefreshList();
            });
        }

        private void ClearOrder()
        {
            Order order = OrderManager.Get().GetOrder();
            if (order.pro_list.Count == 0) return;
            Authorize(() =>
            {
                OrderEventBus.Get().NotifyForManualClear(order);
                Reporter.Get().ClearOrder(order);
                OrderManager.Get().clear();
                RefreshList();
            });
        }

        private void UseVoucher()
        {
            var dialog = new BaseKeyboardInputDialog(this, 0);
            dialog.SetListener((PayMethod payMethod) =>
            {
                OrderManager.Get().addPay(payMethod);
                RefreshList();
            });
            dialog.ShowDialog();
        }

        private void LoginMember()
        {
            var dialog = new BaseKeyboardInputDialog(this, 1);
            dialog.SetListener((Member member) =>
            {
                OrderManager.Get().GetOrder().loginMember(member);
                ToastSuccess("会员: " + member.vip_no + " 已登录");
                RefreshList();
            });
            dialog.ShowDialog();
        }

        private void LogoutMember()
        {
            Order order = OrderManager.Get().GetOrder();
            if (!order.isLogined()) return;
            order.LogoutMember();
            RefreshList();
        }

        /// <summary>
        /// 挂单: holds the cart and empties it.
        /// </summary>
        private void Hangup()
        {
            if (!HangupOrderManager.Get().Hangup())
            {
                ToastWarning("购物车为空或挂单已满");
                return;
            }
            ToastSuccess("已挂单");
            RefreshList();
        }

        /// <summary>
        /// 取单: brings back the order held last, into an empty cart only.
        /// </summary>
        private void RestoreHangup()
        {
            if (OrderManager.Get().GetPros().Count > 0)
            {
                ToastWarning("请先结算或挂起当前订单");
                return;
            }
            var held = HangupOrderManager.Get().GetList().LastOrDefault();
            if (held == null)
            {
                ToastWarning("没有挂单");
                return;
            }
            HangupOrderManager.Get().Restore(held.hang_up_id);
            ToastSuccess("已取回" + held.hangup_no);
            RefreshList();
        }

        private void Pay()
        {
            if (OrderManager.Get().GetPros().Count == 0)
            {
                ToastWarning("购物车为空");
                return;
            }
            OpEventBus.Get().NotifyOpenPayDialog();
            new ShowPayMethodDialog(this).ShowDialog();
            RefreshList();
        }

        /// <summary>
        /// Leaving the selling screen takes the staff password, then goes back to the start screen.
        /// </summary>
        protected override bool OnEscKeyDown()
        {
            bool verified = false;
            var dialog = new InputPswDialog();
            dialog.SetTitle("请输入员工密码", "退出");
            dialog.SetListener(ok => verified = ok);
            dialog.ShowDialog();
            if (!verified) return true;
            new PrepareWindow().Show();
            Close();
            return true;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // The static list would otherwise keep this closed window's list view alive.
            lvPros.ItemsSource = null;
            mScanGunHelper.Cancel();
            OrderEventBus.Get().UnRegister(this);
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // Growl toasts go to this window's panel only while it is active.
            HandyControl.Controls.Growl.SetGrowlParent(GrowlPanel, true);
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            HandyControl.Controls.Growl.SetGrowlParent(GrowlPanel, false);
        }

        // The order events only refresh the list; they may come from a worker thread.
        public void OnMemberLogin(Member member) => RunOnUiThread(RefreshList);
        public void OnMemberLogout(Member member) => RunOnUiThread(RefreshList);
        public void OnAddedPro(OrderPro pro) => RunOnUiThread(RefreshList);
        public void OnDelPro(OrderPro pro) => RunOnUiThread(RefreshList);
        public void OnEditPro(OrderPro pro) => RunOnUiThread(RefreshList);
        public void OnAddPayMethod(PayMethod payMethod) => RunOnUiThread(RefreshList);
        public void OnOrderDataChanged() => RunOnUiThread(RefreshList);
        public void OnPreFinish(Order order) => RunOnUiThread(RefreshList);
        public void OnFinish(Order order) => RunOnUiThread(RefreshList);
        public void OnClear(Order order) => RunOnUiThread(RefreshList);
        public void OnManualClear(Order order) => RunOnUiThread(RefreshList);
        public void OnPayError(PayMethod payMethod, string msg) => RunOnUiThread(RefreshList);

        public void OnUnregister(OrderEventWatcher watcher)
        {
        }
    }
}
