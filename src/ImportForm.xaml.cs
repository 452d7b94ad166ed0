/*
 * Lets the user add devices by typing an IPv4 address or by scanning the default NIC's subnet;
 * both send a "QC" query to port 18700 through mdnsListener. Replies are not read here: the main
 * window raises deviceAdded, and the handler fills in any row whose address matches. _AddIpAddress
 * adds one DeviceControl row per address, showing "Not Found" until the device is known, or fills
 * it at once from _m.danteUnits. File import goes to FileOperations.
 */
using MahApps.Metro.Controls;
using GalnoTor;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Net;
using Makaretu.Dns;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using System.Windows.Input;
using MahApps.Metro.IconPacks;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace GarroTro
{
    /// <summary>
    /// Interaction logic for ImportForm.xaml
    /// </summary>
    public partial class ImportForm : System.Windows.Controls.UserControl
    {
        public NetworkInterface[] nics;
        public MainWindow _m;
      
  
        public ImportForm(MainWindow m)
        {
            InitializeComponent();
            _m = m;
            // The prompt hides on focus and returns on leaving focus only if the box is still
            // blank.
            IPAddress.GotFocus += RemoveText;
            IPAddress.LostFocus += AddText;
            _m.deviceAdded += (s, ex) =>
            {
                // Marshalled through AddList's Dispatcher because updateControlDisplay changes WPF
                // controls, which only their owning thread may touch.
                AddList.Dispatcher.Invoke(new Action(() =>
                {
                    updateControlDisplay(ex.device);
                }));
            };
        }
        public void updateControlDisplay(danteUnit d)
        {
            // Matches rows by the text of their address label; every matching row is updated, and
            // an unknown address changes nothing.
            foreach(DeviceControl u in AddList.Children)
            {
                if(u.address.Content.ToString() == d.IpAddress)
                {
                    u.name.Content = d.Name;
                    u.mac.Content = d.mac;
                    u.model.Content = d.mfr2 + " / " + d.Model;
                    u.rbob.Visibility = System.Windows.Visibility.Visible;
                    _m.SetDeviceBackground(u,d);
                }
            }
        }
        private async void Unit_Scan(object sender, RoutedEventArgs e)
        {
            await Unit_Scan_Task();            
        }

        private async Task Unit_Scan_Task()
        {
            var np = Utils.GetNicIPAddress(_m.defaultNic);
            var sm = Utils.GetSubnetMask(np);
            var network = System.Net.IPNetwork.Parse(np.ToString(), sm.ToString());
            List<Task> TaskList = new List<Task>();
            var startip = network.FirstUsable;
            var endip = network.LastUsable;
            SocketServices.RangeFinder rf = new SocketServices.RangeFinder();
            foreach (string x in rf.GetIPRange(startip, endip))
            {
                // Each send is awaited before the next, so queries go out one at a time on a pool
                // thread while the UI stays responsive; each uses a new mdnsListener.
                await Task.Run(() =>
                {
                    var m = new GalnoTor.mdnsListener("239.254.50.0", 9000, true, _m.defaultNic);
                    if (!String.IsNullOrEmpty(x))
                    {
                        m.mdnsSender("QC", x, 18700);
                    }
                });
            }
            await Task.WhenAll(TaskList.ToArray());
            Console.Write("okay, got here");
        }

        private void doAddIP(object sender, RoutedEventArgs e)
        {
            // Text that fails ValidateIPv4 is dropped without notice, and the box keeps it.
            if (Utils.ValidateIPv4(IPAddress.Text) == false)
            {
                return;
            }
            if (!String.IsNullOrEmpty(IPAddress.Text))
            {
                _AddIpAddress(IPAddress.Text);
            }
        }

        public void _AddIpAddress(string i)
        {
            nothingtoseehere.Visibility = Visibility.Hidden;
            // The query is sent and the box cleared before the duplicate check, so a repeated
            // address is queried again but gets no second row.
            sendToIp(i);
            IPAddress.Text = "";
            DeviceControl k = new DeviceControl(_m);
            k.address.Content = i;
            k.name.Content = "Not Found";
            k.name.Background = (Brush)(new BrushConverter()).ConvertFromString(this.FindResource("LogoBlue").ToString());
            k.name.Foreground = (Brush)(new BrushConverter()).ConvertFromString(this.FindResource("LogoBlue").ToString());
            foreach (DeviceControl u in AddList.Children)
            {
                if (u.address.Content.ToString() == i)
                {
                    return;
                }
            }
            // If several known units share this address, the last one in key order sets the row's
            // fields.
            foreach (KeyValuePair<string, danteUnit> d in _m.danteUnits.OrderBy(cc => cc.Key))
            {
                if (d.Value.IpAddress == i)
                {
                    k.name.Content = d.Value.Name;
                    k.mac.Content = d.Value.mac;
                    k.model.Content = d.Value.mfr2 + " / " + d.Value.Model;
                    k.rbob.Visibility = Visibility.Visible;
                    _m.SetDeviceBackground(k, d.Value);
                    //if we have the device let's populate it and move on
                }
            }
            AddList.Children.Add(k);
        }
        public void sendToIp(string ip)
        {
            var m = new GalnoTor.mdnsListener("239.254.50.0", 9000, true, _m.defaultNic);
            if (!String.IsNullOrEmpty(ip))
            {
                m.mdnsSender("QC", ip, 18700);
                Console.WriteLine("sending to {0}", ip);
            }
        }

        public void RemoveText(object sender, EventArgs e)
        {
            IPPrompt.Visibility = Visibility.Hidden;
        }

        public void AddText(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(IPAddress.Text))
            {
                IPPrompt.Visibility = Visibility.Visible;
            }
        }

        private void OnKeyDownHandler(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Raising the add button's Click makes Enter act like a click on it.
                addIpBtn.RaiseEvent(new System.Windows.RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void HidePrompt(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Clicking the prompt moves focus into the box, which also fires RemoveText.
            IPAddress.Focus();
            IPPrompt.Visibility = Visibility.Hidden;
        }

        private void doImport(object sender, RoutedEventArgs e)
        {
            FileOperations.DoImportUnits(_m);
        }

        private void HelpMe(object sender, RoutedEventArgs e)
        {
            // Same lookup as HelpForm.Open, but an existing window's WindowState is not reset, so
            // a minimized one stays minimized.
            HelpForm hForm = Application.Current.Windows.OfType<HelpForm>().Where(w => w.Name.Equals("HelpMe")).FirstOrDefault();
            if (hForm == null)
            {
                HelpForm h = new HelpForm(_m, "Imports");
                h.Show();
            }
            else
            {
                hForm.Activate();
                hForm.HelpTopic("Imports");
            }
        }
    }
}
