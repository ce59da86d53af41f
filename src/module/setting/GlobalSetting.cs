namespace weltator.module.setting
{
    /// <summary>
    /// 设备设置
    ///功能设置
    ///连接设置
    ///业务设置
    /// </summary>
    public class GlobalSetting
    {
        private static GlobalSetting? sInstance;

        DeviceSetting? _mDeviceSetting;

        public DeviceSetting DeviceSetting
        {
            get => _mDeviceSetting ?? (_mDeviceSetting = new DeviceSetting());
        }

        private GlobalSetting()
        {
        }

        public static GlobalSetting Get()
        {
            return sInstance ?? (sInstance = new GlobalSetting());
        }

        /**
         * 退出登录的时候用到
         */
        public static void SetEmpty()
        {
            sInstance = null;
        }
    }
}
