/*
 * Keeps shop settings as key-value rows in the shop_config table, where vkey is the primary key
 * and expire_time is an optional timestamp on the seconds scale of DateUtils.getTimeStampSeconds.
 * SetValue writes or overwrites one key with its expiry, and QueryValue reads one key.
 * InitAndQueryData loads every unexpired entry into a Map and deletes expired rows in the same
 * pass. Only InitAndQueryData looks at expire_time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using weltator.util;
using Debug = System.Diagnostics.Debug;

namespace weltator.module.database.dbhelper
{
    public class ShopConfigDao : BaseDbHelper<Pair<string, string>>
    {
        /// <summary>
        /// Set once by the constructor and read-only afterwards; none of the queries here filter by
        /// it.
        /// </summary>
        public string ShopId { get; }

        public ShopConfigDao(string shopId)
        {
            ShopId = shopId;
        }

        public override string TableName()
        {
            return "shop_config";
        }

        public override void CreateTableIfNoExists()
        {
            SQLiteConnection conn = GetConn();

            string x = "CREATE TABLE IF NOT EXISTS " + TableName()
                       + "(vkey varchar  primary key ,value text ,expire_time long);";
            var command = new SQLiteCommand(x, conn);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Plain INSERT without expire_time, so these rows get a NULL expiry and never expire. A
        /// key that is already in the table violates the primary key and the command throws,
        /// whereas SetValue replaces the row.
        /// </summary>
        public override void Insert(params Pair<string, string>[] content)
        {
            var conn = GetConn();
            SQLiteCommand command = new SQLiteCommand(conn);
            foreach (var pair in content)
            {
                command.CommandText = "INSERT INTO  " + TableName() + " (vkey,value)  VALUES(@vkey,@value)";
                command.Parameters.Clear();
                command.Parameters.AddWithValue("@vkey", pair.First);
                command.Parameters.AddWithValue("@value", pair.Second);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns def for a null or empty key and when no row matches; otherwise it returns the
        /// first value found. An expired row is still returned here, since expiry is not checked.
        /// </summary>
        public string QueryValue(string key, string def = "")
        {
            if (string.IsNullOrEmpty(key)) { return def; }
            SQLiteConnection conn = GetConn();

            var s = "select value from " + TableName() + " where vkey = @vkey  limit 1";

            Debug.WriteLine(s);
            SQLiteCommand command = new SQLiteCommand(s, conn);
            command.Parameters.AddWithValue("@vkey", key);
            using (SQLiteDataReader reader = command.ExecuteReader()) {
                while (reader.Read()) {
                    def = reader.GetString(0);
                    break;
                }
            }
            
            return def;
        }

        public Map<string, string> InitAndQueryData()
        {
            lock (GetType().FullName) {
                SQLiteConnection conn = GetConn();

                string s = "select * from " + TableName();

                Debug.WriteLine(s);
                SQLiteCommand command = new SQLiteCommand(s, conn);
                var data = new Map<string, string>();
                // now and expire_time are compared in seconds. For example, expire_time 1000 with
                // now 1001 drops the key, while expire_time 0 keeps it forever.
                long now = DateUtils.getTimeStampSeconds();
                List<string> delteKeys = new List<string>();
                using (SQLiteDataReader sr = command.ExecuteReader()) {
                    while (sr.Read())
                    {
                        var key = sr.GetString(0);
                        var value = sr.GetString(1);
                        // Column order is vkey, value, expire_time, matching the CREATE TABLE
                        // statement. A row from Insert has no expire_time and never expires.
                        long expireTime = sr.IsDBNull(2) ? 0 : sr.GetInt64(2);

                        //利用查询这个方法同时把过期的数据处理了
                        if (expireTime > 0 && now > expireTime)
                        {
                            Debug.WriteLine("ShopConfigDao:delete key:" + key);
                            delteKeys.Add(key);
                            continue;
                        }

                        // vkey is the primary key, so each key comes back once; if a key ever
                        // repeated, this check would keep its first value.
                        if (!data.ContainsKey(key)) {
                            data.Put(key, value, KeyAlreadyExistAction.REPLACE);
                        }
                    }
                }

                //删除过期数据
                try
                {
                    if (delteKeys.Count > 0) {
                        // Builds one placeholder per key. For example, three keys give
                        // "@k0,@k1,@k2,", and the next line trims the last comma; the keys
                        // themselves are bound as parameters below.
                        string key = delteKeys.Select((k, i) => "@k" + i).Aggregate("", (current, key1) => current + key1 + ",");
                        if (key.Length > 0) key = key.Substring(0, key.Length - 1);

                        var sql = "delete  from " + TableName() + " where vkey in (" + key + ")";
                        Debug.WriteLine("ShopConfigDao:delete sql>" + sql);
                        using (var cmd = new SQLiteCommand(sql, conn))
                        {
                            for (int i = 0; i < delteKeys.Count; i++) cmd.Parameters.AddWithValue("@k" + i, delteKeys[i]);
                            cmd.ExecuteNonQuery();
                        }
                    }
                }catch(Exception e)
                {
                    // A failed delete is only logged, because the returned map already leaves out
                    // the expired keys. When weltator.util.Debug.debug is set, the error is
                    // rethrown.
                    LogHelper.Warn("InitDataException",e);
                    if (weltator.util.Debug.debug) throw;
                }

                return data;
            }
        }

        /// <summary>
        /// expireTime is an absolute timestamp in seconds, not a duration, and 0 means the row
        /// never expires. A null or empty key writes nothing and returns false, and a null value is
        /// stored as an empty string.
        /// </summary>
        public bool SetValue(string key, string value, long expireTime = 0)
        {
            if (key == null || key.Length == 0) { return false; }
            if (value == null) value = "";

            SQLiteConnection conn = GetConn();

            // replace into deletes any row with the same vkey and inserts this one, so both the
            // value and the expiry are overwritten. The result is true when SQLite reports a
            // changed row.
            string s  = string.Format("replace into {0} (vkey,value,expire_time) values(@vkey,@value,@expireTime)",TableName());
            SQLiteCommand command = new SQLiteCommand(s, conn);
            command.Parameters.AddWithValue("@vkey", key);
            command.Parameters.AddWithValue("@value", value);
            command.Parameters.AddWithValue("@expireTime", expireTime);
            int x = command.ExecuteNonQuery();
            return x > 0;
        }
    }
}
