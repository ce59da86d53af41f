using weltator.module.runnable.task;
using weltator.module.shop;
using weltator.util;
using Xunit;

namespace weltator.Tests
{
    public class LoginTests
    {
        [Fact]
        public void OnlineLoginSavesTheShopAndStaff()
        {
            ServerEnv.Login();
            Assert.Equal("1001", ShopConfigUtils.get().GetShopId());
            Assert.Equal("001", ShopConfigUtils.get().GetCurStaff().no);
            Assert.Equal(EncryptUtils.Md5("123456"), LocalData.Get("Sign"));
        }
    }
}
