/*
 * Row shape for a stored hung-up order: an integer id, the staff number, and the order kept as
 * JSON text in content_json.
 */
namespace weltator.module.order.model.hanguporder
{
    /// <summary>
    /// 挂单订单表结构模型
    /// </summary>
    public class HangupOrderTableModel
    {
        public int id { get; set; }
        public string staff_no { get; set; }
        public string content_json { get; set; }

        public HangupOrderTableModel(string staff_no, string content_json)
        {
            this.staff_no = staff_no;
            this.content_json = content_json;
        }

        public HangupOrderTableModel()
        {
        }
    }
}
