/*
 * Stores held orders per staff member in the hangup_order table, one JSON text per row.
 * UpdateByStaffNo is the write path: it deletes every row for the staff number, then inserts one
 * new row holding the serialized order map. QueryByStaffNo reads the rows back by column position
 * without parsing the JSON. Null staff numbers and contents are written as empty strings.
 */
using weltator.module.order.model.hanguporder;
using weltator.util;
using System.Data.SQLite;
using System.Linq;

namespace weltator.module.database.dbhelper
{
    public class HangupOrderDao : BaseDbHelper<HangupOrderTableModel>
    {

        public override string TableName()
        {
            return "hangup_order";
        }

        public override void CreateTableIfNoExists()
        {
            var conn = GetConn();
            // The column order id, staff_no, content_json is what QueryByStaffNo's ordinal reads
            // 0, 1 and 2 rely on, since it selects with *.
            var createSql = "CREATE TABLE IF NOT EXISTS " + TableName() + "(id integer  primary key autoincrement,staff_no text, content_json text);";
            var command = new SQLiteCommand(createSql, conn);
            command.ExecuteNonQuery();
        }

        public System.Collections.Generic.List<HangupOrderTableModel> QueryByStaffNo(string staffNo)
        {
            // Returns null, not an empty list, for a null or empty staff number; a valid number
            // with no rows gives an empty list.
            if (string.IsNullOrEmpty(staffNo)) return null;
            var conn = GetConn();
            System.Collections.Generic.List<HangupOrderTableModel> kList = new System.Collections.Generic.List<HangupOrderTableModel>();
            string sql = "select * from " + this.TableName() + " where staff_no = @staff_no";
            SQLiteCommand command = new SQLiteCommand(sql, conn);
            command.Parameters.AddWithValue("@staff_no", staffNo);
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    HangupOrderTableModel dbModel = new HangupOrderTableModel();
                    dbModel.id = reader.GetInt32(0);
                    dbModel.staff_no = reader.GetString(1);
                    dbModel.content_json = reader.GetString(2);
                    kList.Add(dbModel);
                }
            }
            return kList;
        }

        public override void Insert(params HangupOrderTableModel[] content)
        {
            var conn = GetConn();
            // One command is reused for every item; clearing the parameters on each pass keeps
            // each INSERT bound to only that row's two values.
            var command = new SQLiteCommand(conn);
            foreach (var c in content)
            {
                command.CommandText = "INSERT INTO  " + TableName()
                                              + " (staff_no,content_json)  VALUES(@staff_no,@content_json)";
                command.Parameters.Clear();
                command.Parameters.AddWithValue("@staff_no", c.staff_no ?? "");
                command.Parameters.AddWithValue("@content_json", c.content_json ?? "");
                command.ExecuteNonQuery();
            }
        }

        public override void Insert(System.Collections.Generic.List<HangupOrderTableModel> list)
        {
            // Goes straight to the array overload, which does the row writes.
            Insert(list.ToArray());
        }

       public void DeleteByStaffNo(params string[] staffNo)
        {
            SQLiteConnection conn = GetConn();
            foreach (var no in staffNo)
            {
                SQLiteCommand command = new SQLiteCommand(conn) {
                    CommandText = "DELETE FROM  " + TableName() + " WHERE staff_no = @staff_no"
                };
                // A null entry becomes "", which matches rows inserted with a null staff_no, since
                // Insert also stores null as "".
                command.Parameters.AddWithValue("@staff_no", no ?? "");
                command.ExecuteNonQuery();
            }
        }

        public void UpdateByStaffNo(string staffNo, Map<string, HangupOrder> hangupOrders)
        {
            if (hangupOrders == null) return;
            // Deleting first leaves exactly one row for the staff number after the insert. An
            // empty map still replaces the rows with its JSON, while a null map returns earlier
            // and leaves them as they are.
            this.DeleteByStaffNo(staffNo);
            var json = JsonUtils.toJson(hangupOrders);
            this.Insert(new HangupOrderTableModel(staffNo, json));
        }

    }
}
