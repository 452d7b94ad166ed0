/*
 * Tests mdnsListener on its own. A loopback UdpClient sends datagrams to port 47001, and each
 * msgReceived event is queued for the test to inspect. The file also checks the bytes mdnsSender
 * puts on the wire and the address list RangeFinder builds.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using GalnoTor;
using Xunit;

namespace GarroTro.Tests
{
    public class ListenerTests : IDisposable
    {
        private const int Port = 47001;
        private mdnsListener listener = new mdnsListener("239.254.50.0", Port, false, "no such adapter");
        private ConcurrentQueue<MessageEventArgs> received = new ConcurrentQueue<MessageEventArgs>();
        /// <summary>
        /// Port 0 lets the system choose a free port, which the tests read back from LocalEndPoint.
        /// </summary>
        private UdpClient sender = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));

        public ListenerTests()
        {
            listener.msgReceived += (s, e) => received.Enqueue(e);
        }

        public void Dispose()
        {
            listener.client.Close();
            sender.Close();
        }

        private void Send(params byte[] data)
        {
            sender.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, Port));
        }

        [Fact]
        public void ADatagramReachesMsgReceivedWithItsSenderAndBytes()
        {
            listener.startListen();
            Send(1, 2, 3);
            Assert.True(Shared.Until(() => received.Count == 1));
            MessageEventArgs e = received.Single();
            Assert.Equal(new byte[] { 1, 2, 3 }, e.Message);
            Assert.Equal(((IPEndPoint)sender.Client.LocalEndPoint).Port, e.RemoteEndPoint.Port);
            Assert.Equal(IPAddress.Loopback, e.RemoteEndPoint.Address);
        }

        [Fact]
        public void AHandlerThatThrowsDoesNotStopTheListener()
        {
            // This handler is added after the queuing one, so both datagrams are still queued.
            // Reaching a count of 2 shows that the listener kept receiving after the first
            // exception.
            listener.msgReceived += (s, e) => { throw new InvalidOperationException("handler fault"); };
            listener.startListen();
            Send(1);
            Send(2);
            Assert.True(Shared.Until(() => received.Count == 2));
        }

        [Fact]
        public void MdnsSenderSendsTheTextAsWindows1252()
        {
            sender.Client.ReceiveTimeout = 3000;
            int port = ((IPEndPoint)sender.Client.LocalEndPoint).Port;
            // In Windows-1252, "é" is 0xE9 and "€" is 0x80, while the ASCII letters keep their
            // byte values.
            listener.mdnsSender("SL0\u00e9\u20ac", "127.0.0.1", port);
            IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
            Assert.Equal(new byte[] { 0x53, 0x4C, 0x30, 0xE9, 0x80 }, sender.Receive(ref from));
        }

        [Fact]
        public void RangeFinderListsEveryAddressInclusiveAcrossAnOctet()
        {
            var range = new SocketServices.RangeFinder().GetIPRange(IPAddress.Parse("10.0.0.254"), IPAddress.Parse("10.0.1.1")).ToList();
            Assert.Equal(new[] { "10.0.0.254", "10.0.0.255", "10.0.1.0", "10.0.1.1" }, range);
        }
    }
}
