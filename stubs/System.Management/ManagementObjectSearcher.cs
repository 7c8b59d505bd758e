// Stand-in for Windows' WMI (System.Management), for Mono on Linux: only the members App1 calls.
// Win32_ComputerSystem is this machine; its Manufacturer is /sys/class/dmi/id/sys_vendor, null without that file.
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private readonly string queryString;

        public ManagementObjectSearcher(string scope, string queryString)
        {
            // The scope is ignored.
            this.queryString = queryString;
        }

        public ManagementObjectCollection Get()
        {
            var objects = new List<ManagementBaseObject>();
            // Only a query ending in " Win32_ComputerSystem" yields an object, carrying just
            // Manufacturer; any other query returns an empty collection here, where WMI would run
            // the WQL query.
            if (queryString.EndsWith(" Win32_ComputerSystem", StringComparison.OrdinalIgnoreCase))
            {
                var vendorPath = "/sys/class/dmi/id/sys_vendor";
                var manufacturer = File.Exists(vendorPath) ? File.ReadAllText(vendorPath).Trim() : null;
                objects.Add(new ManagementObject { Properties = { { "Manufacturer", manufacturer } } });
            }
            return new ManagementObjectCollection { Objects = objects };
        }
    }

    public class ManagementObjectCollection
    {
        internal List<ManagementBaseObject> Objects;

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator { Objects = Objects };
        }

        public class ManagementObjectEnumerator : IDisposable
        {
            internal List<ManagementBaseObject> Objects;
            private int index = -1;

            public ManagementBaseObject Current
            {
                get { return Objects[index]; }
            }

            public bool MoveNext()
            {
                return ++index < Objects.Count;
            }

            public void Dispose()
            {
            }
        }
    }

    public class ManagementBaseObject
    {
        internal Dictionary<string, object> Properties = new Dictionary<string, object>();

        public object GetPropertyValue(string propertyName)
        {
            // A missing property throws KeyNotFoundException here, where WMI throws
            // ManagementException.
            return Properties[propertyName];
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
    }
}
