using System.IO;
using System.Linq;
using weltator.module.database.dbhelper;
using weltator.module.runnable.task;
using weltator.net;
using weltator.server;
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
            DropShopStore(SHOP_ID);
            var result = new LoginTask(SHOP_ID, "001", "123456").Exec();
            Assert.True(result.IsSucceed, result.ErrMsg);
            return server;
        }

        /// <summary>
        /// Closes the shop's database and deletes its file, so the next login starts empty.
        /// </summary>
        public static void DropShopStore(string shopId)
        {
            DaoManager.SetEmpty();
            foreach (var key in BaseDbHelper<object>.Connections.Keys.Where(k => k.Contains("/" + shopId + "_")).ToList())
            {
                BaseDbHelper<object>.Connections[key].Close();
                BaseDbHelper<object>.Connections.Remove(key);
            }
            var file = Path.Combine(BaseDbHelper<object>.DB_DIR, shopId + "_" + BaseDbHelper<object>.DB_NAME);
            if (File.Exists(file)) File.Delete(file);
        }
    }
}
