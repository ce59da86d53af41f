/*
 * Prints one order's ticket on every configured printer, formatting it per printer and sending the
 * bytes through a writer chosen by printer type. Succeed stays true only when every printer wrote
 * successfully; a failing printer is reported in a toast and the log, and the remaining printers
 * are still tried.
 */
namespace weltator.module.runnable.task 

{
    using module.order.model;
    using System;
    using hardware.printer;
    using hardware.printer.model;
    using hardware.printer.util;
    using hardware.printer.writer;
    using weltator.module.runnable.task.result;
    using weltator.module.setting;
    using weltator.util;
    using weltator.view;

    public class PrintTicketByOrderTask : PrintTask {
        public Order mOrder;
        public PrintTicketByOrderTask(Order mOrder) {
            this.mOrder = mOrder;
        }

        protected override PrintTaskResult Go() {
            var printerList = GetPrinterList();
            var result = new PrintTaskResult() {Succeed = true};
            foreach (var printer in printerList) {
                var fmt = TicketFormatV2.Format(mOrder, printer);
                var buffer = PrintDataConverter.get().Convert(fmt, printer);
                PrinterWriter printerWriter = null;
                // Only the "usb打印机" type gets a writer, named by the USB printer set in the device
                // settings; every other type leaves the writer null and fails below.
                switch (printer.type) {
                    case "usb打印机":
                        var printerName = GlobalSetting.Get().DeviceSetting.UsbPrinterName;
                        printerWriter = new UsbPrinterWriter(printerName);
                        break;
                    case "并口打印机":
                        break;
                    case "网络打印机":
                        break;
                }

                try {
                    if (printerWriter == null) {
                        throw new Exception($"不支持的打印机类型：{printer.type}");
                    }
                    // &= keeps an earlier failure: writes returning true, false, true end as
                    // false.
                    result.Succeed &= printerWriter.Write(buffer);
                } catch (Exception e) {
                    PrintErr(e.Message);
                    LogHelper.Warn("打印失败：" + e.Message);
                    result.Succeed = false;
                }
            }
            return result;
        }

        /// <summary>
        /// The toast is posted through RunOnUIThread rather than shown from the task directly.
        /// </summary>
        private void PrintErr(string msg) {
            RunOnUIThread(() => { Toast.Warning(msg); });
        }
    }
}
