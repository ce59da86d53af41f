using System.IO;
using weltator.module.runnable.task;
using weltator.util;
using Xunit;

namespace weltator.Tests
{
    public class UpdateTests
    {
        [Fact]
        public void NewerVersionIsOfferedAndDownloadedUntilIgnored()
        {
            var server = ServerEnv.Start();
            TestEnv.NewShop();

            var soft = new QueryLatestVersionTask().Exec().Data;
            Assert.Equal("2.5.0", soft.version_name);

            long done = 0;
            var download = new DownLoadTask(soft.soft_url);
            download.Progress = (cur, total) => done = cur;
            var path = download.Exec().Data;
            Assert.Equal((string)server.Seed["soft"]["file_text"], File.ReadAllText(path));
            Assert.Equal(new FileInfo(path).Length, done);
            File.Delete(path);

            // The login window stores the version the staff chose to ignore.
            LocalData.Put(LocalDataKey.IGNORE_UPDATE_VERSION, "2.5.0");
            var again = new QueryLatestVersionTask().Exec();
            Assert.True(again.IsSucceed, again.ErrMsg);
            Assert.Null(again.Data);

            // The program's own version (the build's 1.0.0.0) is not newer than itself.
            server.Seed["soft"]["version_name"] = "1.0.0.0";
            Assert.Null(new QueryLatestVersionTask().Exec().Data);
        }
    }
}
