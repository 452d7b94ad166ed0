/*
 * Event data: a unit that was added or updated, or a received datagram together with its sender's
 * endpoint.
 */
using System;
using System.Net;

namespace GalnoTor
{
    public class DeviceUpdatedEventArgs : EventArgs
    {
        public danteUnit device;

        public DeviceUpdatedEventArgs(danteUnit d)
        {
            device = d;
        }
    }

    public class MessageEventArgs : EventArgs
    {
        public IPEndPoint RemoteEndPoint { get; set; }
        public byte[] Message { get; set; }
    }
}
