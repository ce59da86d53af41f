/*
 * Keeps orders in the offline_order table by order number, with the order content stored as Base64
 * text. Insert encodes each content and QueryAll decodes it again, so callers only ever see plain
 * content. DeleteByNo removes orders by number. Reads, writes and deletes each hold the shared
 * locker for their whole run.
 */
using System.Data;
using System.Data.SQLite;
using weltator.module.order.model;
using weltator.util;

namespace weltator.module.database.dbhelper
{
    public class OfflineOrderDao : BaseDbHelper<OffLineOrder>
    {
        public override string TableName()
        {
            return "offline_order";
        }

        public override void CreateTableIfNoExists()
        {
            var conn = GetConn();
            // QueryAll reads the columns id, no, content back by position, so their order must
            // stay as created.
            var createSql = "CREATE TABLE IF NOT EXISTS " + TableName() +"(id integer  primary key autoincrement,no text, content text);";
            var command = new SQLiteCommand(createSql,conn);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns every row with its content decoded; an empty table gives an empty list, never
        /// null.
        /// </summary>
        public System.Collections.Generic.List<OffLineOrder> QueryAll()
        {
            lock (locker)
            {
                var conn = GetConn();
                System.Collections.Generic.List<OffLineOrder> kList = new System.Collections.Generic.List<OffLineOrder>();
                string sql = "select * from " + TableName();
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        OffLineOrder dbModel = new OffLineOrder();
                        dbModel.id = reader.GetInt32(0);
                        dbModel.no = reader.GetString(1);
                        dbModel.content = reader.GetString(2);
                        // Replaces the stored Base64 text with its decoded form, so the returned
                        // content matches what was passed to Insert.
                        dbModel.content = Base64Utils.decode(dbModel.content);
                        kList.Add(dbModel);
                    }
                }
                return kList;
            }
        }

        public override void Insert(params OffLineOrder[] content)
        {
            lock (locker)
            {
                var conn = GetConn();
                var command = new SQLiteCommand(conn);
                foreach (var c in content)
                {
                    // Stored as Base64 and decoded in QueryAll, so both directions go through the
                    // same Base64Utils pair.
                    var encodedContent = Base64Utils.encode(c.content);
                    command.CommandText = "INSERT INTO  " + TableName()
                                                          + " (no,content)  VALUES(@no,@content)";
                    // Clearing per item keeps each INSERT on the shared command bound to only that
                    // order's values.
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@no", c.no ?? "");
                    command.Parameters.AddWithValue("@content", encodedContent ?? "");
                    command.ExecuteNonQuery();
                }
            }
        }

        public override void Insert(System.Collections.Generic.List<OffLineOrder> list)
        {
            Insert(list.ToArray());
        }

        /// <summary>
        /// 批量删除
        /// </summary>
        /// <param name="nos"></param>
        public void DeleteByNo(params string[] nos)
        {
            // Any exception is logged with the requested numbers as JSON and not rethrown. Orders
            // deleted before the failure stay deleted, and the caller gets no signal of the error.
            try
            {
                lock (locker)
                {
                    var conn = this.GetConn();
                    foreach (var no in nos)
                    {
                        SQLiteCommand command = new SQLiteCommand(conn)
                        {
                            CommandText = "DELETE FROM  " + TableName() +" WHERE no = @no"
                        };
                        // A null number becomes "", matching orders inserted with a null no.
                        command.Parameters.AddWithValue("@no", no ?? "");
                        command.ExecuteNonQuery();
                    }
                }
                
            }
            catch (System.Exception e)
            {
                LogHelper.Error(e, "DeleteByNo异常：" + JsonUtils.toJson(nos));
            }
        }
    }
}
