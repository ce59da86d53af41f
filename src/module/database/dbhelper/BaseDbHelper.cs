/*
 * Generic base for the SQLite data-access classes. Each subclass names its table, creates it, and
 * supplies the params Insert overload that writes rows. The base class provides connection
 * caching, counting and deletion. Every instance shares one static lock object and one static
 * cache of open connections keyed by connection string, so helpers for the same shop database
 * reuse a single connection. The constructor calls the abstract CreateTableIfNoExists, so the
 * table exists before any other member runs. The single-item and list Insert overloads funnel into
 * the params array overload.
 */
using System.Data.SQLite;
using System.IO;
using weltator.util;

namespace weltator.module.database.dbhelper
{
    public abstract class BaseDbHelper<Tentity>
    {
        public static string DB_NAME = "brabera_auto_shopping_local.db";

        public static string DB_DIR = "database";

        public static string DATA_SOURCE = "Data Source =|DataDirectory|/" + DB_DIR;

        /// <summary>
        /// Keyed by the full connection string from DbPath, so a change of SHOP_ID opens and caches
        /// a second connection instead of reusing the first.
        /// </summary>
        public static Map<string, SQLiteConnection> Connections = new Map<string, SQLiteConnection>();

        /// <summary>
        /// Locks on this object are re-entrant for the same thread, which is why methods already
        /// holding it can call GetConn, which locks it again.
        /// </summary>
        public static string locker = "db_locker";

        public BaseDbHelper()
        {
            if (!Directory.Exists(DB_DIR)) {
                Directory.CreateDirectory(DB_DIR);
            }
            // This runs before the subclass constructor body, so an override of
            // CreateTableIfNoExists may depend only on TableName and GetConn, not on fields the
            // subclass sets itself.
            lock (locker)
            {
                //数据库文件如果不存在会自动创建
                CreateTableIfNoExists();
            }

        }

        /// <summary>
        /// Returns the cached connection for the current DbPath, opening one on first use. A cached
        /// connection found Closed or Broken is closed, with any exception printed and ignored, and
        /// replaced by a freshly opened one. Callers therefore get an open connection or an
        /// exception from Open.
        /// </summary>
        protected SQLiteConnection GetConn()
        {
            lock (locker)
            {
                var dbPath = DbPath();
                SQLiteConnection connection = Connections.Get(dbPath);
                if (connection == null)
                {
                    connection = new SQLiteConnection(dbPath);
                    connection.Open();

                    Connections.Put(dbPath, connection, KeyAlreadyExistAction.REPLACE);
                }
                else
                {
                    if (connection.State == System.Data.ConnectionState.Closed || connection.State == System.Data.ConnectionState.Broken)
                    {
                        try
                        {
                            connection.Close();
                        }
                        catch (System.Exception e)
                        {
                            System.Console.WriteLine(e);
                        }
                        connection = new SQLiteConnection(dbPath);
                        connection.Open();
                        Connections.Put(dbPath, connection, KeyAlreadyExistAction.REPLACE);
                    }
                }
                return connection;
            }

        }
        public virtual string DbPath()
        {
            // Joins DATA_SOURCE, a slash, the SHOP_ID value from Config, an underscore and
            // DB_NAME, so each shop id maps to its own database file under the database folder.
            return DATA_SOURCE + "/" + Config.Get("SHOP_ID", "", "auto_shopping") + "_" + DB_NAME;
        }

        /// <summary>
        /// Wraps the item in a one-element list. The list overload turns it into an array and
        /// dispatches to the subclass's params override.
        /// </summary>
        public virtual void Insert(Tentity value)
        {
            lock (locker)
            {
                Insert(new System.Collections.Generic.List<Tentity>() { value });
            }
        }

        public virtual void Insert(params Tentity[] content) {

        }

        public virtual void Insert(System.Collections.Generic.List<Tentity> list)
        {
            lock (locker)
            {
                Insert(list.ToArray());
            }
        }

       

        public abstract string TableName();

        public abstract void CreateTableIfNoExists();

        /// <summary>
        /// where is inserted as raw SQL text and must be a valid condition. Returns the count from
        /// the first row, or 0 if the reader yields no row.
        /// </summary>
        public int Count(string where, string field = "*")
        {
            lock (locker)
            {
                SQLiteConnection connection = GetConn();
                string sql = "select COUNT(" + field + ")  from " + TableName() + " where " + where;
                SQLiteCommand command = new SQLiteCommand(sql, connection);
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        return reader.GetInt32(0);
                    }
                }
            }
            return 0;

        }

        public int Delete(string where)
        {
            lock (locker)
            {
                SQLiteConnection connection = GetConn();
                string sql = "delete from " + TableName() + " where " + where;
                SQLiteCommand command = new SQLiteCommand(sql, connection);
                // Returns the number of rows the delete removed.
                return command.ExecuteNonQuery();
            }
        }

        public void DeleteAll()
        {
            lock (locker)
            {
                SQLiteConnection connection = GetConn();
                new SQLiteCommand("delete from " + TableName(), connection).ExecuteNonQuery();
            }
        }

        public bool Exists()
       {
            lock (locker)
            {
                SQLiteConnection connection = GetConn();
                string sql = "select * from sqlite_master WHERE type='table' AND name='" + TableName() + "';";
                using (SQLiteCommand command = new SQLiteCommand(sql, connection))
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    // True when sqlite_master has a table entry named TableName in the current
                    // shop's database.
                    return reader.HasRows;
                }
            }
        }
    }
}
