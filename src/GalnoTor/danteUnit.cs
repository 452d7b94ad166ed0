using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Resources;
using System.Security.Policy;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Media.Media3D;
using GarroTro;
using static System.Net.Mime.MediaTypeNames;

namespace GalnoTor
{
   public class danteUnit
   {
        /// <summary>
        /// Pending commands; each processed reply removes the first entry whose command equals the
        /// reply's two-letter code.
        /// </summary>
        public List<DeviceCommand> commands = new List<DeviceCommand>();
        string _ipaddress = "";
        /// <summary>
        /// Set from the first ':' field of a QC capabilities reply.
        /// </summary>
        public string _rdlreportedmodel = "";
        /// <summary>
        /// _phantoms, _gains, _levels and _routes hold either the reply text after its two-letter
        /// code or a string rebuilt from the per-channel fields after a set reply; StateToPreset
        /// parses these strings, not the per-channel fields.
        /// </summary>
        private string _phantoms { get; set; } = "";
        private string _p1 { get; set; } = "0";
        private string _p2 { get; set; } = "0";
        private string _p3 { get; set; } = "0";
        private string _p4 { get; set; } = "0";
        private string _gains { get; set; } = "";
        /// <summary>
        /// Hold single-digit gain text as reported in query replies; the SG branch adds one to the
        /// value it receives before storing it here.
        /// </summary>
        public string _g1 { get; set; } = "0";
        public string _g2 { get; set; } = "0";
        public string _g3 { get; set; } = "0";
        public string _g4 { get; set; } = "0";
        private string _levels { get; set; } = "";
        /// <summary>
        /// Kept zero-padded to three characters, so a level of 45 is stored as "045".
        /// </summary>
        public string _l1 { get; set; } = "000";
        public string _l2 { get; set; } = "000";
        public string _l3 { get; set; } = "000";
        public string _l4 { get; set; } = "000";
        private string _routes { get; set; } = "";
        /// <summary>
        /// Each holds one route character; StateToPreset and the SR branch pair _r1 with MRR and
        /// _r8 with RLL, the reverse of the order a QR reply lists them.
        /// </summary>
        private string _r1 { get; set;} = "0";
        private string _r2 { get; set;} = "0";
        private string _r3 { get; set; } = "0";
        private string _r4 { get; set;} = "0";
        private string _r5 { get; set; } = "0";
        private string _r6 { get; set; } = "0";
        private string _r7 { get; set;} = "0";
        private string _r8 { get; set; }= "0";
        /// <summary>
        /// Second ':' field of the QC reply, exposed as RNetVersion.
        /// </summary>
        private string _ezversion { get; set;} = "";
        public string status {get; set;} = "error";
        public string mac {get; set;} = "";
        public bool loadedFromDB;
        public event EventHandler<DeviceUpdatedEventArgs> deviceUpdated;
        public bool isDanteDevice {get; set;} = true;
        public bool isVisible { get; set;} = true;
        /// <summary>
        /// RequestDanteRefresh sends only while this is above zero.
        /// </summary>
        public int enableDantePolling {get; set;} = 1;
        string _model ="";
        /// <summary>
        /// Starts as "error"; ParseDanteResponse sets it to "online" through NetStatus.
        /// </summary>
        string _netstatus {get; set;} = "error";
        public string mfr {get; set;} = "";
        public string mfr2 {get; set;} = "";
        public string keywords {get; set;} = "";

        public danteUnit()
        {
            me = this;
        }
        danteUnit me {get; set;}

        //Name from Mdns advetisement
        public string Name {get; set;}

        // userset NAme from Dante
        public string UserSetName {get; set;}
        /// <summary>
        /// Raises deviceUpdated only when the new address differs, so reassigning the same address
        /// is silent. Every sender below validates this value before use.
        /// </summary>
        public string IpAddress 
        {
            get
            {       
                return  _ipaddress;
            }
            set
             {
                if(_ipaddress != value)
                {
                    _ipaddress = value; 
                    OnDeviceUpdated(EventArgs.Empty, this);

                }
            }
        }

        public string IPv6 {get; set;}

        string _capabilities {get; set;}

