/*
 * Writes ticket data to a parallel port through LPTControls. Failures are reported by throwing,
 * not by returning false.
 */
using weltator.global;
using weltator.util;
using System.Threading;
using System;

namespace weltator.hardware.printer.writer
{
    
    public class LptPrinterWriter : PrinterWriter
    {
        private string port;
        public LptPrinterWriter(string port)
        {
            this.port = port;
        }
        public bool Write(string formatText)
        {
            return Write(Global.TICKET_ENCODING.GetBytes(formatText));
        }

        /// <summary>
        /// After a failed first write, the port is closed, reopened and written up to 4 more times,
        /// waiting 100 ms after each failed retry. An open failure or a final write failure throws.
        /// The finally block always closes the last controls instance and logs any close error
        /// instead of throwing it, and reaching the return means the write succeeded.
        /// </summary>
        public bool Write(byte[] bytes)
        {
            var lptControls = new LPTControls(port);
            try
            {
                if (lptControls.Open())
                {
                    var num = 0;
                    var flag = lptControls.Write(bytes);
                    while (!flag && num <= 3)
                    {
                        lptControls.Close();
                        lptControls = new LPTControls(port);
                        lptControls.Open();
                        flag = lptControls.Write(bytes);
                        if (!flag) Thread.Sleep(100);

                        num++;
                    }

                    if (!flag) throw new Exception(" 打印失败，端口：" + port);
                }
                else
                {
                    throw new Exception(" 开启端口失败：" + port);
                }
            }
            finally
            {
                try
                {
                    lptControls.Close();
                }
                catch (Exception e)
                {
                    LogHelper.Error(e, "LtpCloseExp");
                }
            }

            return true;
        }
    }
}
