using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace Installer.Tools
{
    /// <summary>
    /// Identifies this machine: the same on every call on one machine, different between machines.
    /// </summary>
    public static class FingerPrint
    {
        /// <summary>
        /// SHA-256 hex of the machine name, processor count, OS version and the network adapters'
        /// MAC addresses, in a fixed order.
        /// </summary>
        public static string Value()
        {
            string macAddresses = string.Join(",", NetworkInterface.GetAllNetworkInterfaces()
                .Select(adapter => adapter.GetPhysicalAddress().ToString())
                .Where(address => !string.IsNullOrEmpty(address) && address.Trim('0').Length > 0)
                .OrderBy(address => address, StringComparer.Ordinal));

            string machine = Environment.MachineName + "|" + Environment.ProcessorCount + "|" + Environment.OSVersion.VersionString + "|" + macAddresses;

            return EventManager.HashString(machine);
        }
    }
}
