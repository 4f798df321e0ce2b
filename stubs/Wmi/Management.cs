// Stand-in for Windows' WMI (System.Management), which Mono does not implement. It holds only what
// NetworkConfigurator calls: Win32_NetworkAdapterConfiguration instances are this machine's
// network interfaces, and EnableStatic changes no adapter; it prints the adapter's id with the
// addresses and masks it was given.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace System.Management
{
    public class ManagementBaseObject : IDisposable
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            // An unknown property gives null in this stub, whereas System.Management throws
            // ManagementException for a property the object lacks.
            get { return properties.TryGetValue(propertyName, out var value) ? value : null; }
            set { properties[propertyName] = value; }
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            // Returns an empty object here, whereas System.Management returns one that already
            // holds the named method's input parameters.
            return new ManagementBaseObject();
        }

        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            if (methodName != "EnableStatic")
            {
                throw new NotSupportedException("Method not supported by the WMI stand-in: " + methodName);
            }

            Console.WriteLine(
                "EnableStatic {0}: IPAddress {1}, SubnetMask {2}",
                this["SettingID"],
                string.Join(",", (string[]) inParameters["IPAddress"]),
                string.Join(",", (string[]) inParameters["SubnetMask"]));
            var result = new ManagementBaseObject();
            result["ReturnValue"] = 0u;
            return result;
        }
    }

    public class ManagementClass : ManagementObject
    {
        private readonly string path;

        public ManagementClass(string path)
        {
            this.path = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            if (path != "Win32_NetworkAdapterConfiguration")
            {
                throw new NotSupportedException("Class not supported by the WMI stand-in: " + path);
            }

            return new ManagementObjectCollection(NetworkInterface.GetAllNetworkInterfaces().Select(adapter =>
            {
                var instance = new ManagementObject();
                instance["SettingID"] = adapter.Id;
                return instance;
            }).ToList());
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> instances;

        internal ManagementObjectCollection(List<ManagementObject> instances)
        {
            this.instances = instances;
        }

        public IEnumerator GetEnumerator()
        {
            return instances.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class InvokeMethodOptions
    {
    }
}
