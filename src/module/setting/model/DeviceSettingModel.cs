namespace weltator.module.setting.model
{
    public class DeviceSettingModel
    {
        /// <summary>
        /// 打印类型
        /// </summary>
        public int print_type { get; set; }
 
        /// <summary>
        /// 小票纸张大小
        /// </summary>
        public string print_spe { get; set; } = "58mm";

        /// <summary>
        /// 端口打印机设备端口
        /// </summary>
        public string printer_device_port { get; set; } = "lpt1";

        /// <summary>
        /// USB打印机驱动名称
        /// </summary>
        public string usb_printer_name { get; set; } = "";

        /// <summary>
        /// 网络打印机Ip
        /// </summary>
        public string net_printer_ip { get; set; } = "";

        /// <summary>
        /// 网络打印机端口
        /// </summary>
        public int net_printer_port { get; set; } = 9100;

    }
}
