/*
 * Validates an offline login by comparing the entered shop id, staff number and MD5 of the
 * password with locally kept values, reporting empty fields or mismatches through Error, then
 * records the login in the operation log and returns false.
 */
namespace weltator.module.runnable.task {


    using util;

    public class OfflineLoginTask : BaseTask<bool> {
        private readonly string _shopId;
        private readonly string _staffNo;
        private readonly string _password;

        public OfflineLoginTask(string shopId, string staffNo, string psw) {
            _shopId = shopId;
            _staffNo = staffNo;
            _password = psw;
        }

        protected override bool Go() {
            if (IsEmpty(_shopId)) Error("店铺编号不能为空");
            if (IsEmpty(_staffNo)) Error("员工号或手机号不能为空");
            if (IsEmpty(_password)) Error("密码不能为空");
            // Only this MD5 digest is compared, against the stored Sign value.
            var psw = EncryptUtils.Md5(_password);
            // LocalData is initialised with the entered shop id before STAFF_NO and Sign are read
            // from it, while SHOP_ID comes from Config.
            LocalData.Init(_shopId);
            var localShopId = Config.Get("SHOP_ID");
            var localStaffNo = LocalData.Get("STAFF_NO");
            var localSign = LocalData.Get("Sign");
            if (IsEmpty(localShopId) || IsEmpty(localStaffNo) || IsEmpty(localSign)) Error("没有离线数据");
            // These checks use ordinal, case-sensitive string equality.
            if (!_shopId.Equals(localShopId))
            {
                Error("离线模式下，只能登录编号为" + localShopId + "的店铺");
            }

            if (!_staffNo.Equals(localStaffNo))
            {
                Error("请用" + localStaffNo + "员工号登录");
            }

            if (!psw.Equals(localSign))
            {
                Error("密码错误");
            }

            LogHelper.OpRecord("员工离线登录："+_staffNo);
            return false;
        }
    }
}