        /// <summary>
        /// The setter skips the first three characters and accepts only a "QC" code at index 3; any
        /// other value is dropped without being stored. The text from index 5 is split on ':' into
        /// model, version, a channel field and a phantom field.
        /// </summary>
        public string Capabilities
        {
            get
            {
                return _capabilities;
            }

            set
            {
                string cap = value.Substring(3, 2);
                string[] caps = value.Substring(5).Split(':');


                if(cap == "QC")
                {
                    _capabilities = value;
                    isEzDevice = true;
                    _ezversion = caps[1];
                    _rdlreportedmodel = caps[0];
                    // Input and output counts are single characters at offsets 3 and 5 of the
                    // third field, and the phantom count is offset 1 of the fourth, so each count
                    // is one digit from 0 to 9. A missing field throws IndexOutOfRangeException
                    // and a non-digit throws FormatException.
                    _channelsin = Convert.ToUInt16(caps[2].Substring(3, 1));
                    _channelsout = Convert.ToUInt16(caps[2].Substring(5, 1));
                    _channelsphantom = Convert.ToUInt16(caps[3].Substring(1, 1));
                    OnDeviceUpdated(EventArgs.Empty, this);
                }
            }
        }
        /// <summary>
        /// These counts bound the QG, QL and QP parsing loops, and _channelsout also limits the
        /// level entries in StateToPreset. They stay 0 until a QC reply is stored, so query replies
        /// fill no per-channel fields before that.
        /// </summary>
        public int _channelsin {get; set;}
        public int _channelsout {get; set;} 
        int _channelsphantom {get; set;}
        public string Phantoms
        {
            get {return _phantoms;}
        }
        public string Gains
        {
            get {return _gains;}
        }
        public string Levels
        {
            get {return _levels;}
        }
        public string Routes
        {
            get {return _routes;}
        }
        /// <summary>
        /// Replaced wholesale by each 0x2000 message; null until the first one arrives.
        /// </summary>
        public List<string> transmitters {get; set;}
        /// <summary>
        /// Built by danteGetReceivers; null until the first 0x3000 message.
        /// </summary>
        public Dictionary<string, string> receivers {get; set;}
        string _mac {get; set;}

        public string tags {get; set;}
        public string LastKnownState {get; set;}
        /// <summary>
        /// Preset string written by SaveState and replayed by UndoPreset.
        /// </summary>
        public string _deviceundostate {get; set;}

        string _version {get; set;}
        public bool isEzDevice {get; set;}
        public string EzStatus {get; set;}

        public int enableRNetPolling {get; set;}
        public string danteStatus {get; set;}

        /// <summary>
        /// Reset to 0 whenever NetStatus changes value.
        /// </summary>
        public int _tempstatus {get; set;} = 0;

        /// <summary>
        /// Only a real change raises deviceUpdated and resets _tempstatus to 0.
        /// </summary>
        public string NetStatus
        {
            get {return _netstatus;}
            set {
                if(value != _netstatus){
                    {
                        _netstatus = value;
                         OnDeviceUpdated(EventArgs.Empty, this);
                          _tempstatus = 0;
                        }
                    }
                }
            }

        /// <summary>
        /// Raises deviceUpdated on every assignment, even when the value is unchanged.
        /// </summary>
        public string Model
        {
            get {return _model;}
            set{_model = value;
            OnDeviceUpdated(EventArgs.Empty, this);
            }
        }

        public string Version
        {
            get
            {
                return _version;
            }
        }
        public string RNetVersion
        {
            get
            {return _ezversion;}
        }

        /// <summary>
        /// Listener whose client and mdnsSender are used by UnitId, RequestStatus,
        /// RequestRecievers, RequestTransmitters and LoadPreset.
        /// </summary>
        public mdnsListener c{get; set;}

        /// <summary>
        /// Sends one text command as a single datagram to port 18700 from a new UdpClient that is
        /// disposed after the send. No reply is read here, and errors are written to the console
        /// instead of thrown.
        /// </summary>
        public void SendRNetCommand(string message)
        {
            if (!Utils.ValidateIPv4(this.IpAddress))
            {
                return;
            } 
            else if(IpAddress == "0.0.0.0" || string.IsNullOrEmpty(IpAddress))
            {
                return;
            } 
            else
            {
                try
                {
                    using (UdpClient client = new UdpClient())
                    {
                        Byte[] sendBuff;

                        // Windows-1252 maps each character to one byte, so a command such as
                        // "SG02" becomes four bytes.
                        sendBuff = Encoding.GetEncoding("Windows-1252").GetBytes(message);


                        client.Send(sendBuff, sendBuff.Length, new IPEndPoint(IPAddress.Parse(this.IpAddress), 18700));
                    }
                }
                catch(Exception e)
                {
                    Console.WriteLine("SendRNCommand(): " + e.ToString());
                }
            }
        }

        /// <summary>
        /// Sends the "QC" query, the same code the Capabilities setter accepts.
        /// </summary>
        public void PollRNetStatus()
        {
            if (!Utils.ValidateIPv4(this.IpAddress))
            {
                return;
            } 
            else if(IpAddress == "0.0.0.0")
            {
                return;
            }
            else
            {
                Console.WriteLine("   PollRNetStatus()->{0}", IpAddress);
               try
                {
                    this.SendRNetCommand("QC");
               }
                catch(Exception e)
               {
                   Console.WriteLine("SendRNetCommand: "+e.ToString());
               }
            }
                       
        }
        

        public string Poll()
        {
            return "polo";
        }

        /// <summary>
        /// Prefers the name set on the device and falls back to the advertised Name, which can
        /// itself be null.
        /// </summary>
        public string DeviceName()
        {
            if(string.IsNullOrEmpty(UserSetName))
            {
                return Name;
            }
            else
            {
                return UserSetName;
            }
        }

