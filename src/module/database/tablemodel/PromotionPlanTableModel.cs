/*
 * Row holder for a promotion plan record, pairing an id with content text that the one-argument
 * constructor sets.
 */
namespace weltator.module.database.tablemodel
{
    public class PromotionPlanTableModel
    {
        public PromotionPlanTableModel(string data)
        {
            this.content = data;
        }
        public PromotionPlanTableModel()
        {
        }
        public int id { get; set; }

        public string content { get; set; }


    }
}
