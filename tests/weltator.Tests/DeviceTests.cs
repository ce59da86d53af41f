using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using weltator.dorvovik;
using weltator.dorvovik.api;
using weltator.@global;
using weltator.hardware.osd;
using weltator.hardware.printer;
using weltator.hardware.printer.model;
using weltator.hardware.printer.util;
using weltator.hardware.printer.writer;
using weltator.module.database.dbhelper;
using weltator.module.order.@event;
using weltator.module.order.model;
using weltator.module.promotion.promotionactivity;
using weltator.module.runnable.task;
using weltator.module.setting;
using weltator.module.shop;
using weltator.module.shop.model;
using weltator.util;
using Xunit;

namespace weltator.Tests
{
    /// <summary>
    /// The devices through the program's own code against the stand-ins of stubs/native,
    /// stubs/System.Speech and stubs/System.Management, which write into the working directory.
    /// </summary>
    public class DeviceTests : IDisposable
    {
        [Fact]
        public void AnOrdersReceiptIsPrintedOnTheQueueTheDeviceSettingsName()
        {
            var manager = CartEnv.Open(CartEnv.Pro("A", "10"), CartEnv.Pro("B", "2.5"));
            ShopConfigUtils.get().saveShop(new Shop { id = "1", name = "一号店" });
            ShopConfigUtils.get().SaveShopConfigList(new ShopConfigList { order_ticket_with_order_qrcode = "是" });
            GlobalSetting.SetEmpty();
            GlobalSetting.Get().DeviceSetting.UsbPrinterName = "POS80";
            GlobalSetting.Get().DeviceSetting.PrintSpe = "80mm";
            File.Delete("POS80.prn");
            CartEnv.Scan("69A");
            CartEnv.Scan("69B");
            manager.addPay(new PayMethod("现金支付", 12.5f));

            PrintManager.Get().PrintOrderTicket(manager.GetOrder().copy());

            WaitFor("POS80.prn", text => text.Contains("\x1DVA"));
            var ticket = Global.TICKET_ENCODING.GetString(File.ReadAllBytes("POS80.prn"));
            Assert.StartsWith("\x1B@", ticket);
            foreach (var text in new[] { "一号店", "1.商品A", "2.商品B", "实价合计：", "12.50", "现金支付:12.50", "电子账单二维码" })
                Assert.Contains(text, ticket);
            // The QR code as 24-dot bands, line spacing back to the default after it, then the cut.
            var qr = ticket.IndexOf("\x1B*\x21", StringComparison.Ordinal);
            Assert.True(qr > ticket.IndexOf("现金支付", StringComparison.Ordinal));
            Assert.True(ticket.IndexOf("\x1B\x32", qr, StringComparison.Ordinal) > qr);
            Assert.EndsWith("\x1DVA\0\x1D!\0", ticket);
        }

        [Fact]
        public void ACodeRowPrintsItsOwnKindOfCodeWithItsOwnReadableLine()
        {
            var printer = new Printer { spe = "80mm" };
            string Job(bool custom, params string[] row)
            {
                var rows = new List<string[]> { row };
                var job = custom ? PrintDataConverter.get().ConvertCustom(rows, printer) : PrintDataConverter.get().Convert(rows, printer);
                return Encoding.GetEncoding("ISO-8859-1").GetString(job);
            }

            // A QR code is 250 dots wide, a barcode 300 (ESC * 33, then the width low byte first).
            Assert.Contains("\x1B*\x21\xFA\0", Job(false, "TAG_QRCODE", "20240517", ""));
            Assert.Contains("\x1B*\x21\x2C\x01", Job(true, "BAR_CODE", "20240517", "True", "MIN"));
            var plain = Job(false, "TAG_BARCODE", "20240517", "False");
            Assert.Contains("\x1B*\x21\x2C\x01", plain);
            // The readable line under the bars follows each row's flag.
            Assert.NotEqual(plain, Job(false, "TAG_BARCODE", "20240517", "True"));
        }