        /// <summary>
        /// Reads the string as pairs of hex digits, so "27ff" gives {0x27, 0xFF}; an odd length
        /// makes the last Substring throw, and a non-hex pair throws FormatException.
        /// </summary>
        static byte[] StringToByteArray(string hex) {
        return Enumerable.Range(0, hex.Length)
                         .Where(x => x % 2 == 0)
                         .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                         .ToArray();
    }




    /// <summary>
    /// Queries gains, levels, phantoms and routes in that order. Replies are not awaited here; the
    /// QG, QL, QP and QR branches of ProcessRNetResponse parse them.
    /// </summary>
    public void RequestRNetState()
    { 
            if (!Utils.ValidateIPv4(this.IpAddress))
            {
                return;
            } 
            else if(IpAddress == "0.0.0.0" || string.IsNullOrEmpty(IpAddress))
            {
                return;
            }

        this.SendRNetCommand("QG"); 
        // The 225 ms pauses space the datagrams apart, so the whole call blocks the calling thread
        // for about 900 ms.
        Thread.Sleep(225);
        this.SendRNetCommand("QL");
        Thread.Sleep(225);
        this.SendRNetCommand("QP");
        Thread.Sleep(225);
        this.SendRNetCommand("QR");
        Thread.Sleep(225);
        
    }

    /// <summary>
    /// Builds a preset from the cached reply strings: gain, level and phantom entries, then eight
    /// route entries when routes are known. The result starts with a space, e.g. "
    /// {G:0-2}{L:0-45}{P:0-1}{R:RLL-1}", which LoadPreset turns back into set commands. Returns ""
    /// for a device not marked isEzDevice or when all four strings are empty.
    /// </summary>
    public string StateToPreset()
    {
       if(!isEzDevice) {return "";}
       if(string.IsNullOrEmpty(_gains + _levels + _phantoms + _routes))
       {
        _gains = "";
        Console.Write("empty gain String");
        return "";
       }
       char[] gainstringchars = _gains.ToCharArray();
       List<preset> response = new List<preset>();

       bool done = false;
       int i = 0; //gain string Index
       while(!done)
       {
        // The loop ends once the index reaches the final character, which is the trailing space,
        // or at once when no gain reply has arrived and the string is empty.
        // Each pass reads "C", then the channel digit, then the value digit. "C13C25 " becomes
        // {G:0-2}{G:1-4}, with both channel and value lowered by one.
        if(i>=gainstringchars.Length-1) {done=true;}
        else
        {
            preset p = new preset();
            p.command = "G";
            i++;
            p.channel = gainstringchars[i].ToString();
            i++;
            p.channel = (Convert.ToUInt16(p.channel)-1) +"";
            
            p.val = gainstringchars[i].ToString();
            p.val = (Convert.ToUInt16(p.val) - 1) +"";
            
            Console.WriteLine("p.channel {0} p.val {1} i:{2} ", p.channel, p.val, i);
            i++;
            response.Add(p);
        }
       }

       // Once any cached string is present, an empty level or phantom string throws, and SaveState
       // passes that exception to its caller.
       if(string.IsNullOrEmpty(_levels))
       {
        throw new Exception("Empty Level String");
       }
       gainstringchars = _levels.ToCharArray();
       i= 0;
       done = false;
       int co = 0;//channelcount

       // Each level entry spans six characters, as in "C1-045": the channel digit is at offset 1
       // and only the last two level digits are kept, so "C1-045" becomes {L:0-45}. The loop stops
       // after _channelsout entries or when the index reaches the final character.
       while(!done)
       {
        if(co<this._channelsout)
        {
            if(i == gainstringchars.Length-1) {done=true;}
            else
            {
                preset p = new preset();
                p.command = "L";
                i++;
                p.channel = gainstringchars[i].ToString();
                i++;
                i++; //there is also a - after channel number
                p.channel = (Convert.ToUInt16(p.channel)-1) +"";
                p.val = gainstringchars[i+1].ToString() + gainstringchars[i+2].ToString(); //three char string for each level
                i++;
                i++;
                i++;
                response.Add(p);
                co++;
            }
        }
        else {done=true;}
       }

       if(string.IsNullOrEmpty(_phantoms))
       {
        throw new Exception("Empty Phantom String");
       }
       gainstringchars = _phantoms.ToCharArray();
       done = false;
       i = 0;
       // Phantom entries read like gains, "C" then channel then value, but only the channel is
       // lowered by one, so "C11C20 " becomes {P:0-1}{P:1-0}.
       while(!done)
       {
        if(i==gainstringchars.Length-1) {done=true;}
        else
        {
            preset p = new preset();
            p.command = "P";
            i++;
            p.channel = gainstringchars[i].ToString();
            i++;
            p.channel = (Convert.ToUInt16(p.channel)-1) +"";
            p.val = gainstringchars[i].ToString();
            p.val = Convert.ToUInt16(p.val)+"";
            i++;
            response.Add(p);
        }
       }

       //SAVE ROUTES

       if(!string.IsNullOrEmpty(_routes))
       {
        // Route entries run from _r8 down to _r1 under the names the SR branch uses, so {R:RLL-1}
        // replays as "SRRLL1" and sets _r8 again.
        for(int i1 = 0; i1 < 8; i1++)
        {
            preset p =  new preset();
            p.command = "R";
            switch (i1)
            {
                case 0:
                p.channel = "RLL";
                p.val = _r8;
                break;
                case 1:
                p.channel = "RLR";
                p.val = _r7;
                break;
                case 2:
                p.channel = "RRL";
                p.val = _r6;
                break;
                case 3:
                p.channel = "RRR";
                p.val = _r5;
                break;
                case 4:
                p.channel = "MLL";
                p.val = _r4;
                break;
                case 5:
                p.channel = "MLR";
                p.val = _r3;
                break;
                case 6:
                p.channel = "MRL";
                p.val = _r2;
                break;
                case 7:
                p.channel = "MRR";
                p.val = _r1;
                break;

            }
            response.Add(p);
        }
       }

        string message = " ";
        foreach(preset p in response)
        {
            message = message + "{" + p.command + ":" + p.channel + "-" +p.val + "}";
        }

        return message;
    }

