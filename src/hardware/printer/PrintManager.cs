/*
 * Single, lazily created access point for printer work: it hands out the printer DAO from
 * DaoManager and queues order tickets as tasks with TaskManager.
 */
using weltator.@global;
using weltator.hardware.printer.model;
using weltator.module.database.dbhelper;
using weltator.module.database.tablemodel;
using weltator.module.order.model;
using weltator.module.runnable;
using weltator.module.runnable.task;
using weltator.util;
using Debug = System.Diagnostics.Debug;

namespace weltator.hardware.printer
{
    public class PrintManager
    {
        private static PrintManager sInstance;

        private PrintManager()
        {
            
        }

        public static PrintManager Get()
        {
            return sInstance ?? (sInstance = new PrintManager());
        }

        public PrinterDao Dao()
        {
            return DaoManager.Get().PrinterDao();
        }

        /// <summary>
        /// A PrintTicketByOrderTask is added to the task manager under the "lpt" key with 50 as the
        /// last argument, rather than printed here.
        /// </summary>
        public void PrintOrderTicket(Order order)
        {
            TaskManager.Get().Add2Stack(new PrintTicketByOrderTask(order),"lpt",50);
        }
    }
}
