using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using weltator.module.promotion.promotionactivity;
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
            // Sign holds the MD5 of the password, not the password as typed.
            Assert.Equal(EncryptUtils.Md5("123456"), LocalData.Get("Sign"));
            // The staff password dialog's copy is kept as the hash too, never as typed.
            Assert.Equal(EncryptUtils.Md5("123456"), LocalData.Get("PSW"));
            Assert.Equal(11, PromotionManager.get().getAllPromotion().Count);
            Assert.Equal(3, ShopConfigUtils.get().GetProGeneralitiesList().Count);
            Assert.True(ShopConfigUtils.get().reportOpLog());
        }

        [Fact]
        public void LoginRefusesAWrongPasswordAndAnEmptyField()
        {
            ServerEnv.Start();
            // Start without Login, so neither task has an earlier session to lean on.
            Assert.Equal("密码错误", new LoginTask("1001", "001", "654321").Exec().ErrMsg);
            Assert.Equal("密码不能为空", new LoginTask("1001", "001", "").Exec().ErrMsg);
        }

        [Fact]
        public void WithoutTheServerTheLoginFallsBackToTheSavedStaff()
        {
            ServerEnv.Login().Stop();
            var online = new LoginTask("1001", "001", "123456").Exec();
            // An unreachable server gives RESULT_OFFLINE as the task's Data.
            Assert.Equal(LoginTask.RESULT_OFFLINE, online.Data);

            Assert.True(new OfflineLoginTask("1001", "001", "123456").Exec().IsSucceed);
            Assert.Equal("密码错误", new OfflineLoginTask("1001", "001", "000000").Exec().ErrMsg);
            // Offline, only the staff saved by the last online login may log in, and the refusal
            // names that staff number.
            Assert.Equal("请用001员工号登录", new OfflineLoginTask("1001", "002", "888888").Exec().ErrMsg);
        }

        [Fact]
        public void AStaffLoggedInOnAnotherRegisterIsReported()
        {
            var server = ServerEnv.Login();
            // Status 0: no other session exists for this staff.
            Assert.Equal(0, new CheckAlreadyLoginTask("1001", "001").Exec().Data.return_data.login_status);

            lock (server.Lock)
                server.Sessions["other"] = new JObject { ["token"] = "other", ["shop_id"] = "1001", ["staff_no"] = "001", ["cash_sn"] = "WDS000000000002" };
            var data = new CheckAlreadyLoginTask("1001", "001").Exec().Data.return_data;
            Assert.Equal(1, data.login_status);
            Assert.Contains("WDS000000000002", data.login_msg);

            server.Stop();
            Assert.Equal(2, new CheckAlreadyLoginTask("1001", "001").Exec().Data.return_data.login_status);
        }
    }
}
