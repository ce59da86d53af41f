/*
 * Matches the query text against three WMI class names and reads the answers from Linux files
 * rather than from WMI. Each result object holds exactly one property. The returned collection can
 * be walked forward only, because Reset throws.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    /// <summary>
    /// Stand-in for WMI's ManagementObjectSearcher, only for the three queries
    /// util/DeviceUtils.cs makes, answered from this Linux machine:
    /// Win32_Processor.ProcessorId from /proc/cpuinfo (vendor, family, model, stepping),
    /// Win32_BIOS.SerialNumber from /etc/machine-id, and one Win32_DiskDrive per block device
    /// with hardware behind it, SerialNumber from its sysfs serial (null when it has none).
    /// </summary>
    public class ManagementObjectSearcher
    {
        private readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            var objects = new List<ManagementBaseObject>();
            if (query.Contains("Win32_Processor"))
            {
                var cpu = File.ReadLines("/proc/cpuinfo").TakeWhile(l => l.Trim() != "")
                    .Select(l => l.Split(':')).Where(kv => kv.Length == 2)
                    .GroupBy(kv => kv[0].Trim()).ToDictionary(g => g.Key, g => g.First()[1].Trim());
                var id = string.Join("-", new[] { "vendor_id", "cpu family", "model", "stepping" }
                    .Where(cpu.ContainsKey).Select(k => cpu[k]));
                objects.Add(new ManagementObject("ProcessorId", id));
            }
            else if (query.Contains("Win32_BIOS"))
            {
                objects.Add(new ManagementObject("SerialNumber", ReadOrNull("/etc/machine-id")));
            }
            else if (query.Contains("Win32_DiskDrive"))
            {
                foreach (var disk in Directory.GetDirectories("/sys/block").OrderBy(d => d))
                {
                    if (!Directory.Exists(disk + "/device")) continue;
                    objects.Add(new ManagementObject("SerialNumber",
                        ReadOrNull(disk + "/serial") ?? ReadOrNull(disk + "/device/serial")));
                }
            }
            else
            {
                // Any other query throws here, whereas the real searcher runs any WQL query
                // against WMI.
                throw new NotSupportedException(query);
            }
            return new ManagementObjectCollection(objects);
        }

        private static string ReadOrNull(string file)
        {
            return File.Exists(file) ? File.ReadAllText(file).Trim() : null;
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementBaseObject> objects;

        internal ManagementObjectCollection(List<ManagementBaseObject> objects)
        {
            this.objects = objects;
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(objects.GetEnumerator());
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public class ManagementObjectEnumerator : IEnumerator, IDisposable
        {
            private List<ManagementBaseObject>.Enumerator inner;

            internal ManagementObjectEnumerator(List<ManagementBaseObject>.Enumerator inner)
            {
                this.inner = inner;
            }

            public ManagementBaseObject Current => inner.Current;

            object IEnumerator.Current => Current;

            public bool MoveNext()
            {
                return inner.MoveNext();
            }

            public void Reset()
            {
                throw new NotSupportedException();
            }

            public void Dispose()
            {
            }
        }
    }

    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        internal ManagementBaseObject(string name, object value)
        {
            properties[name] = value;
        }

        public object this[string propertyName] => GetPropertyValue(propertyName);

        public object GetPropertyValue(string propertyName)
        {
            return properties[propertyName];
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(string name, object value) : base(name, value)
        {
        }
    }
}
