/*
 * Keeps detailed operation logs in op_detail_log, adding an upload flag and a date to OpLogDao's
 * scheme of Base64-encoded JSON keyed by flag_id. Insert always writes sync_flag 0, and
 * SetUploadFlag or SetSyncFlag set it to 1 for the given ids. The inherited Query and Delete use
 * this class's TableName and ReadRecord, so a where such as sync_flag = 0 selects rows not yet
 * flagged. Constructing an instance prunes old rows.
 */
using weltator.module.shop.model;
using weltator.util;
using System;
using System.Data.SQLite;

namespace weltator.module.database.dbhelper
{
    /// <summary>
    /// 详细操作日志，审批前的详细日志
    /// </summary>
    public class OpDetailLogDao : OpLogDao
    {
        /// <summary>
        /// The base constructor runs first and creates the table, so this cleanup always finds it.
        /// Every construction deletes rows dated on or before the day 31 days back, compared as
        /// yyyy-MM-dd text.
        /// </summary>
        public OpDetailLogDao()
        {
            //清除31天前的数据
            var day = DateTime.Now;
            day = day.AddDays(-31);
            string dayStr = day.ToString("yyyy-MM-dd");
            // A row inserted with a null date has date "", which sorts before every yyyy-MM-dd
            // string and is therefore removed by this cleanup too.
            Delete("date <= '" + dayStr+"'");
        }
        public override void CreateTableIfNoExists()
        {
            var conn = this.GetConn();
            // ReadRecord's ordinals 0 to 3 follow this column order: flag_id, sync_flag, date,
            // content.
            var createSql = "CREATE TABLE IF NOT EXISTS " + TableName() + "(flag_id varchar  primary key ,sync_flag int, date date ,content varchar);";
            var command = new SQLiteCommand(createSql, conn);
            command.ExecuteNonQuery();

            // The index leads with date, covering filters on date alone, as in the constructor's
            // cleanup, or on date plus sync_flag.
            string sql = " create index IF NOT EXISTS  idx_date   on " + TableName() + " (date,sync_flag);";
            command = new SQLiteCommand(sql, conn);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Column values overwrite those deserialized from content, so flag_id, date and sync state
        /// come from the row. For example, a log serialized with sync_flag 0 and later flagged
        /// reads back as 1.
        /// </summary>
        protected override OpLogModel ReadRecord(System.Data.SQLite.SQLiteDataReader reader)
        {
            var flagId = reader.GetString(0);
            var sync= reader.GetInt32(1);
            var date = reader.GetString(2);
            var contentString = reader.GetString(3);
            var json = Base64Utils.decode(contentString);
            var record = JsonUtils.fromJson<OpLogModel>(json, false);
            record.flag_id = flagId;
            record.date = date;
            record.sync_flag = sync;
            return record;
        }

        public override void Insert(params OpLogModel[] modelList)
        {
            var conn = this.GetConn();
            var command = new SQLiteCommand(conn);
            foreach (var log in modelList)
            {
                string contentString = Base64Utils.encode(JsonUtils.toJson(log));//先存储可能存在异常，先base64一次
                command.CommandText = "INSERT INTO  " + TableName()
                                                      + " (flag_id,sync_flag,date,content)  VALUES(@flag_id,0,@date,@content)";
                command.Parameters.Clear();
                command.Parameters.AddWithValue("@flag_id", log.flag_id ?? "");
                command.Parameters.AddWithValue("@date", log.date ?? "");
                command.Parameters.AddWithValue("@content", contentString ?? "");
                command.ExecuteNonQuery();
            }
            
        }

        public void SetUploadFlag(System.Collections.Generic.List<OpLogModel> list) {
            var ids = "";
            foreach (var log in list)
            {
                // Single quotes in ids are doubled so they stay inside the SQL literal; ids a and
                // b'c become 'a','b''c'. A null id becomes ''.
                ids += "'" + (log.flag_id ?? "").Replace("'", "''") + "',";
            }
            ids = ids.Trim(',');
            SetSyncFlag(ids);
        }
  
        public void SetSyncFlag(string ids)
        {
            // ids must already be a comma-separated list of quoted SQL literals, as SetUploadFlag
            // builds it; it is placed into the IN clause as given.
            ids = ids.Trim(',');
            var conn = this.GetConn();
            var command = new SQLiteCommand(conn) {
                CommandText = "update " + TableName() + " set 'sync_flag'  = 1 where flag_id in (" + ids + ")"
            };
            command.ExecuteNonQuery();
        }

        public override string TableName()
        {
            return "op_detail_log";
        }
    }
}