        [Fact]
        public void AFailedParallelPortWriteIsRetriedOnTheReopenedPort()
        {
            // A port that takes no bytes: lpt1.prn, where the stand-in writes the port, is the full device.
            File.Delete("lpt1.prn");
            Process.Start("ln", "-s /dev/full lpt1.prn").WaitForExit();
            try
            {
                var e = Assert.Throws<Exception>(() => new LptPrinterWriter("lpt1").Write("x"));
                Assert.Equal(" 打印失败，端口：lpt1", e.Message);
            }
            finally
            {
                File.Delete("lpt1.prn");
            }
        }

        [Fact]
        public void ATextWiderThanItsColumnIsCutToTheColumn()
        {
            // 4 bytes a line: the first column gets 1 byte, too few for the two dots.
            var line = new TextFormatUtil(4).addLineElement("合计", 1).addLineElement("12.00", 3).endLine();
            Assert.Equal(" 1.." + Environment.NewLine, line);
        }

        [Fact]
        public void TheCustomerDisplayFollowsTheCart()
        {
            File.Delete("djosd.log");
            var manager = CartEnv.Open(CartEnv.Pro("A", "3"), CartEnv.Pro("B", "2"));
            ShopConfigUtils.get().saveShop(new Shop { id = "1", name = "一号店" });
            // What LoginTask does with the cash_ip of the shop's config.
            OsdManager.Get().setIP("127.0.0.1");
            OsdManager.Get().init("127.0.0.1");
            OsdManager.Get().setLineNum(16);
            OsdContentMarker.Get().RegisterEventWatcher();
            WaitFor("djosd.log", log => log.Contains("lines 16"));

            var a = CartEnv.Scan("69A");
            Shown(shown => shown.Contains("商品A/69A") && shown.Contains("合计:3.00"));
            manager.SetNum(a, 2);
            Shown(shown => shown.Contains("商品A/69A") && shown.Contains("合计:6.00"));
            // A scanned line shows at its promotion's price.
            var discount = CartEnv.Activity("打折促销");
            discount.pro_result = new List<PromotionPro> { new PromotionPro { proid = "B", discount = "0.5" } };
            CartEnv.Promote(discount);
            CartEnv.Scan("69B");
            Shown(shown => shown.Contains("商品B/69B") && shown.Contains("合计:7.00"));
            manager.DelPro(a);
            Shown(shown => !shown.Contains("商品A") && shown.Contains("合计:1.00"));
            manager.addPay(new PayMethod("现金支付", 1));
            OrderEventBus.Get().NotifyForOrderFinish(manager.GetOrder().copy());
            Shown(shown => shown.Contains("实收:1.00") && shown.Contains("现金支付:1.00"));
            // Each redraw clears the display first, with the device serial number as the code.
            Assert.Contains("clear 127.0.0.1:6605 " + DeviceUtils.getSN(), File.ReadAllText("djosd.log"));
        }

        [Fact]
        public void TheCustomerDisplayReportsAClearAndShowsTheCashDrawerWithNobodyLoggedIn()
        {
            File.Delete("djosd.log");
            TestEnv.NewShop();
            ShopConfigUtils.get().saveShop(new Shop { id = "1", name = "一号店" });
            OsdManager.Get().setIP("127.0.0.1");

            var cleared = new List<Result>();
            OsdManager.Get().GetOsd().clearContent(cleared.Add);
            WaitFor("djosd.log", log => cleared.Count > 0);
            Assert.Equal(Result.OK, Assert.Single(cleared));
            OsdContentMarker.Get().OpenCash(true);
            Shown(shown => shown.StartsWith("手动开钱箱 收银员:"));
        }

        [Fact]
        public void TheCustomerScreenSdkStartsAndIsHandedTheBasketAndTheTradeResult()
        {
            File.Delete("dorvovik.log");
            var manager = CartEnv.Open(CartEnv.Pro("A", "10"));
            ShopConfigUtils.get().saveShop(new Shop { id = "1", name = "一号店" });

            // Init runs on a task stack; a successful init then asks for the biz tid.
            QtUtils.Get().Init();
            WaitFor("dorvovik.log", log => QtUtils.Get().GetBizTid() != "");
            Assert.True(QtUtils.Enable());

            CartEnv.Scan("69A");
            var order = manager.GetOrder();
            QtUtils.Get().reportTradeCall(order, "刷码支付");
            manager.addPay(PayMethod.newCleanFractionPaymethod(0.5f), new PayMethod("现金支付", 9.5f));
            QtUtils.Get().ShowProMenu(order);
            QtUtils.Get().reportTradeSuc(order);

            var calls = File.ReadAllLines("dorvovik.log");
            Assert.StartsWith("init " + QtUtils.appId, calls[0]);
            var sku = calls.Single(call => call.Contains("\"page\":\"sku\""));
            Assert.Contains("商品A", sku);
            Assert.Contains("actualAmount\\\":\\\"9.50", sku);
            var result = calls.Last(call => call.Contains("\"page\":\"payResult\""));
            Assert.Contains("payStatus\\\":0", result);
            Assert.Contains("discountList", result);
            Assert.Contains("抹零", result);
        }

