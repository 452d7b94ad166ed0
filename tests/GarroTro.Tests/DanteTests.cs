/*
 * Feeds hand-built Dante reply packets to danteUnit.ParseDanteResponse and checks which fields
 * each command code fills. Packet puts the command big-endian in bytes 6 and 7 and writes ASCII
 * strings at chosen offsets, leaving every other byte zero unless a test sets it. Each test
 * therefore pins the exact offsets the parser is expected to read.
 */
using System.Collections.Generic;
using System.Text;
using GalnoTor;
using Xunit;

namespace GarroTro.Tests
{
    public class DanteTests
    {
        /// <summary>
        /// xUnit builds a new DanteTests for each test, so every test starts from a fresh unit.
        /// </summary>
        private danteUnit unit = new danteUnit { Name = "AMP-1" };

        /// <summary>
        /// stringsAt alternates offset and text: (60, "Ch1", 64, "Ch2") writes Ch1 from byte 60 and
        /// Ch2 from byte 64. Command 0x3000 gives p[6] = 0x30 and p[7] = 0x00.
        /// </summary>
        private static byte[] Packet(int length, int command, params object[] stringsAt)
        {
            byte[] p = new byte[length];
            p[6] = (byte)(command >> 8);
            p[7] = (byte)command;
            for (int i = 0; i < stringsAt.Length; i += 2)
            {
                Encoding.ASCII.GetBytes((string)stringsAt[i + 1]).CopyTo(p, (int)stringsAt[i]);
            }
            return p;
        }

        [Fact]
        public void TheUserSetNameComesFrom1003()
        {
            unit.ParseDanteResponse(Packet(100, 0x1003, 44, "Stage-Amp"));
            Assert.Equal("Stage-Amp", unit.UserSetName);
            Assert.Equal("Stage-Amp", unit.DeviceName());
            Assert.Equal("online", unit.NetStatus);
        }

        [Fact]
        public void TransmittersComeFrom2000()
        {
            unit.ParseDanteResponse(Packet(68, 0x2000, 60, "Ch1", 64, "Ch2"));
            Assert.Equal(new List<string> { "Ch1", "Ch2" }, unit.transmitters);
        }

        [Fact]
        public void ReceiversComeFrom3000WithTheirSources()
        {
            byte[] p = Packet(140, 0x3000, 100, "AMP-2", 110, "Out1", 120, "In1", 130, "In2");
            // Byte 10 holds the receiver count, and single bytes 19, 21, 23 and 43 hold string
            // offsets. The test expects In1 to map to the device at 100 and the channel at 110.
            // In2 has no source offsets set, so it is expected to map to "".
            p[10] = 2;
            p[19] = 100;
            p[21] = 110;
            p[23] = 120;
            p[43] = 130;
            bool updated = false;
            unit.deviceUpdated += (s, e) => updated = true;
            unit.ParseDanteResponse(p);
            Assert.Equal(new Dictionary<string, string> { { "In1", "AMP-2@Out1" }, { "In2", "" } }, unit.receivers);
            Assert.True(updated);
        }

        [Fact]
        public void DeviceInfoGivesTheModelAndMakers()
        {
            byte[] p = Packet(240, 0x0000, 32, "Maker", 76, "ELRIVEL", 204, "DD-RN31");
            p[27] = 192;
            unit.ParseDanteResponse(p);
            Assert.Equal("DD-RN31", unit.Model);
            Assert.Equal("Maker", unit.mfr);
            Assert.Equal("ELRIVEL", unit.mfr2);
        }

        [Fact]
        public void AShortPacketIsIgnored()
        {
            // Seven bytes end at index 6, so the second command byte at index 7 is absent. The
            // test expects the status "error" and no name to be set.
            unit.ParseDanteResponse(new byte[] { 0x27, 0x29, 0, 10, 0, 0xc5, 0x10 });
            Assert.Equal("error", unit.NetStatus);
            Assert.Null(unit.UserSetName);
        }
    }
}
