/*
 * Shows the printer settings held by GlobalSetting's DeviceSetting and writes edits straight onto
 * that object when Save is clicked, then closes; Cancel closes without writing. Opening the dialog
 * is first reported on OpEventBus.
 */
using System.Windows;
using weltator.@global;
using weltator.module.other;
using weltator.module.setting;

namespace weltator.view.dialog
{
    /// <summary>
    /// 设备设置: the receipt printer's USB queue name and paper size, saved to the shop's store
    /// through DeviceSetting.
    /// </summary>
    public partial class DeviceSettingDialog : BaseDialog
    {
        public DeviceSettingDialog(Window owner) : base(owner)
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            OpEventBus.Get().NotifyOpenSettingDialog();
        }

        protected override void InitView()
        {
            var setting = GlobalSetting.Get().DeviceSetting;
            tbUsbPrinterName.Text = setting.UsbPrinterName;
            cbPrintSpe.ItemsSource = new[] { Constant.PRINTER_SPE_58, Constant.PRINTER_SPE_76, Constant.PRINTER_SPE_80 };
            cbPrintSpe.SelectedItem = setting.PrintSpe;
            btSave.Click += (sender, args) =>
            {
                setting.UsbPrinterName = tbUsbPrinterName.Text.Trim();
                // A stored size outside the three choices leaves the box unselected, so saving
                // then writes PRINTER_SPE_58.
                setting.PrintSpe = cbPrintSpe.SelectedItem as string ?? Constant.PRINTER_SPE_58;
                Close();
            };
            btCancel.Click += (sender, args) => Close();
        }
    }
}
