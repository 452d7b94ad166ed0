using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GarroTro;

namespace GalnoTor
{
    /// <summary>
    /// One UDP socket on a port, joined to a multicast group on the named adapter when asked. The
    /// client is unbound until startListen or its first send, and shares its port with the other
    /// listeners through ReuseAddress.
    /// </summary>
    public class mdnsListener
    {
        public UdpClient client;
        public event EventHandler<MessageEventArgs> msgReceived;
        private string _group;
        private int _port;
        private bool _multicast;
        private string _nic;

        public mdnsListener(string group, int port, bool multicast, string nic)
        {
            _group = group;
            _port = port;
            _multicast = multicast;
            _nic = nic;
            client = new UdpClient(AddressFamily.InterNetwork);
            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        }

        /// <summary>
        /// Binds the port, joins the group on the adapter and raises msgReceived for every datagram
        /// on a background thread. An adapter that is not found joins no group.
        /// </summary>
        public void startListen()
        {
            client.Client.Bind(new IPEndPoint(IPAddress.Any, _port));
            if (_multicast)
            {
                try
                {
                    client.JoinMulticastGroup(IPAddress.Parse(_group), Utils.GetNicIPAddress(_nic));
                }
                catch (Exception e)
                {
                    Console.WriteLine("mdnsListener: no group joined on {0}: {1}", _nic, e.Message);
                }
            }
            new Thread(Receive) { IsBackground = true }.Start();
        }

        private void Receive()
        {
            while (true)
            {
                IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                byte[] message;
                try
                {
                    message = client.Receive(ref sender);
                }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionReset)
                {
                    // An ICMP "port unreachable" for an earlier send; the socket is still open.
                    continue;
                }
                catch (Exception)
                {
                    // The client was closed.
                    return;
                }
                try
                {
                    msgReceived?.Invoke(this, new MessageEventArgs { RemoteEndPoint = sender, Message = message });
                }
                catch (Exception e)
                {
                    Console.WriteLine("mdnsListener handler: " + e.ToString());
                }
            }
        }

        /// <summary>
        /// Sends the text as Windows-1252 from this listener's client, as SendRNetCommand does.
        /// </summary>
        public void mdnsSender(string message, string ip, int port)
        {
            try
            {
                byte[] sendBuff = Encoding.GetEncoding("Windows-1252").GetBytes(message);
                client.Send(sendBuff, sendBuff.Length, new IPEndPoint(IPAddress.Parse(ip), port));
            }
            catch (Exception e)
            {
                Console.WriteLine("mdnsSender(): " + e.ToString());
            }
        }
    }
}
