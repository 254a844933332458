// Stand-in for Windows' WMI (System.Management), which Mono does not implement. It answers only
// Win32_NetworkAdapterConfiguration, from the machine's network interfaces.
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace System.Management
{
    public class ManagementClass
    {
        private readonly string _path;

        public ManagementClass(string path)
        {
            _path = path;
        }

        public IEnumerable<ManagementObject> GetInstances()
        {
            // Any class other than Win32_NetworkAdapterConfiguration throws NotSupportedException
            // in this stub, unlike WMI, which serves many other classes.
            if (_path != "Win32_NetworkAdapterConfiguration")
                throw new NotSupportedException(_path);

            return NetworkInterface.GetAllNetworkInterfaces().Select(n => new ManagementObject(new Dictionary<string, object>
            {
                { "IPEnabled", n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback },
                { "MacAddress", string.Join(":", n.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2"))) }
            })).ToList();
        }
    }

    public class ManagementObject : IDisposable
    {
        private readonly IDictionary<string, object> _properties;

        public ManagementObject(IDictionary<string, object> properties)
        {
            _properties = properties;
        }

        public object this[string propertyName]
        {
            get { return _properties[propertyName]; }
        }

        public void Dispose()
        {
        }
    }
}
