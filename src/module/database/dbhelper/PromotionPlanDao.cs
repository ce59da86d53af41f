/*
 * Persists promotion plans in the promotion_plan table with each content string Base64-encoded.
 * Writers either append rows with Insert or replace the table contents with one model through
 * Update. Query returns every row as a model with its id and its decoded content.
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
    public class PromotionPlanDao : BaseDbHelper<PromotionPlanTableModel>
    {
        public override string TableName()
        {
            return "promotion_plan";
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
        /// Null is ignored. Otherwise DeleteAll is called before Insert, so the new plan is written
        /// after the old rows are cleared, with a fresh id.
        /// </summary>
        public void Update(PromotionPlanTableModel model)
        {
            if (model == null) return;
            DeleteAll();
            Insert(model);
        }

        public override void Insert(params PromotionPlanTableModel[] content)
        {
            var conn = GetConn();
            SQLiteCommand command = new SQLiteCommand(conn);
            // Each model's content becomes one row; the model's own id is not written, so SQLite
            // assigns the next autoincrement value.
            foreach (var c in content)
            {
                var element = Base64Utils.encode(c.content);
                command.CommandText = "INSERT INTO  " + TableName() + " (content)  VALUES('" + element + "')";
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// List form of Insert; an empty list runs no statements.
        /// </summary>
        public override void Insert(List<PromotionPlanTableModel> list)
        {
            Insert(list.ToArray());
        }

        public List<PromotionPlanTableModel> Query()
        {
            SQLiteConnection conn = GetConn();

            List<PromotionPlanTableModel> list = new List<PromotionPlanTableModel>();

            var s = "select * from " + TableName();

            Debug.WriteLine(s);
            SQLiteCommand command = new SQLiteCommand(s, conn);
            // Rows are read by position: index 0 is the integer id and index 1 the encoded
            // content, matching the table definition. Content is decoded before the model is
            // added.
            using (SQLiteDataReader sr = command.ExecuteReader())
            {
                while (sr.Read()) 
                {
                    var model = new PromotionPlanTableModel();
                    model.id = sr.GetInt32(0);
                    model.content = sr.GetString(1);
                    model.content = Base64Utils.decode(model.content);
                    Debug.WriteLine("活动方案：" + model.id + "   " + model.content);
                    list.Add(model);
                }
            }

            return list;
        }
    }
}
