/*
 * Lists the machine's Ethernet, Gigabit Ethernet and Wi-Fi adapters so one can be picked as the
 * default. Each adapter becomes a NicRowItem with its name, status, IPv4 address and a marker when
 * it is not up. Clicking a row saves that adapter's name as the "DefaultNic" system setting, sets
 * it on the MainWindow and closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Net.NetworkInformation;
using LorlaRix;

namespace GarroTro
{
    /// <summary>
    /// Interaction logic for NicSelect.xaml
    /// </summary>
    public partial class NicSelect : Window
    {

        public NetworkInterface[] nics;
        public MainWindow _m;

        public NicSelect(MainWindow m)
        {
            InitializeComponent();
            _m = m;
            getNics();
        }

        private void getNics()
        {
            nics = NetworkInterface.GetAllNetworkInterfaces();
            int count = 0;
            string cardIp = "";
            foreach (NetworkInterface nic in nics)
            {
                if (nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
                   nic.NetworkInterfaceType == NetworkInterfaceType.GigabitEthernet ||
                   nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                {
                    Console.WriteLine(nic.Name);
                    count++;
                    // Reset for each adapter, so one without IPv4 shows blank instead of the
                    // previous adapter's address; with several IPv4 addresses the last one wins.
                    cardIp = "";
                    foreach (UnicastIPAddressInformation ip in nic.GetIPProperties().UnicastAddresses)
                    {
                        if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            cardIp = ip.Address.ToString();
                        }
                    }

                    NicRowItem n = new NicRowItem();
                    n.NicName.Content = nic.Name;
                    n.NicState.Content = nic.OperationalStatus;
                    n.NicIP.Content = cardIp;
                    // Any status other than Up (Down, Dormant, Unknown and so on) shows the down
                    // marker.
                    if(nic.OperationalStatus.ToString().ToLower()!="up")
                    {
                        n.NicDown.Visibility = Visibility.Visible;
                    }
                    n.MouseLeftButtonUp += new MouseButtonEventHandler(Save_Nic);
                    NicsList.Children.Add(n);
                }
            }
        }

        private void Save_Nic(object sender, MouseButtonEventArgs e)
        {
            // The sender is the clicked NicRowItem. Its name is trimmed before it is stored in the
            // setting and on the MainWindow.
            String nicName = (sender as NicRowItem).NicName.Content.ToString();
            Console.WriteLine(nicName);
            LorlaRix.Datamanager.SaveSystemSetting("DefaultNic", nicName.Trim());
            _m.defaultNic = nicName.Trim();
            this.Close();
        }

    }
}
