// Stand-in for one RNet unit, which can't be had here. It listens for RNet commands on UDP port
// 18700 of the address it is given, keeps its gains, levels, phantoms and routes, and answers each
// command at the reply address: ACK with the command or query result, NAK for anything else.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RNetDevice
{
    public class RNetUnit : IDisposable
    {
        // Route names in flag order: the first is r1, the flag QR sends first.
        private static readonly string[] RouteNames = { "MRR", "MRL", "MLR", "MLL", "RRR", "RRL", "RLR", "RLL" };

        private UdpClient socket;
        private IPEndPoint replyTo;
        private string model;
        public int[] gains;
        public int[] levels;
        public int[] phantoms;
        public int[] routes = new int[8];

        /// <summary>
        /// A unit at address:18700 with the given channel counts, answering to replyTo. Answers to
        /// a multicast group leave by the loopback interface only.
        /// </summary>
        public RNetUnit(IPAddress address, IPEndPoint replyTo, string model, int inputs, int outputs, int phantomChannels)
        {
            this.replyTo = replyTo;
            this.model = model;
            gains = Enumerable.Repeat(1, inputs).ToArray();
            levels = new int[outputs];
            phantoms = new int[phantomChannels];
            socket = new UdpClient(new IPEndPoint(address, 18700));
            socket.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.Loopback.GetAddressBytes());
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            Encoding text = Encoding.GetEncoding("Windows-1252");
            while (true)
            {
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                byte[] reply;
                try
                {
                    reply = text.GetBytes(Answer(text.GetString(socket.Receive(ref from))));
                    socket.Send(reply, reply.Length, replyTo);
                }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionReset)
                {
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// The reply to one command, after applying it.
        /// </summary>
        public string Answer(string command)
        {
            lock (this)
            {
                string body = command.Length >= 2 ? Reply(command) : null;
                return body == null ? "NAK" + command : "ACK" + body;
            }
        }

        private string Reply(string command)
        {
            string args = command.Substring(2);
            int channel;
            int value;
            switch (command.Substring(0, 2))
            {
                case "QC":
                    return args == "" ? "QC" + model + ":1.0:IO-" + gains.Length + "-" + levels.Length + ":P" + phantoms.Length : null;
                case "QG":
                    return args == "" ? "QG" + Channels(gains, "") : null;
                case "QL":
                    return args == "" ? "QL" + Channels(levels, "-000") : null;
                case "QP":
                    return args == "" ? "QP" + Channels(phantoms, "") : null;
                case "QR":
                    return args == "" ? "QR" + string.Concat(routes) + " " : null;
                case "SG":
                    return Set(gains, args, 1, 0, 4, 1, command);
                case "GG":
                    return SetAll(gains, args, 1, 0, 4, 1, command);
                case "SL":
                    return Set(levels, args, 2, 0, 60, 0, command);
                case "GL":
                    return SetAll(levels, args, 2, 0, 60, 0, command);
                case "SP":
                    return Set(phantoms, args, 1, 0, 1, 0, command);
                case "GP":
                    return SetAll(phantoms, args, 1, 0, 1, 0, command);
                case "SR":
                    channel = Array.IndexOf(RouteNames, args.Length == 4 ? args.Substring(0, 3) : "");
                    if (channel < 0 || !Digits(args.Substring(3), 1, 0, 1, out value))
                    {
                        return null;
                    }
                    routes[channel] = value;
                    return command;
                default:
                    return null;
            }
        }

        /// <summary>
        /// "C" + channel number + value for each channel, then one space; format pads the value.
        /// </summary>
        private static string Channels(int[] values, string format)
        {
            return string.Concat(values.Select((v, i) => "C" + (i + 1) + (format == "" ? v.ToString() : v.ToString(format)))) + " ";
        }

        private static bool Digits(string text, int length, int min, int max, out int value)
        {
            value = 0;
            return text.Length == length && text.All(char.IsDigit) && int.TryParse(text, out value) && value >= min && value <= max;
        }

        private static string Set(int[] values, string args, int length, int min, int max, int offset, string command)
        {
            int value;
            if (args.Length < 1 || !char.IsDigit(args[0]) || args[0] - '0' >= values.Length || !Digits(args.Substring(1), length, min, max, out value))
            {
                return null;
            }
            values[args[0] - '0'] = value + offset;
            return command;
        }

        private static string SetAll(int[] values, string args, int length, int min, int max, int offset, string command)
        {
            int value;
            if (!Digits(args, length, min, max, out value))
            {
                return null;
            }
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = value + offset;
            }
            return command;
        }

        public void Dispose()
        {
            socket.Close();
        }
    }
}
