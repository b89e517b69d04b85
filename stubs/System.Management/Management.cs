// Stand-in for WMI (System.Management) on machines without Windows. It answers only
// "SELECT * FROM Win32_PhysicalMedia", from the disks that Linux lists under /sys/block.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private readonly string query;

        public ManagementObjectSearcher(string query)
        {
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            if (!string.Equals(query.Trim(), "SELECT * FROM Win32_PhysicalMedia", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("This stand-in answers only Win32_PhysicalMedia: " + query);

            // Disks have a "device" entry; loop and zram devices have none.
            var disks = Directory.GetDirectories("/sys/block")
                .Where(dir => Directory.Exists(Path.Combine(dir, "device")))
                .OrderBy(dir => Path.GetFileName(dir), StringComparer.Ordinal)
                .Select(dir => new ManagementObject(ReadSerial(dir)));
            return new ManagementObjectCollection(disks.ToList());
        }

        private static string ReadSerial(string diskDir)
        {
            foreach (var file in new[] { "serial", Path.Combine("device", "serial") })
            {
                string path = Path.Combine(diskDir, file);
                if (File.Exists(path))
                    return File.ReadAllText(path);
            }
            return null;
        }
    }

    /// <summary>
    /// Unlike the WMI class, this collection has no Count and is not IDisposable, so code that uses
    /// either will not build against this stub.
    /// </summary>
    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        private readonly string serialNumber;

        internal ManagementObject(string serialNumber)
        {
            this.serialNumber = serialNumber;
        }

        /// <summary>
        /// Only SerialNumber is answered, and any other name throws NotSupportedException, whereas
        /// WMI gives every property of Win32_PhysicalMedia, such as Tag.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                if (propertyName != "SerialNumber")
                    throw new NotSupportedException("This stand-in knows only SerialNumber: " + propertyName);
                return serialNumber;
            }
        }
    }
}
