/*
 * Static network helpers: a shape check for dotted IPv4 text and two lookups over the machine's
 * interfaces. One lookup maps a local IPv4 address to its subnet mask and the other maps an
 * interface name to its IPv4 address; both throw when nothing matches.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Linq;

namespace GarroTro
{
    public class Utils
    {


        public static bool ValidateIPv4(string ipString)
        {
            byte tempForParsing;

            if (String.IsNullOrWhiteSpace(ipString))
            {
                return false;
            }

            string[] splitValues = ipString.Split('.');
            if (splitValues.Length != 4)
            {
                return false;
            }

            return splitValues.All(r => byte.TryParse(r, out tempForParsing));
        }
        public static IPAddress GetSubnetMask(IPAddress address)
        {
            // Every adapter type is searched, and the first IPv4 entry equal to the address
            // returns its mask; an address not assigned to this machine throws.
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation unicastIPAddressInformation in adapter.GetIPProperties().UnicastAddresses)
                {
                    if (unicastIPAddressInformation.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        if (address.Equals(unicastIPAddressInformation.Address))
                        {
                            return unicastIPAddressInformation.IPv4Mask;
                        }
                    }
                }
            }
            throw new ArgumentException(string.Format("Can't find subnetmask for IP address '{0}'", address));
        }
        public static IPAddress GetNicIPAddress(string _nicName)
        {

            foreach (NetworkInterface networkAdapter in NetworkInterface.GetAllNetworkInterfaces())
            {

                // Only wired and wireless adapters are searched, so a matching name on any other
                // adapter type ends in the exception below, as does a named adapter with no IPv4
                // address.
                if (networkAdapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet || networkAdapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || networkAdapter.NetworkInterfaceType == NetworkInterfaceType.GigabitEthernet)
                {

                    foreach (IPAddressInformation address in networkAdapter.GetIPProperties().UnicastAddresses)
                    {
                        if (address.Address.AddressFamily == AddressFamily.InterNetwork && networkAdapter.Name == _nicName.Trim())
                        {
                            return IPAddress.Parse(address.Address.ToString());  // if it matches, exit the loop
                        }
                    }
                }
            }

            throw new Exception(string.Format("Can't find IP address for '{0}' ", _nicName));
        }


    }
}
