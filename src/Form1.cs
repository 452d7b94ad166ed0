/*
 * Sends text commands as UDP datagrams to one address and logs the ACK or NAK replies that come
 * back. The datagrams go from the socket of an mdnsListener joined to the group on the chosen
 * adapter, and replies arrive through that same listener. Commands wait in a queue, and only one
 * is in flight at a time. A reply that matches the command in flight releases the next command. A
 * 100 ms timer resends the command or gives it up. The fields pending and pendingIp describe the
 * command in flight: the receive thread reads pendingIp, and the UI thread changes both.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using GalnoTor;
using GarroTro;

namespace ELRIVEL_Net_Controller
{
    /// <summary>
    /// RNet controller for one unit: sends typed commands, or the five queries, to an address and
    /// logs the ACK and NAK replies from it. One command is out at a time; it is sent again every
    /// Form1QueryTimeout ms until a reply comes or Form1RetryTimeout ms have passed.
    /// </summary>
    public class Form1 : Form
    {
        public MainWindow _m;
        public danteUnit ThisUnit;

        private TextBox addressBox = new TextBox { Width = 140 };
        private TextBox commandBox = new TextBox { Width = 200 };
        private TextBox logBox = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
        private mdnsListener listener;
        private Timer retryTimer = new Timer { Interval = 100 };
        /// <summary>
        /// Commands wait here until pending is null; pending holds the one command in flight, or
        /// null when none is.
        /// </summary>
        private Queue<string> queued = new Queue<string>();
        private string pending;
        private string pendingIp;
        private DateTime firstSent;
        private DateTime lastSent;
        /// <summary>
        /// Both are in milliseconds and come from settings, with defaults of 900 and 2500.
        /// queryTimeout is the gap between resends, and retryTimeout is the total time before the
        /// command is dropped.
        /// </summary>
        private int queryTimeout;
        private int retryTimeout;

        public Form1(string nic)
        {
            Text = "RNet Controller";
            Width = 520;
            Height = 400;
            Button send = new Button { Text = "Send", AutoSize = true };
            Button query = new Button { Text = "Query", AutoSize = true };
            send.Click += (s, e) => Enqueue(commandBox.Text.Trim());
            // The five queries are queued together and go out one after another, each after the
            // previous one is answered or dropped.
            query.Click += (s, e) => Enqueue("QC", "QG", "QL", "QP", "QR");
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.AddRange(new Control[] { new Label { Text = "Address", AutoSize = true, Anchor = AnchorStyles.Left }, addressBox, commandBox, send, query });
            Controls.Add(logBox);
            Controls.Add(top);
            logBox.Font = new Font(FontFamily.GenericMonospace, 9);

            queryTimeout = MainWindow.NumberSetting("Form1QueryTimeout", 900);
            retryTimeout = MainWindow.NumberSetting("Form1RetryTimeout", 2500);
            listener = new mdnsListener("239.254.50.0", 9000, true, nic);
            listener.msgReceived += (s, e) =>
            {
                string msg = Encoding.GetEncoding("Windows-1252").GetString(e.Message);
                // Runs on the listener's receive thread. Only datagrams from the address of the
                // command in flight are used, and only when they start with ACK or NAK.
                if (e.RemoteEndPoint.Address.ToString() == pendingIp && (msg.StartsWith("ACK") || msg.StartsWith("NAK")))
                {
                    // Moves the reply to the UI thread, where pending, the queue and logBox are
                    // changed.
                    BeginInvoke(new Action(() => Answered(msg)));
                }
            };
            listener.startListen();
            retryTimer.Tick += (s, e) => Retry();
            retryTimer.Start();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (ThisUnit != null)
            {
                addressBox.Text = ThisUnit.IpAddress;
                Text = ThisUnit.DeviceName();
            }
        }

        private void Log(string line)
        {
            logBox.AppendText(line + Environment.NewLine);
        }

        private void Enqueue(params string[] commands)
        {
            // The address is checked on every enqueue. Nothing is queued when the address is
            // invalid or the first command is empty.
            if (!Utils.ValidateIPv4(addressBox.Text.Trim()))
            {
                MessageBox.Show("Enter a valid IPv4 address.");
                return;
            }
            if (string.IsNullOrEmpty(commands[0]))
            {
                MessageBox.Show("Enter a command.");
                return;
            }
            foreach (string command in commands)
            {
                queued.Enqueue(command);
            }
            // SendNext returns at once while a command is pending, so commands queued now wait
            // their turn.
            SendNext();
        }

        private void SendNext()
        {
            if (pending != null || queued.Count == 0)
            {
                return;
            }
            pending = queued.Dequeue();
            // The address box is read when each command is sent, not when it is queued. Resends
            // keep using pendingIp even if the box changes.
            pendingIp = addressBox.Text.Trim();
            firstSent = lastSent = DateTime.Now;
            Log("> " + pending);
            listener.mdnsSender(pending, pendingIp, 18700);
        }

        private void Answered(string reply)
        {
            Log("< " + reply);
            // Characters 3 and 4 of the reply must start the pending command: "ACKQC..." gives
            // "QC", which matches the pending "QC". A NAK releases the command just as an ACK
            // does. A reply that does not match is logged, and the command keeps waiting.
            if (pending != null && reply.Length >= 5 && pending.StartsWith(reply.Substring(3, 2)))
            {
                pending = null;
                SendNext();
            }
        }

        private void Retry()
        {
            if (pending == null)
            {
                return;
            }
            // The give-up check comes before the resend check. With the defaults, the command is
            // sent at 0 ms, resent at about 900 and 1800 ms, and dropped at about 2500 ms, after
            // which the next command goes out.
            if ((DateTime.Now - firstSent).TotalMilliseconds >= retryTimeout)
            {
                Log("No reply to " + pending + " from " + pendingIp);
                pending = null;
                SendNext();
            }
            else if ((DateTime.Now - lastSent).TotalMilliseconds >= queryTimeout)
            {
                lastSent = DateTime.Now;
                listener.mdnsSender(pending, pendingIp, 18700);
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The timer stops first so that Retry cannot send on the closed socket. Closing the
            // client makes the listener's receive loop return.
            retryTimer.Stop();
            listener.client.Close();
            base.OnFormClosed(e);
        }
    }
}
