/*
 * Lists the IPv4 addresses of a range by treating each address as a 32-bit number and counting up.
 */
using System.Collections.Generic;
using System.Net;

namespace SocketServices
{
    public class RangeFinder
    {
        /// <summary>
        /// Every IPv4 address from first to last, both included, as text.
        /// </summary>
        public IEnumerable<string> GetIPRange(IPAddress first, IPAddress last)
        {
            for (ulong i = ToNumber(first); i <= ToNumber(last); i++)
            {
                yield return new IPAddress(new byte[] { (byte)(i >> 24), (byte)(i >> 16), (byte)(i >> 8), (byte)i }).ToString();
            }
        }

        private static ulong ToNumber(IPAddress address)
        {
            byte[] b = address.GetAddressBytes();
            return ((ulong)b[0] << 24) | ((ulong)b[1] << 16) | ((ulong)b[2] << 8) | b[3];
        }
    }
}
