/*
 * Base for print jobs: supplies the printer table accessor, the printers to print to, and a way to
 * show a print error as a warning toast on the UI thread.
 */
using System.Collections.Generic;

using weltator.hardware.printer.model;
using weltator.module.database.dbhelper;
using weltator.view;
using weltator.util;

namespace weltator.module.runnable.task.result
{
    public abstract class PrintTask : BaseTask<PrintTaskResult>
    {
        public bool Save2Local = true;

        public PrinterDao Dao()
        {
            return DaoManager.Get().PrinterDao();
        }

        protected List<Printer> GetPrinterList()
        {
            // The list is built from the inner printer alone, so it holds one entry.
            List<Printer> list = new List<Printer> { Printer.getInnerPrinter() };
            if (list.Count != 0) return list;

            LogHelper.Warn("打印机查询结果为空，使用默认打印机");
            list.Add(Printer.getInnerPrinter());
            return list;
        }

        protected void PrintErr(string msg)
        {
            RunOnUIThread(() =>
            {
                Toast.Warning(msg);
            });
        }
    }
}