        [Fact]
        public void TheCustomerScreenSdkLoadsTheDependenciesForTheProcesssWidthOrNone()
        {
            var api = Path.GetFullPath("extend/dorvovik/ant-dorvovik/bpaas_api.dll");
            var depends = "extend/dorvovik/sysOSLibs/" + (IntPtr.Size == 8 ? "x64" : "x86");
            var code = 0;
            DorvovikInvoke.CallbackResponse finished = (c, subCode, msg, result) => code = c;
            // A dependency library of the process's width is loaded before the API library (what QtUtils.Init does).
            Directory.CreateDirectory(depends);
            File.Copy("extend/osd/djosd.dll", depends + "/dep.dll", true);
            DorvovikInvoke.SetAPIPathFile(api);
            DorvovikInvoke.DorvovikInit(QtUtils.appId, "1", "{}", null, finished);
            Assert.Equal(1000, code);
            Assert.Contains("/" + depends + "/dep.dll", File.ReadAllText("/proc/self/maps"));

            // With no dependency folder the API library is loaded all the same.
            Directory.Delete(depends, true);
            code = 0;
            DorvovikInvoke.SetAPIPathFile(api);
            DorvovikInvoke.DorvovikInit(QtUtils.appId, "1", "{}", null, finished);
            Assert.Equal(1000, code);
        }

        [Fact]
        public void VoiceBroadcastSpeaksTheText()
        {
            File.Delete("voice.txt");
            var result = new VoiceBroadcastTask("支付完成,请带好您的物品").Exec();
            Assert.True(result.IsSucceed, result.ErrMsg);
            Assert.Equal("支付完成,请带好您的物品\n", File.ReadAllText("voice.txt"));
        }

        [Fact]
        public void TheDeviceSerialNumberTagsTheOpLogs()
        {
            CartEnv.Open();
            ShopConfigUtils.get().SaveShopConfigList(new ShopConfigList { able_operate_log = "收银日志" });
            var sn = DeviceUtils.getSN();
            Assert.Matches("^WDS[0-9A-F]{12}$", sn);

            Reporter.Get().Put("1", "扫码");
            var logs = DaoManager.Get().OpLogDao().Query();
            for (var i = 0; i < 100 && logs.Count == 0; i++, Thread.Sleep(50)) logs = DaoManager.Get().OpLogDao().Query();
            Assert.Equal(sn, Assert.Single(logs).device_sn);
        }

        public void Dispose()
        {
            // A display left enabled would follow the next test's cart.
            OsdManager.Get().SetEmpty();
        }

        /// <summary>
        /// Waits until the display was last told to show what <paramref name="done"/> looks for.
        /// </summary>
        private static void Shown(Func<string, bool> done)
        {
            var shown = "";
            WaitFor("djosd.log", log =>
            {
                var lines = log.Split('\n');
                var set = Array.FindLastIndex(lines, line => line.StartsWith("set "));
                shown = set >= 0 && set + 1 < lines.Length ? lines[set + 1] : "";
                return done(shown);
            });
            Assert.True(done(shown), shown);
        }

        /// <summary>
        /// Waits up to 5 s for a stand-in's file to hold what <paramref name="done"/> looks for.
        /// </summary>
        private static string WaitFor(string file, Func<string, bool> done)
        {
            var text = "";
            for (var i = 0; i < 100; i++, Thread.Sleep(50))
            {
                text = File.Exists(file) ? File.ReadAllText(file, Encoding.UTF8) : "";
                if (done(text)) break;
            }
            return text;
        }
    }
}
