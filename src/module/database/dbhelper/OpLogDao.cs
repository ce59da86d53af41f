/*
 * Persists operation logs in op_log as Base64-encoded JSON of the whole model, keyed by flag_id,
 * with paged reading and bulk deletion by id. Insert serializes, then encodes, each model. Query
 * pages through rows and hands each to the virtual ReadRecord, which reverses the encoding and
 * restores flag_id from its column. Subclasses change the table and row layout by overriding
 * TableName, CreateTableIfNoExists, Insert and ReadRecord. Query holds the shared locker, while
 * Delete(list) holds a per-table lock instead.
 */
using weltator.module.shop.model;
using weltator.util;
using System.Data.SQLite;
using System;

namespace weltator.module.database.dbhelper
{
    public class OpLogDao : BaseDbHelper<OpLogModel>
    {
        public override string TableName()
        {
            return "op_log";
        }

        public override void CreateTableIfNoExists()
        {
            var conn = this.GetConn();
            var createSql = "CREATE TABLE IF NOT EXISTS " + TableName() + "(flag_id varchar  primary key ,content varchar);";
            var command = new SQLiteCommand(createSql, conn);
            command.ExecuteNonQuery();
        }

        public override void Insert(params OpLogModel[] modelList)
        {
            var conn = this.GetConn();
            var command = new SQLiteCommand(conn);
            foreach (var log in modelList)
            {
                // The whole model, flag_id included, is serialized and Base64-encoded before being
                // stored as one text column.
                string contentString = Base64Utils.encode(JsonUtils.toJson(log));//先存储可能存在异常，先base64一次
                command.CommandText = "INSERT INTO  " + TableName()
                                                      + " (flag_id,content)  VALUES(@flag_id,@content)";
                command.Parameters.Clear();
                // flag_id is the primary key, so a duplicate id makes ExecuteNonQuery throw and
                // later models in the array are not inserted.
                command.Parameters.AddWithValue("@flag_id", log.flag_id ?? "");
                command.Parameters.AddWithValue("@content", contentString ?? "");
                command.ExecuteNonQuery();
            }
            
        }
        /// <summary>
        /// where is raw SQL appended after WHERE; null reads without a filter. With limit 500 and
        /// offset 1000 the query skips 1000 rows and returns up to the next 500.
        /// </summary>
        public System.Collections.Generic.List<OpLogModel> Query(int limit = 500, int offset = 0, string where = null)
        {
            lock (locker)
            {
                System.Collections.Generic.List<OpLogModel> kList = new System.Collections.Generic.List<OpLogModel>();
                var conn = GetConn();
                string sql = "select * from " + TableName();
                if (where != null)
                {
                    sql += " where " + where;
                }

                sql += string.Format(" limit {0} offset {1}", limit, offset);
                using (SQLiteCommand command = new SQLiteCommand(sql, conn))
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        OpLogModel dbModel = this.ReadRecord(reader);
                        kList.Add(dbModel);
                    }
                }
                return kList;
            }
        }

        /// <summary>
        /// Reverses Insert: Base64-decodes column 1 into JSON, deserializes it, and sets flag_id
        /// from column 0.
        /// </summary>
        protected virtual OpLogModel ReadRecord(System.Data.SQLite.SQLiteDataReader reader)
        {
            var flagId = reader.GetString(0);
            var contentString = reader.GetString(1);
            var json = Base64Utils.decode(contentString);
            var record = JsonUtils.fromJson<OpLogModel>(json, false);
            record.flag_id = flagId;
            return record;
        }

        /// <summary>
        /// 批量删除
        /// </summary>
        /// <param name="list"></param>
        public void Delete(System.Collections.Generic.List<OpLogModel> list)
        {
            // string.Intern makes every call for the same table lock the same string object, so
            // Delete calls on one table run one at a time.
            lock (string.Intern("lock" + this.TableName()))
            {
                var ids = "";
                if (list != null)
                {
                    foreach (var log in list)
                    {
                        // Entries with a null or empty flag_id are skipped; if none remain, the
                        // method returns without touching the database.
                        if (!string.IsNullOrEmpty(log.flag_id))
                        {
                            // Quotes are doubled to keep each id inside its SQL literal; for
                            // example, x'y becomes 'x''y'.
                            ids += "'" + log.flag_id.Replace("'", "''") + "',";
                        }
                    }
                }
                if (ids.Length == 0)
                {
                    return;
                }
                // Drops the trailing comma left by the loop.
                ids = ids.Substring(0, ids.Length - 1);
                var sql = "delete from " + TableName() + " where flag_id in (" + ids + ")";
                var command = new SQLiteCommand(sql, GetConn());
                var rows = command.ExecuteNonQuery();
                // The check compares against the full list count, so both skipped entries and ids
                // not in the table trigger the warning. For example, 3 entries with one empty id
                // delete at most 2 rows.
                if (rows != list.Count)
                {
                    LogHelper.Warn("删除条数不一致");
                }
            }
        }

        /// <summary>
        /// Table creation happens in the BaseDbHelper constructor, so this one has nothing to do.
        /// </summary>
        public OpLogDao() { }
        
    }


}
