/*
 * Keeps product data as strings in the product_json table. Each string is Base64-encoded with
 * Base64Utils before insert and decoded on read, so callers only see plain text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Text;
using weltator.util;
using Debug = System.Diagnostics.Debug;

namespace weltator.module.database.dbhelper
{
    public class ProductDao : BaseDbHelper<String>
    {
        public override string TableName()
        {
            return "product_json";
        }

        public override void CreateTableIfNoExists()
        {
            SQLiteConnection conn = GetConn();

            String createSql =
                "CREATE TABLE IF NOT EXISTS " + TableName() + "(id integer  primary key autoincrement, content text);";
            var command = new SQLiteCommand(createSql, conn);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns every row's decoded content, or an empty list when the table is empty; there is
        /// no ORDER BY, so the order is whatever SQLite yields.
        /// </summary>
        public List<String> QueryAll()
        {
            SQLiteConnection conn = GetConn();

            List<String> list = new List<string>();

            var s = "select content from " + TableName();

            Debug.WriteLine(s);
            SQLiteCommand command = new SQLiteCommand(s, conn);
            using (SQLiteDataReader sr = command.ExecuteReader()) {
                while (sr.Read())
                {
                    var str = sr.GetString(0);
                    str = Base64Utils.decode(str);
                    Debug.WriteLine("所有商品：" + str);
                    list.Add(str);
                }
            }

            return list;
        }

        public override void Insert(params String[] content)
        {
            var conn = GetConn();
            SQLiteCommand command = new SQLiteCommand(conn);
            // Each string becomes its own row in this loop, and an empty array writes nothing.
            foreach (var c in content)
            {
                var element = Base64Utils.encode(c);
                command.CommandText = "INSERT INTO  " + TableName() + " (content)  VALUES('" + element + "')";
                command.ExecuteNonQuery();
            }

        }

        /// <summary>
        /// Copies the list to an array and uses the params overload, so both paths store rows the
        /// same way.
        /// </summary>
        public override void Insert(List<string> list)
        {
            Insert(list.ToArray());
        }
    }
}
