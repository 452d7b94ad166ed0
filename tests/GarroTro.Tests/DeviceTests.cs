/*
 * Runs a danteUnit against an in-process RNetUnit on loopback. Commands from SendRNetCommand are
 * expected to reach the device. The device's answers go to port 9000, where an mdnsListener
 * applies them to the unit and queues them in seen. Send waits for each answer before sending the
 * next, so assertions read state only after the replies are applied. Tests set the device's arrays
 * directly, then check queries, presets, undo, NAK handling and the Dante requests.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using GalnoTor;
using LorlaRix;
using RNetDevice;
using Xunit;

namespace GarroTro.Tests
{
    /// <summary>
    /// A danteUnit talking to the RNet device stand-in on 127.0.0.1, its replies read by an
    /// mdnsListener on port 9000 as MainWindow reads them.
    /// </summary>
    public class DeviceTests : IDisposable
    {
        /// <summary>
        /// Each test gets a new instance, so this device starts with gains of 1 and every level,
        /// phantom and route at 0. Dispose frees its port for the next test.
        /// </summary>
        private RNetUnit device = new RNetUnit(IPAddress.Loopback, new IPEndPoint(IPAddress.Loopback, 9000), "DD-RN31", 2, 2, 2);
        private mdnsListener replies = new mdnsListener("239.254.50.0", 9000, false, "no such adapter");
        private ConcurrentQueue<string> seen = new ConcurrentQueue<string>();
        private danteUnit unit;

        public DeviceTests()
        {
            Shared.PrepareData();
            // c is the listener, so the unit's packets go out from the listener's socket, as the
            // last test checks through the source port.
            unit = new danteUnit { Name = "AMP-1", IpAddress = "127.0.0.1", c = replies };
            replies.msgReceived += (s, e) =>
            {
                string msg = Encoding.GetEncoding("Windows-1252").GetString(e.Message);
                if (msg.StartsWith("ACKQC"))
                {
                    // Capabilities must hold the whole reply text before ProcessRNetResponse reads
                    // it.
                    unit.Capabilities = msg;
                }
                unit.ProcessRNetResponse(msg);
                // The message is queued only after it has been processed, so Send's wait ends only
                // once the unit's state reflects it.
                seen.Enqueue(msg);
            };
            replies.startListen();
        }

        public void Dispose()
        {
            replies.client.Close();
            device.Dispose();
        }

        /// <summary>
        /// Sends each command with SendRNetCommand and waits for its answer to be processed.
        /// </summary>
        private void Send(params string[] commands)
        {
            foreach (string command in commands)
            {
                // Only answers after this point count. An answer matches when its text after "ACK"
                // or "NAK" starts with the command, e.g. "SL142" is answered by "ACKSL142".
                int before = seen.Count;
                unit.SendRNetCommand(command);
                Assert.True(Shared.Until(() => seen.Skip(before).Any(m => m.Substring(3).StartsWith(command))), "no answer to " + command);
            }
        }

        private void SetDevice(int[] gains, int[] levels, int[] phantoms, int[] routes)
        {
            // Replacing the arrays also changes the channel counts that QC reports.
            device.gains = gains;
            device.levels = levels;
            device.phantoms = phantoms;
            device.routes = routes;
        }

        [Fact]
        public void AQcReplySetsTheChannelCounts()
        {
            Send("QC");
            Assert.Equal(2, unit._channelsin);
            Assert.Equal(2, unit._channelsout);
            Assert.True(unit.isEzDevice);
            Assert.Equal("1.0", unit.RNetVersion);
            Assert.Equal("ACKQCDD-RN31:1.0:IO-2-2:P2", unit.Capabilities);
        }

        [Fact]
        public void TheQueriedStateIsSavedAsAPresetAndLoadsBackIntoTheDevice()
        {
            SetDevice(new[] { 3, 5 }, new[] { 50, 7 }, new[] { 1, 0 }, new[] { 1, 0, 0, 1, 0, 0, 0, 1 });
            Send("QC", "QG", "QL", "QP", "QR");
            // Gains appear as one below the device value, because SG adds 1 to the sent digit: 3
            // and 5 give G:0-2 and G:1-4. Levels appear as two digits. Routes are listed from the
            // last flag to the first: the flags 1,0,0,1,0,0,0,1 give RLL-1 first and MRR-1 last.
            string preset = unit.StateToPreset();
            Assert.Equal(" {G:0-2}{G:1-4}{L:0-50}{L:1-07}{P:0-1}{P:1-0}{R:RLL-1}{R:RLR-0}{R:RRL-0}{R:RRR-0}{R:MLL-1}{R:MLR-0}{R:MRL-0}{R:MRR-1}", preset);

            Datamanager.Initialize("device site");
            Datamanager.SavePreset("device site", "Show", unit.Model, unit.mac, preset);
            SetDevice(new[] { 1, 1 }, new[] { 0, 0 }, new[] { 0, 0 }, new int[8]);
            unit.LoadPreset(Datamanager.GetPreset("device site", "Show", unit.Model));

            // Waits for the three set route flags, then reads the other arrays.
            Assert.True(Shared.Until(() => device.routes[0] == 1 && device.routes[3] == 1 && device.routes[7] == 1));
            Assert.Equal(new[] { 3, 5 }, device.gains);
            Assert.Equal(new[] { 50, 7 }, device.levels);
            Assert.Equal(new[] { 1, 0 }, device.phantoms);
            Assert.Equal(new[] { 1, 0, 0, 1, 0, 0, 0, 1 }, device.routes);
        }

        [Fact]
        public void UndoPresetBringsBackTheSavedState()
        {
            SetDevice(new[] { 2, 4 }, new[] { 10, 20 }, new[] { 0, 1 }, new[] { 0, 1, 0, 0, 0, 0, 1, 0 });
            Send("QC", "QG", "QL", "QP", "QR");
            unit.SaveState();
            // GG0 sets both gains to 1, GL33 sets both levels to 33, GP0 clears both phantoms, and
            // SRMRL0 clears routes[1].
            Send("GG0", "GL33", "GP0", "SRMRL0");
            Assert.Equal(new[] { 33, 33 }, device.levels);

            Assert.True(unit.UndoPreset());
            Assert.True(Shared.Until(() => device.routes[1] == 1));
            Assert.Equal(new[] { 2, 4 }, device.gains);
            Assert.Equal(new[] { 10, 20 }, device.levels);
            Assert.Equal(new[] { 0, 1 }, device.phantoms);
            Assert.Equal(new[] { 0, 1, 0, 0, 0, 0, 1, 0 }, device.routes);
        }

        [Fact]
        public void UndoWithNoSavedStateSendsNothing()
        {
            // Without a prior SaveState, UndoPreset returns false.
            Assert.False(unit.UndoPreset());
        }

        [Fact]
        public void SendRNetCommandSetsALevelAndTheReplyStoresIt()
        {
            // SL142 sets channel index 1 to 42. The unit is expected to store that level as "042".
            Send("SL142");
            Assert.Equal(new[] { 0, 42 }, device.levels);
            Assert.Equal("042", unit._l2);
        }

        [Fact]
        public void ANakChangesNothing()
        {
            device.levels = new[] { 5, 6 };
            // 99 is above the level maximum of 60, so the device NAKs it. The unit keeps the "006"
            // it read from QL.
            Send("QC", "QL", "SL199");
            Assert.StartsWith("NAKSL199", seen.Last());
            Assert.Equal(new[] { 5, 6 }, device.levels);
            Assert.Equal("006", unit._l2);
        }

        [Fact]
        public void PhantomsReadFromQpKeepTheirValuesAfterOneSp()
        {
            device.phantoms = new[] { 0, 0 };
            // SP10 sets phantom 1 to 0, so both phantoms stay 0.
            Send("QC", "QG", "QL", "QP", "SP10");
            Assert.Contains("{P:0-0}{P:1-0}", unit.StateToPreset());
        }

        [Fact]
        public void AGroupPhantomIsStoredAsSent()
        {
            // No QP is sent here, so the phantom values in the preset can come only from the GP1
            // reply.
            Send("QC", "QG", "QL", "GP1");
            Assert.Contains("{P:0-1}{P:1-1}", unit.StateToPreset());
        }

        [Fact]
        public void DanteRequestsGoOutThroughTheBoundListener()
        {
            using (UdpClient dante = new UdpClient(new IPEndPoint(IPAddress.Loopback, 4440)))
            {
                // The 3000 ms timeout makes a missing packet throw instead of hanging the test.
                dante.Client.ReceiveTimeout = 3000;
                unit.RequestStatus();
                unit.RequestRecievers();
                unit.RequestTransmitters();
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                // BitConverter.ToString gives the command bytes 6 and 7 as e.g. "10-03". They are
                // sorted because the order of arrival is not checked.
                var commands = Enumerable.Range(0, 3).Select(i => BitConverter.ToString(dante.Receive(ref from), 6, 2)).OrderBy(c => c);
                Assert.Equal(new[] { "10-03", "20-00", "30-00" }, commands);
                // from keeps the last sender, whose port 9000 shows the request left through the
                // listener's socket.
                Assert.Equal(9000, from.Port);
            }
        }
    }
}
