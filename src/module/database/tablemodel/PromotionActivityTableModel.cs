/*
 * Row holder for a promotion activity record: an id and a content string, which the one-argument
 * constructor sets.
 */
using weltator.util;

namespace weltator.module.database.tablemodel
{
    public class PromotionActivityTableModel
    {
        public PromotionActivityTableModel(string data)
        {
            this.content = data;
        }

        public PromotionActivityTableModel()
        {
           
        }

        public int id { get; set; }

        public string content { get; set; }


    }
}
