/*
 * Data model for one configured printer: connection (ip, port), paper spec, copy count, feed
 * lines, auto flag and buzzer flag. The private constructor fills defaults by type name, and
 * getInnerPrinter builds the built-in USB printer from it.
 */
using weltator.module.setting;

namespace weltator.hardware.printer.model
{
    public class Printer
    {
        public string name { get; set; } = "";
        public int id { get; set; }
        public string spe { get; set; }

        public string type { get; set; }
        public string ip { get; set; }
        public string port { get; set; }
        public int count { get; set; }

        public int feedLineCount { get; set; }

        public int size { get; set; }

        public bool auto { get; set; }

        public string ids { get; set; }
        public bool isPlayBuzzer { get; set; } = false;

        public Printer()
        {
        }

        private Printer(string type)
        {
            name = type;
            // Only "网络打印机" gets "80mm"; every other type starts at "58mm".
            spe = "网络打印机".Equals(type) ? "80mm" : "58mm";
            this.type = type;
            switch (type)
            {
                case "网络打印机":
                    ip = "0.0.0.0";
                    // port is a string because it holds a TCP port for network printers and a
                    // device name such as "lpt1" for parallel ones.
                    port = "9100";
                    break;
                case "并口打印机":
                    port = "lpt1";
                    feedLineCount = 6;
                    break;
                default:
                    break;
            }

            count = 1;
            size = 0;
            auto = true;
        }

        public static Printer getInnerPrinter()
        {
            // The object initializer runs after the constructor, so spe from GlobalSetting
            // replaces the "58mm" default.
            return new Printer("usb打印机")
                {
                    type = "usb打印机",
                    //打印纸质大小，如果内接打印机修改里面纸张型号，要改这儿
                    spe = GlobalSetting.Get().DeviceSetting.PrintSpe
                };
        }
    }
}
