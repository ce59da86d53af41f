using System.Text;
using weltator.module.order.model;

namespace weltator.@global
{
    public static class Global
    {
        /// <summary>
        /// Set by the login window when the staff logged in offline.
        /// </summary>
        public static bool sOfflineMode;

        /// <summary>
        /// 最近订单用于订单提示
        /// </summary>
        public static volatile LastOrderModel sLastOrderModel;

        /// <summary>
        /// The receipt printer's encoding; widths are counted in its bytes.
        /// </summary>
        public static readonly Encoding TICKET_ENCODING = Encoding.GetEncoding("GBK");
    }
}
