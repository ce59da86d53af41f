/*
 * Saves shopping cart items per staff number in the shopping_cart_pro table, with each
 * content_json value Base64-encoded. Writers add rows for a staff number, or replace that number's
 * rows with one JSON list through UpdateByStaffNo. Readers get decoded strings, either for all
 * staff or for one staff number.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Text;
using weltator.module.order.model;
using weltator.util;
using Debug = System.Diagnostics.Debug;

namespace weltator.module.database.dbhelper
{
    public class ShoppingCartProDao : BaseDbHelper<string>
    {
        public override string TableName()
        {
            return "shopping_cart_pro";
        }

        public override void CreateTableIfNoExists()
        {
            SQLiteConnection conn = GetConn();

            String createSql = "CREATE TABLE IF NOT EXISTS " + TableName()
                       + "(id integer  primary key autoincrement,staff_no text, content_json text);";
            var command = new SQLiteCommand(createSql, conn);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Passes straight to the base class insert and supplies no staff number of its own.
        /// </summary>
        public override void Insert(params string[] content)
        {
            base.Insert(content);
        }

        /// <summary>
        /// Returns the decoded content_json of every row, whatever its staff number.
        /// </summary>
        public List<string> QueryAll()
        {
            SQLiteConnection conn = GetConn();

            List<string> list = new List<string>();

            var s = "select content_json from " + TableName();

            Debug.WriteLine(s);
            SQLiteCommand command = new SQLiteCommand(s, conn);
            using (SQLiteDataReader sr = command.ExecuteReader()) {
                while (sr.Read())
                {
                    var str = sr.GetString(0);
                    list.Add(Base64Utils.decode(str));
                }
            }
            return list;
        }

        public List<string> QueryByStaffNo(string staffNo)
        {
            // A null or empty staff number returns null rather than an empty list, so callers must
            // check for null.
            if (string.IsNullOrEmpty(staffNo)) return null;

            SQLiteConnection conn = GetConn();

            List<string> list = new List<string>();

            var s = "select * from " + TableName() + " where staff_no = @staffNo";

            Debug.WriteLine(s);

            SQLiteCommand command = new SQLiteCommand(s, conn);
            command.Parameters.AddWithValue("@staffNo", staffNo);
            using (SQLiteDataReader sr = command.ExecuteReader())
            {
                // select * returns id, staff_no and content_json in table order; the FieldCount
                // check makes sure index 2 exists before it is read.
                var n = sr.FieldCount;
                while (sr.Read())
                {
                    if (n > 2) {
                        var str = sr.GetString(2);
                        list.Add(Base64Utils.decode(str));
                    }
                }
            }

            return list;
        }

        public void InsertByStaffNo(string staffNo, params string[] content)
        {
            var conn = GetConn();
            SQLiteCommand command = new SQLiteCommand(conn);
            // Every string gets its own row with the same staff number; the parameters are cleared
            // each time because the command is reused.
            foreach (var c in content)
            {
                var element = Base64Utils.encode(c);
                command.CommandText = "INSERT INTO  " + TableName() + " (staff_no,content_json)  VALUES(@staffNo,'" + element + "')";
                command.Parameters.Clear();
                command.Parameters.AddWithValue("@staffNo", staffNo);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Removes all rows for each given staff number, one DELETE per number; a number with no
        /// rows changes nothing.
        /// </summary>
        public void DeleteByStaffNo(params string[] staffNo)
        {
            var conn = GetConn();
            foreach (var s in staffNo)
            {
                SQLiteCommand command = new SQLiteCommand(conn);
                command.CommandText = "DELETE FROM  " + TableName() + " WHERE staff_no = @staffNo";
                command.Parameters.AddWithValue("@staffNo", s);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// A null list does nothing. Otherwise the staff number's rows are deleted and the whole
        /// list is saved as one JSON row, so QueryByStaffNo then returns one string, for example a
        /// JSON array of two items for two OrderPro entries.
        /// </summary>
        public void UpdateByStaffNo(string staffNo, List<OrderPro> pros)
        {
            if (pros == null) return;
            DeleteByStaffNo(staffNo);
            var element = JsonUtils.toJson(pros);
            InsertByStaffNo(staffNo, element);
        }
    }
}
