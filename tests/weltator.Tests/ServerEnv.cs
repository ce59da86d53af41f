using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using weltator.module.database.dbhelper;
using weltator.module.runnable.task;
using weltator.net;
using weltator.server;
using weltator.util;
using Xunit;

namespace weltator.Tests
{
    /// <summary>
    /// The backend stand-in, started afresh from its seed at the program's ServerUrl, and a login
    /// to its shop 1001 on an empty local store.
    /// </summary>
    public static class ServerEnv
    {
        public const string SHOP_ID = "1001";

        private static Server sServer;

        public static Server Start()
        {
            sServer?.Stop();
            sServer = new Server();
            // Another test run on this machine may hold the port for a while.
            for (int i = 0; ; i++)
            {
                try
                {
                    sServer.Start(ApiClient.HOST);
                    return sServer;
                }
                catch (System.InvalidOperationException) when (i < 600)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Starts the stand-in and logs staff 001 in, as the login window does.
        /// </summary>
        public static Server Login()
        {
            var server = Start();
            TestEnv.LetCartSavesLand();
            DropShopStore(SHOP_ID);
            var result = new LoginTask(SHOP_ID, "001", "123456").Exec();
            Assert.True(result.IsSucceed, result.ErrMsg);
            // The login's op-log row is written in the background on the same connection; let it
            // land before the test uses the store.
            WaitFor(() => DaoManager.Get().OpDetailLogDao().Query().Any(l => l.operate_type == Reporter.TYPE_LOGIN));
            return server;
        }

        /// <summary>
        /// Empties every table of the shop's database, so the next login starts empty. The file and
        /// the DAOs' open connections stay: closing a connection that a background insert is using
        /// crashes SQLite, and a file deleted under an open connection turns it read-only.
        /// </summary>
        public static void DropShopStore(string shopId)
        {
            DaoManager.SetEmpty();
            var file = Path.Combine(BaseDbHelper<object>.DB_DIR, shopId + "_" + BaseDbHelper<object>.DB_NAME);
            if (!File.Exists(file)) return;
            lock (BaseDbHelper<object>.locker)
            using (var conn = new SQLiteConnection("Data Source=" + file))
            {
                conn.Open();
                var tables = new List<string>();
                using (var reader = new SQLiteCommand("select name from sqlite_master where type = 'table'", conn).ExecuteReader())
                    while (reader.Read()) tables.Add(reader.GetString(0));
                foreach (var table in tables) new SQLiteCommand("delete from " + table, conn).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Waits up to ten seconds for what runs in the background (ExecAsync tasks, timers, the
        /// websocket) to show; false if it never does.
        /// </summary>
        public static bool WaitFor(Func<bool> done)
        {
            for (var i = 0; i < 100; i++)
            {
                if (done()) return true;
                Thread.Sleep(100);
            }
            return done();
        }
    }
}