    /// <summary>
    /// Parses one text reply. A reply starting with "NAK" is dropped; otherwise the first three
    /// characters are skipped and the next two are the command code. Query replies store the whole
    /// remainder and read per-channel fields from it, set replies update one field and rebuild the
    /// cached string, and every processed reply marks the device as isEzDevice.
    /// </summary>
    public void ProcessRNetResponse(string response)
    {
        
        // A reply shorter than three characters makes this Substring throw
        // ArgumentOutOfRangeException.
        if(response.Substring(0,3) == "NAK")
        {
            return;
        }
        response = response.Substring(3);
        string command = response.Substring(0,2);
        Console.WriteLine("  processing {0} for {1}", command, IpAddress);
        // Clears the first pending command whose code matches this reply.
        commands.Remove(    commands.Find(x => x.command == command   )        );
        isEzDevice = true;

        if(command == "QG")
        {
            
            // After the strip, response still begins with "QG", so the value digit of channel i
            // sits at 4 + 3*i; "QGC13C25 " gives _g1 = "3" and _g2 = "5". Channels at or beyond
            // _channelsin keep their old values.
            _gains = response.Substring(2);
            string g = "";
            for(int i = 0; i < _channelsin; i++)
            {
                g = response.Substring(4 + (i*3), 1);
                switch (i)
                {
                    case 0:
                    _g1 = g;
                    break;
                    case 1:
                    _g2 = g;
                    break;
                    case 2:
                    _g3 = g;
                    break;
                    case 3:
                    _g4 = g;
                    break;
                }
            }
        }
        
        if(command == "SG")
        {
           
            // The channel is at index 2 and a value digit at index 3, and the stored gain is that
            // digit plus one, so "SG02" sets _g1 to "3". The rebuilt _gains uses the "C13C2..."
            // form that StateToPreset parses, lowering the value by one again.
            string chan = response.Substring(2, 1);
            string val =(Convert.ToUInt16( response.Substring(3, 1))+1) + "";

            switch(chan)
            {
                case "0":
                _g1 = val;
                break;
                case "1":
                _g2 = val;
                break;
                case "2":
                _g3 = val;
                break;
                case "3":
                _g4 = val;     
                break;
                default:
                // A channel character other than 0 to 3 throws and abandons the rest of the reply.
                throw new Exception("Invalid Channel Specified chan:0");

            }
             _gains = "C1" + _g1 + "C2" + _g2+ "C3" + _g3 + "C4" + _g4 + " ";
        }

        if(command == "GG")
        {
            string chan = response.Substring(2, 1);
            string val =(Convert.ToUInt16( response.Substring(2, 1))+1) + "";
            _g1 = val;
            _g2 = val;
            _g3 = val;
            _g4 = val;  
            _gains = "C1" + _g1 + "C2" + _g2+ "C3" + _g3 + "C4" + _g4 + " ";
        }

        if (command == "QL")
        {
            // Level fields are six characters wide, so the three-digit level of channel i starts
            // at 5 + 6*i; "QLC1-045C2-060 " gives _l1 = "045" and _l2 = "060".
            _levels = response.Substring(2);
            string l = "";
            for(int i = 0; i <_channelsout; i++)
            {
                l = response.Substring( 5 + (i*6), 3);
                switch (i)
                {
                    case 0:
                    _l1 = l.PadLeft(3, '0');
                    break;
                    case 1:
                    _l2 = l.PadLeft(3, '0');
                    break;
                    case 2:
                    _l3 = l.PadLeft(3, '0');
                    break;
                    case 3:
                    _l4 = l.PadLeft(3, '0');
                    break;
                }
            }
        }

        if(command == "SL")
        {
            string chan = response.Substring(2, 1);
            // Two level digits follow the channel, so "SL045" sets _l1 to "045". The rebuilt
            // _levels uses the six-character "C1-045" layout that the QL branch and StateToPreset
            // read.
            UInt16 lvl = Convert.ToUInt16( response.Substring(3, 2));

            string val = lvl +"";
            switch (chan)
            {
                case "0":
                _l1 = val.PadLeft(3, '0');
                break;
                case "1":
                _l2 = val.PadLeft(3, '0');
                break;
                case "2":
                _l3 = val.PadLeft(3, '0');
                break;
                case "3":
                _l4 = val.PadLeft(3, '0');
                break;
                default:
                throw new Exception("Invalid Channel Specified chan:" + chan);
            }
             _levels = "C1-" + _l1 + "C2-" + _l2+ "C3-" +_l3 + "C4-" + _l4 + " ";
        }

        if(command == "GL")
        {
            string chan = response.Substring(2, 1);
            UInt16 lvl = Convert.ToUInt16( response.Substring(2));
            string val = lvl +"";
            _l1 = val.PadLeft(3, '0');
            _l2 = val.PadLeft(3, '0');
            _l3 = val.PadLeft(3, '0');
            _l4 = val.PadLeft(3, '0');
            _levels = "C1-" + _l1 + "C2-" + _l2 + "C3-" + _l3 + "C4-" + _l4 + " ";
        }

        if (command == "QP")
        {
            // Same layout as QG: channel i's state is at 4 + 3*i, read for up to _channelsphantom
            // channels.
            _phantoms = response.Substring(2);
            string p = "";
            for(int i = 0; i <_channelsphantom; i++)
            {
                p = response.Substring(4 + (  i  * 3), 1);
                switch (i)
                {
                    case 0:
                    _p1 = p;
                    break;
                    case 1:
                    _p2 = p;
                    break;
                    case 2:
                    _p3 = p;
                    break;
                    case 3:
                    _p4 = p;
                    break;
                }
            }
        }

        if(command == "SP")
        {
            string chan = response.Substring(2, 1);
            // Unlike SG, the value is stored as received, so "SP11" sets _p2 to "1".
            UInt16 val = Convert.ToUInt16( response.Substring(3, 1));
            string v = val +"";
            switch (chan)
            {
                case "0":
                _p1 = v;
                break;
                case "1":
                _p2 = v;
                break;
                case "2":
                _p3 = v;
                break;
                case "3":
                _p4 = v;
                break;
                default:
                throw new Exception("Invalid Channel Specified chan:0");
            }
             _phantoms = "C1" + _p1 + "C2" + _p2+ "C3" + _p3 + "C4" + _p4 + " ";
        }

        if(command == "GP")
        {
            string chan = response.Substring(2, 1);
            string val =Convert.ToUInt16( response.Substring(2, 1)) + "";
            this._p1 = val;
            this._p2 = val;
            this._p3 = val;
            this._p4 = val;
            _phantoms = "C1" + _p1 + "C2" + _p2+ "C3" + _p3 + "C4" + _p4 + " ";
        }

        if (command == "QR")
        {
            // The eight route characters follow the code directly, so "QR10000000" sets _r1 to "1"
            // and the rest to "0"; a reply with fewer than eight characters after the code throws.
            _routes = response.Substring(2);
           
            string r = "";
            
            for(int i = 0; i < 8; i++)
            {
                r = response.Substring( 2 +(1 * i), 1);
                switch (i)
                {
                    case 0:
                    _r1 = r;
                    break;
                    case 1:
                    _r2 = r;
                    break;
                    case 2:
                    _r3 = r;
                    break;
                    case 3:
                    _r4 = r;
                    break;
                    case  4:
                    _r5 = r;
                    break;
                    case 5:
                    _r6 = r;
                    break;
                    case 6:
                    _r7 = r;
                    break;
                    case 7:
                    _r8 = r;
                    break;

                }
            }
        }

        if(command == "SR")
        {
            // A three-letter route name follows the code and the value is the next character, so
            // "SRMRR1" sets _r1 to "1". The rebuilt _routes lists _r1 to _r8 like a QR reply, plus
            // a trailing space.
            string route = response.Substring(2, 3);
            UInt16 val = Convert.ToUInt16(response.Substring(5, 1));
            string v = val +"";
            switch (route)
            {
                case "RLL":
                _r8 = v;
                break;
                case "RRL":
                _r6 = v;
                break;
                case "RLR":
                _r7 = v;
                break;
                case "RRR":
                _r5 = v;
                break;
                case "MLL":
                _r4 = v;
                break;
                case "MRL":
                _r2 = v;
                break;
                case "MLR":
                _r3 = v;
                break;
                case "MRR":
                _r1 = v;
                break;
                default:
                throw new Exception("Invalid Channel Specified chan:0");
            }
             _routes = _r1 + _r2 + _r3 + _r4 + _r5 + _r6 + _r7 + _r8 + " ";
        }
        
    }

