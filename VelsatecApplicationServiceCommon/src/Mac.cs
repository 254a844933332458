/*
 * Returns the upper-case MAC address of the first IP-enabled adapter that WMI reports, or null
 * when none is IP-enabled.
 */
using System.Management;

namespace Velsatec.Application.Service.Common
{
    public static class Mac
    {
        public static string GetMac()
        {
            string macAddress = null;
            var managerClass = new ManagementClass("Win32_NetworkAdapterConfiguration");
            var mc = managerClass.GetInstances();
            foreach (var mo in mc)
            {
                if ((bool)mo["IPEnabled"])
                {
                    macAddress = mo["MacAddress"].ToString().ToUpper();
                    break;
                }
                mo.Dispose();
            }
            return macAddress;
        }
    }
}
