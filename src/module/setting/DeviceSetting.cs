using weltator.module.setting.model;
using System;

namespace weltator.module.setting
{
    public class DeviceSetting : BaseSetting<DeviceSettingModel>
    {
        #region 小票打印

        public string PrintSpe { 
            get => GetModel().print_spe;
            set
            {
                GetModel().print_spe = value;
                Save2Local();
            }
        }
        public int PrintType
        {
            get => GetModel().print_type;
            set
            {
                GetModel().print_type = value;
                Save2Local();
            }
        }

        public string PrinterDevicePort
        {
            get => GetModel().printer_device_port;
            set
            {
                GetModel().printer_device_port = value;
                Save2Local();
            }
        }

        public String UsbPrinterName
        {
            get => GetModel().usb_printer_name;
            set
            {
                GetModel().usb_printer_name = value;
                Save2Local();
            }
        }

        #endregion

        public override string LocalDataKey()
        {
            return "SETTING_DEVICE";
        }
    }
}