    /// <summary>
    /// Sends a fixed binary packet to port 8700 through the listener's shared client; if c is null
    /// the resulting exception is caught and logged.
    /// </summary>
    public  void UnitId()
    {
        if (!Utils.ValidateIPv4(this.IpAddress))
        {
            return;
        } 
        else if(IpAddress == "0.0.0.0")
        {
            return;
        }
        byte[] unitIdPacket = StringToByteArray("ffff002000a7000054bf6483c8350000417564696e617465072e006300000064");
        
        if(!string.IsNullOrEmpty(IpAddress))
        {
            try
            {
                    this.c.client.Send(unitIdPacket, unitIdPacket.Length, new IPEndPoint(IPAddress.Parse(this.IpAddress), 8700));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
           
        }
    }

    /// <summary>
    /// Sends a fixed packet to port 8700, only while enableDantePolling is above zero, from a new
    /// UdpClient instead of the listener's client.
    /// </summary>
    public  void RequestDanteRefresh()
    {
        if (!Utils.ValidateIPv4(this.IpAddress))
        {
            return;
        } 
        else if(IpAddress == "0.0.0.0")
        {
            return;
        }
        if(this.enableDantePolling > 0)
        
        {
            System.Console.WriteLine("   RequestDanteRefresh()->{0}", IpAddress);
            byte[] refreshPacket2 = StringToByteArray("ffff00200a89000054bf6483c8350000417564696e617465072e00c100000000");
            if(!string.IsNullOrEmpty(IpAddress))
                {
                try
                {
                    using (UdpClient client = new UdpClient())
                    {
                        client.Send(refreshPacket2, refreshPacket2.Length, new IPEndPoint(IPAddress.Parse(this.IpAddress), 8700));
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                }
                
            }
        }
    }
    
        public void ResetRoute()
        {

        }

        /// <summary>
        /// Sends a fixed packet to port 4440 from the listener's client after turning on
        /// ReuseAddress for its socket. The inner catch logs errors from the option or the send;
        /// the outer catch sees only failures in building the packet.
        /// </summary>
        public  void RequestStatus()
        {
            if(!Utils.ValidateIPv4(this.IpAddress))
            {
                return;
            } 
            else if(IpAddress == "0.0.0.0")
            {
                return;
            }
        try
            {
                byte[] statusPacket = StringToByteArray("2729000a00c510030000");
                if(!string.IsNullOrEmpty(IpAddress) && IpAddress != "0.0.0.0")
                {
                        try
                        {
                            c.client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                            c.client.Send(statusPacket, statusPacket.Length,  new IPEndPoint(IPAddress.Parse(this.IpAddress), 4440));
                        }
                        catch(Exception e)
                        {
                             Console.WriteLine(e.ToString());
                        }                   
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("unit RequestStatus() unit name: " + Name + " IP: " + IpAddress + " "+ e.ToString());
            }
        }
        
        /// <summary>
        /// Same port and socket handling as RequestStatus with a different fixed packet. SendAsync
        /// is not awaited, so the method returns before the send completes, and failures that
        /// happen after it returns do not reach this catch.
        /// </summary>
        public void RequestRecievers()
        {
            if(!Utils.ValidateIPv4(this.IpAddress))
            {
                return;
            } 
            else if(IpAddress == "0.0.0.0")
            {
                return;
            }
            byte[] packet = StringToByteArray("271c0010004a30000000000100010000");
            try
            {
                c.client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                c.client.SendAsync(packet, packet.Length,  new IPEndPoint(IPAddress.Parse(this.IpAddress), 4440));
            }
            catch(Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Same as RequestRecievers with another fixed packet, but the send is synchronous, so its
        /// errors reach the catch.
        /// </summary>
        public void RequestTransmitters()
        {
            if(!Utils.ValidateIPv4(this.IpAddress))
            {
                return;
            } 
            else if(IpAddress == "0.0.0.0")
            {
                return;
            }
            byte[] packet = StringToByteArray("271c0010026d20000000000100010000");
            try
            {
                c.client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                c.client.Send(packet, packet.Length,  new IPEndPoint(IPAddress.Parse(this.IpAddress), 4440));
            }
            catch(Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }
    

   

        public bool PingHost()
        {
            if(!Utils.ValidateIPv4(this.IpAddress))
            {
                return false;
            }
            bool pingable = false;
            Ping pinger = null;
            string ip = this.IpAddress;
                if(ip == "0.0.0.0" || string.IsNullOrEmpty(ip))
                {
                    return true;
                }
                else
                {
                    try
                    {
                    pinger = new Ping();
                    PingReply reply = pinger.Send(ip);
                    pingable = reply.Status == IPStatus.Success;
                    }
                catch (PingException)
                    {
                // Discard PingExceptions and return false;
                }
                    finally
                    {
                        if (pinger != null)
                    {
                        pinger.Dispose();
                    }
                    }
        }
        return pingable;
    }

    /// <summary>
    /// Any message longer than seven bytes marks the device online before its command is decoded.
    /// Bytes 6 and 7 form a big-endian command code, e.g. 0x30 then 0x00 gives 0x3000, which
    /// selects receiver parsing; unlisted codes are ignored.
    /// </summary>
    public void ParseDanteResponse(byte[] message)
    {

        byte[] s = new byte[2];
        if(message.Length <= 7) { return;}
        NetStatus = "online";
        

        s[0] = message[6];
                s[1] = message[7];
                // BitConverter reads in the machine's byte order, which is little-endian on common
                // hardware, so the pair is reversed first.
                Array.Reverse(s);
                int command = BitConverter.ToUInt16(s, 0);
           Console.WriteLine("Command {0:x4}", command);
           switch(command)
           {
                case 0x0000:
                this.parseMulticastResponse(message);
                break;

                case 0x1003:
                    Console.WriteLine("Found command 0x1003");
                    Console.WriteLine("  fname = {0}", danteGetString(44, message));
                    Console.WriteLine("  name = {0}", danteGetString(76, message));
                    // The string at offset 44 becomes UserSetName; the one at offset 76 is only
                    // logged.
                    UserSetName = danteGetString(44, message);
                    break;
                case 0x2000:
                    this.transmitters = danteGetTransmitters(60, message);
                break;

                case 0x3000:
                // danteGetReceivers returns a new dictionary on every call, so deviceUpdated fires
                // for every receiver message, even when the content is unchanged.
                Dictionary<string, string> oldR = receivers;
                receivers = danteGetReceivers(message);
  
                if(oldR!=receivers)
                {
                    OnDeviceUpdated(EventArgs.Empty, this);
                }
                
                break;

                case 0x2010:
                    break;

                default:
                    break;
            }
}


/// <summary>
/// Bytes 26 and 27 form a big-endian code, and only code 192 (0x00C0) in a message of at least 203
/// bytes is read: the model from offset 204 and the manufacturer strings from offsets 32 and 76. A
/// 203- or 204-byte message passes the check but gives an empty model, because danteGetString stops
/// at the end of the array.
/// </summary>
private void parseMulticastResponse(byte[] message)
{ 
            if(message.Length <= 27) { return; }
            byte[] s = new byte[2];
            s[0] =  message[26];
            s[1] =  message[27];
            Array.Reverse(s);
            int DEL = BitConverter.ToUInt16(s, 0);
            Console.WriteLine("   DEL: {0:X4}", DEL);
            
            Console.WriteLine("parsing multicast command length:{0}", message.Length);

            if(DEL == 192 && message.Length >= 203)
            {
                    string model = danteGetString(204, message);
                    Console.WriteLine("Model Found {0}", model);
                    Model = model;

                    mfr = danteGetString(32, message);

                    mfr2 = danteGetString(76, message);

                    OnDeviceUpdated(EventArgs.Empty, this);  
                    Console.WriteLine("device update triggered mfr/model");


                    Console.WriteLine("MC Found model {0} mfr:{1} mfr2:{2}", Model, mfr, mfr2);

            }  

}


    /// <summary>
    /// Reads from pos up to a zero byte or the end of the array, casting each byte directly to a
    /// char, so bytes above 0x7F become the matching Latin-1 characters. A negative or out-of-range
    /// pos gives "".
    /// </summary>
    public string danteGetString(int pos, byte[] message)
    {
        StringBuilder sb =  new StringBuilder();
        bool done = false;
        while(!done)
        {

            if(pos < 0 || pos >= message.Length || message[pos] == 0x00) {done = true;}
            else
            {
                sb.Append((char)message[pos]);
                pos++;
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// The record count is byte 10, and record i holds one-byte offsets at 19 + 20*i, 21 + 20*i and
    /// 23 + 20*i that point to strings elsewhere in the message; for i = 1 these are bytes 39, 41
    /// and 43. Because each offset is a single byte, the strings must start within the first 256
    /// bytes.
    /// </summary>
    public  Dictionary<string, string> danteGetReceivers(byte[] message)
    {
        Dictionary<string, string> receivers = new Dictionary<string, string>();
        if(message.Length <= 10) { return receivers; }
        int rcount = message[10];
            for(int i = 0; i < rcount; i++)
            {
                // Stops early when a record would run past the end of the message.
                if((20 * i) + 23 >= message.Length) { break; }
                string rname = "";
                int txchanpos = message[(20 * i) + 23];
                int txnamepos = message[(20 * i) + 19];
                int rchanpos = message[(20 * i) + 21];

                string rchanname = danteGetString(txchanpos, message);
                // The value is "" when the offset in byte 19 + 20*i is zero; otherwise it joins
                // the two strings with "@".
                if(txnamepos != 0)
                {
                    rname = danteGetString(txnamepos, message)  + "@" + danteGetString(rchanpos, message);
                }   

                // The key is the string at the offset in byte 23 + 20*i; a repeated key makes Add
                // throw ArgumentException.
                receivers.Add(rchanname, rname);   
            }
        return receivers;
    }

    

    /// <summary>
    /// Splits everything from pos to the end into zero-terminated strings and keeps empty ones, so
    /// the bytes 'A', 0, 0, 'B' give "A", "", "B". A start at or past the end returns an empty
    /// list.
    /// </summary>
    public  List<string> danteGetTransmitters(int pos, byte[] message)
    {
        StringBuilder sb =  new StringBuilder();
        List<string> strings =  new List<string>();
        bool done=false;
        if(pos >= message.Length)  {done = true;}

        while(!done)
        {
            
            sb.Clear();
            bool done1 = false;
            while(!done1)
            {
                if(pos >= message.Length || message[pos] == 0x00)
                {
                    done1 = true;
                }
                else
                {
                    sb.Append((char)message[pos]);
                    pos++;
                }        
            }
            strings.Add(sb.ToString());
            // Skips the terminating zero before reading the next string.
            pos++;
            if(pos >= message.Length){done = true;}
        }
        return strings;

    }

        /// <summary>
        /// Copies the delegate to a local first, so a handler removed between the null check and
        /// the call cannot cause a NullReferenceException. Subscribers get d inside
        /// DeviceUpdatedEventArgs, with this instance as sender.
        /// </summary>
        public virtual void OnDeviceUpdated(EventArgs e, danteUnit d)
        {
            EventHandler<DeviceUpdatedEventArgs> handler = deviceUpdated;
            if(handler !=null)
            {
                handler(this, new DeviceUpdatedEventArgs(d) );
            }
        }

        /// <summary>
        /// Stores the current preset for UndoPreset; if StateToPreset throws, the previous undo
        /// state stays in place.
        /// </summary>
        public  void SaveState()
        {
            this._deviceundostate = this.StateToPreset();
            Console.WriteLine("_deviceundostate:{0}", _deviceundostate);
            
        }

        /// <summary>
        /// Replays the saved preset and returns true, or returns false when nothing is saved or
        /// StateToPreset produced "". The saved state is not cleared, so repeated calls resend the
        /// same preset.
        /// </summary>
        public bool UndoPreset()
        {
            Console.WriteLine("Undoo:" + this._deviceundostate);
            if(string.IsNullOrEmpty(this._deviceundostate)){ return false;}
            this.LoadPreset(this._deviceundostate);
            return true;
        }

        /// <summary>
        /// Pulls out each {...} group with a non-greedy regex, so " {G:0-2}{L:0-45}" yields "G:0-2"
        /// and "L:0-45". Each group is split on ':' and the matching set command goes to port 18700
        /// through c.mdnsSender. A channel of "G" sends the all-channel form instead, e.g. {G:G-3}
        /// becomes "GG3".
        /// </summary>
        public  void LoadPreset(string presetdata)
        
        { 
            if(!Utils.ValidateIPv4(this.IpAddress))
            {
                return;
            }

            string sPattern =  "\\{(.*?)\\}";
        
            foreach(Match match in Regex.Matches(presetdata, sPattern))
            {
                Console.WriteLine(match.Groups[1]);

                string[] s1 = match.Groups[1].ToString().Split(':');
                string command = s1[0];
                string channel = "";
                string data = "";

                switch(command)
                {
                    case "G":
                    //set gains
                    channel = s1[1].Substring(0, 1);
                    // Data is everything after the '-' separator, so {G:0-2} sends "SG02", which
                    // the SG branch parses back into _g1 = "3".
                    data = s1[1].Substring(2);
                    if(channel == "G")
                    {
                        this.c.mdnsSender("GG" + data, this.IpAddress, 18700);
                    }
                    else
                    {
                        this.c.mdnsSender("SG" + channel+data, this.IpAddress, 18700);
                    }
                    Console.WriteLine("Command:{0}, channe;{1}, value:{2}", command, channel, data);
                    break;

                    case "L":
                    //set levels
                    channel = s1[1].Substring(0, 1);
                    data = s1[1].Substring(2);
                    if(channel == "G")
                    {
                        this.c.mdnsSender("GL" + data, this.IpAddress, 18700);
                    }
                    else
                    {
                        this.c.mdnsSender("SL" + channel+data, this.IpAddress, 18700);
                    }
                    Console.WriteLine("Command:{0}, channe;{1}, value:{2}", command, channel, data);
                    break;

                    case "P":
                    //set phantoms
                    channel = s1[1].Substring(0, 1);
                    data = s1[1].Substring(2);
                    if(channel == "G")
                    {
                        this.c.mdnsSender("GP" + data, this.IpAddress, 18700);
                    }
                    else
                    {
                        this.c.mdnsSender("SP" + channel+data, this.IpAddress, 18700);
                    }
                    Console.WriteLine("Command:{0}, channe;{1}, value:{2}", command, channel, data);
                    break;

                    case "R":
                    // Route channels are three letters and the value starts after the '-' at index
                    // 3, so {R:RLL-1} sends "SRRLL1".
                    channel = s1[1].Substring(0, 3);
                    data = s1[1].Substring(4);

                    if(channel == "G")
                    {
                        this.c.mdnsSender("GR" + "00000000", this.IpAddress, 18700);
                    }
                    else
                    {
                        this.c.mdnsSender("SR" + channel +data, this.IpAddress, 18700);
                    }
                    break;

                }
                // The 150 ms pause follows every group, including ones with unknown command
                // letters, so a full preset blocks the calling thread for several seconds.
                Thread.Sleep(150);

            }
        }
    }
}
