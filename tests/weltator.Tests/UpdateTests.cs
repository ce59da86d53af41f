using System.IO;
using System.Text;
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

            // A name without an extension, from a link with a query; a second copy is numbered beside it.
            server.Files["weltator_patch"] = Encoding.UTF8.GetBytes("patch");
            var first = new DownLoadTask(server.Prefix + "download/weltator_patch?v=2").Exec().Data;
            var second = new DownLoadTask(server.Prefix + "download/weltator_patch?v=2").Exec().Data;
            File.Delete(first);
            File.Delete(second);
            Assert.Equal(Path.GetFullPath("download/weltator_patch"), Path.GetFullPath(first));
            Assert.Equal(Path.GetFullPath("download/weltator_patch(1)"), Path.GetFullPath(second));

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
