/*
 * Stores promotion activity content Base64-encoded in the promotion_activity table. Update swaps
 * the table contents for one model by calling DeleteAll first. Insert encodes each model's content
 * into its own row, and Query decodes rows back into PromotionPlanTableModel objects that carry
 * the row id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Text;
using weltator.module.database.tablemodel;
using weltator.util;
using Debug = System.Diagnostics.Debug;

namespace weltator.module.database.dbhelper
{
    public class PromotionActivityDao : BaseDbHelper<PromotionActivityTableModel>
    {
        public override string TableName()
        {
            return "promotion_activity";
        }

        public override void CreateTableIfNoExists()
        {
            SQLiteConnection conn = GetConn();

            String createSql = "CREATE TABLE IF NOT EXISTS " + TableName()
                                                     + "(id integer  primary key autoincrement,content text);";
            var command = new SQLiteCommand(createSql, conn);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// A null model leaves the existing rows untouched; otherwise DeleteAll runs first, and
        /// Insert then adds this single model as a new row.
        /// </summary>
        public void Update(PromotionActivityTableModel model)
        {
            if (model == null) return;
            DeleteAll();
            Insert(model);
        }

        public override void Insert(params PromotionActivityTableModel[] content)
        {
            var conn = GetConn();
            SQLiteCommand command = new SQLiteCommand(conn);
            // Only the content field is stored; any id on the model is not written, and SQLite
            // assigns a new autoincrement id.
            foreach (var c in content)
            {
                var element = Base64Utils.encode(c.content);
                command.CommandText = "INSERT INTO  " + TableName() + " (content)  VALUES('" + element + "')";
                command.ExecuteNonQuery();
            }
        }

        public override void Insert(List<PromotionActivityTableModel> list)
        {
            Insert(list.ToArray());
        }

        /// <summary>
        /// Returns models of type PromotionPlanTableModel, filled from this table's rows.
        /// </summary>
        public List<PromotionPlanTableModel> Query()
        {
            SQLiteConnection conn = GetConn();

            List<PromotionPlanTableModel> list = new List<PromotionPlanTableModel>();

            var s = "select * from " + TableName();

            Debug.WriteLine(s);
            SQLiteCommand command = new SQLiteCommand(s, conn);
            using (SQLiteDataReader sr = command.ExecuteReader()) {
                while (sr.Read())
                {
                    // select * yields the columns in CREATE TABLE order, so index 0 is id and
                    // index 1 is the encoded content.
                    var model = new PromotionPlanTableModel {id = sr.GetInt32(0), content = sr.GetString(1)};
                    model.content = Base64Utils.decode(model.content);

                    Debug.WriteLine("活动方案：" + model.id + "   " + model.content);
                    list.Add(model);
                }
            }

            return list;
        }
    }
}
