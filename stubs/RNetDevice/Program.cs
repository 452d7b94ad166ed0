// Stand-in for one RNet unit, which can't be had here: runs an RNetUnit until Enter is pressed.
// Usage: RNetDevice.exe ADDRESS [MODEL INPUTS OUTPUTS PHANTOMS] [REPLYHOST:PORT]
using System;
using System.Net;

namespace RNetDevice
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: RNetDevice ADDRESS [MODEL INPUTS OUTPUTS PHANTOMS] [REPLYHOST:PORT]");
                return;
            }
            string model = args.Length >= 5 ? args[1] : "DD-RN31";
            int inputs = args.Length >= 5 ? int.Parse(args[2]) : 2;
            int outputs = args.Length >= 5 ? int.Parse(args[3]) : 2;
            int phantoms = args.Length >= 5 ? int.Parse(args[4]) : 2;
            string[] reply = (args.Length == 2 || args.Length == 6 ? args[args.Length - 1] : "239.254.50.0:9000").Split(':');
            using (new RNetUnit(IPAddress.Parse(args[0]), new IPEndPoint(IPAddress.Parse(reply[0]), int.Parse(reply[1])), model, inputs, outputs, phantoms))
            {
                Console.WriteLine("RNet unit {0} on {1}:18700, answering to {2}:{3}. Enter ends it.", model, args[0], reply[0], reply[1]);
                Console.ReadLine();
            }
        }
    }
}
