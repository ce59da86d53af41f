/*
 * Queries the local Windows machine. It uses WMI for CPU, BIOS and disk identifiers, network
 * interfaces for a MAC address, the registry for .NET Framework 4.5 or later, and a fixed folder
 * to recognise one device type. getSN hashes the three hardware identifiers into a device code and
 * caches it, and IsTldDevice and NetFramework45 also cache their answers. Most lookups return
 * empty strings when they fail, but WMI errors in GetHardDiskID and registry errors in
 * NetFramework45 propagate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Net.NetworkInformation;
using Microsoft.Win32;

namespace weltator.util
{
    public static class DeviceUtils
    {
        private static string sSN = "";

        public static string getSN()
        {
            if (!String.IsNullOrEmpty(sSN)) return sSN;

            // 获取CPU的标识
            string cpu = DeviceUtils.GetCpuId();

            // 获取Bios的标识
            string bios = DeviceUtils.GetBIOSSerialNumber();

            // 获取硬盘的标识
            string hardDisk = DeviceUtils.GetHardDiskID();

            // The parts are joined with no separators. An identifier that cannot be read
            // contributes an empty string, so the code stays the same only while the same values
            // are readable.
            String serial = cpu + bios + hardDisk;

            serial = EncryptUtils.Md5(serial);
            // When the hash text is longer than 12 characters, the code becomes WDS plus its first
            // 12 characters, 15 characters in all after upper-casing. A shorter hash is used
            // whole, without the prefix.
            if (serial.Length > 12)
            {
                serial = "WDS" + serial.Substring(0, 12);
            }

            return sSN = serial.ToUpper();
        }

        public static bool IsWin7()
        {
            var os = System.Environment.OSVersion;
            // Windows 7 and Windows Server 2008 R2 both report NT version 6.1, so both count.
            return os.Platform == PlatformID.Win32NT && os.Version.Major == 6 && os.Version.Minor == 1;
        }

        /// <summary>
        /// With no name given, returns the first interface in the order the system lists them.
        /// PhysicalAddress.ToString gives hex digits without separators. An unknown name or an
        /// error gives an empty string.
        /// </summary>
        public static string GetMacAddress(string hardWareName = "")
        {
            try
            {
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (string.IsNullOrEmpty(hardWareName) || hardWareName.Equals(nic.Name))
                    {
                        return nic.GetPhysicalAddress().ToString();
                    }
                }
            }
            catch (Exception)
            {
            }

            return "";
        }

        private static readonly List<String> blackSnList = new List<string>()
            { "WDS470D5FDA", "WDSF82677DF", "WDS781E5E24" };

        /// <summary>
        /// 0 means not checked yet, 1 means the folder is present and 2 means it is absent. The
        /// check and its log line happen once per process.
        /// </summary>
        private static int isTld = 0;

        public static bool IsTldDevice()
        {
            if (isTld == 0)
            {
                isTld = Directory.Exists("C:\\iSmartSystem") ? 1 : 2;
                LogHelper.Info($"判断是否托利多设备:{isTld}");
            }

            return isTld == 1;
        }

        public static string GetCpuId()
        {
            string cpuInfo = "";
            try
            {
                ManagementObjectSearcher mySearcher =
                    new ManagementObjectSearcher("SELECT * FROM Win32_Processor");
                foreach (ManagementObject mo in mySearcher.Get())
                {
                    // Only the first processor returned is used. A missing ProcessorId throws into
                    // the catch and leaves an empty string.
                    cpuInfo = mo["ProcessorId"].ToString();
                    break;
                }
            }
            catch (Exception)
            {
            }

            return cpuInfo;
        }

        private const string subkey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\";
        private static string IsNetFramework45;

        public static bool NetFramework45()
        {
            if (IsNetFramework45 == null)
            {
                // Reads the 32-bit registry view whatever the bitness of the process.
                var regParentKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine,
                    Microsoft.Win32.RegistryView.Registry32);
                using (RegistryKey ndpKey = regParentKey.OpenSubKey(subkey))
                {
                    // A Release value under the v4 Full key marks .NET Framework 4.5 or later. The
                    // answer is cached as the string "true" or "false".
                    IsNetFramework45 = (ndpKey != null && ndpKey.GetValue("Release") != null) ? "true" : "false";
                }
            }

            return !string.IsNullOrEmpty(IsNetFramework45) && IsNetFramework45.Equals("true");
        }

        public static string GetHardDiskID()
        {
            //WMI获取硬盘信息

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                "SELECT * FROM Win32_DiskDrive WHERE InterfaceType='IDE' OR InterfaceType='SCSI'");
            string serialId = string.Empty;
            foreach (ManagementBaseObject managementBaseObject in searcher.Get())
            {
                ManagementObject hdObjects = (ManagementObject)managementBaseObject;

                //获取硬盘序列号
                try
                {
                    serialId = hdObjects["SerialNumber"].ToString().Trim();
                }
                catch
                {
                }

                if (!string.IsNullOrEmpty(serialId))
                {
                    return serialId;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Maps a Release value to a version name. It tests the highest threshold first, so each
        /// value gets the newest version it reaches, and anything below the lowest threshold gets
        /// the fallback text.
        /// </summary>
        public static string CheckFor45PlusVersion(int releaseKey)
        {
            if (releaseKey >= 528040)
                return "4.8 or later";
            if (releaseKey >= 461808)
                return "4.7.2";
            if (releaseKey >= 461308)
                return "4.7.1";
            if (releaseKey >= 460798)
                return "4.7";
            if (releaseKey >= 394802)
                return "4.6.2";
            if (releaseKey >= 394254)
                return "4.6.1";
            if (releaseKey >= 393295)
                return "4.6";
            if (releaseKey >= 379893)
                return "4.5.2";
            if (releaseKey >= 378675)
                return "4.5.1";
            if (releaseKey >= 378389)
                return "4.5";
            // This code should never execute. A non-null release key should mean
            // that 4.5 or later is installed.
            return "No 4.5 or later version detected";
        }

        public static string GetBIOSSerialNumber()
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * From Win32_BIOS");
                String serial = "";
                foreach (ManagementBaseObject managementObject in searcher.Get())
                {
                    ManagementObject mCpu = (ManagementObject)managementObject;
                    // Only the first BIOS entry is used. A missing SerialNumber throws into the
                    // catch and yields an empty string.
                    serial = mCpu.GetPropertyValue("SerialNumber").ToString().Trim();
                    break;
                }

                return serial;
            }
            catch
            {
                return "";
            }
        }
    }
}
