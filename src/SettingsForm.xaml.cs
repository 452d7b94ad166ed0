/*
 * Builds the options panel: on construction it lists the wired and wireless network interfaces,
 * fills the timeout, poll and debug fields from stored system settings with fixed defaults, and
 * shows the assembly version. The four option pages share one area; doOptions collapses them all
 * and reveals the one named by the clicked button's Tag, reloading the site list for the database
 * page. Picking an interface row stores it as the MainWindow's default, restarts its listeners and
 * rebinds every unit to the listener. Other handlers write single settings back through
 * Datamanager, purge units, or open the trace, help or a blank Form1.
 */
using Newtonsoft.Json;
using ELRIVEL_Net_Controller;
using GalnoTor;
using LorlaRix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Forms = System.Windows.Forms;

namespace GarroTro
{
    public partial class SettingsForm : UserControl
    {
        /// <summary>
        /// Set to the most recently constructed form, so a second construction replaces the earlier
        /// reference.
        /// </summary>
        public static SettingsForm UniqueInstance;
        public NetworkInterface[] nics;
        public MainWindow _m;

        public SettingsForm(MainWindow m)
        {
            InitializeComponent();
            UniqueInstance = this;
            _m = m;
            getNics();
            string s;
            s = Datamanager.GetSystemSetting("Form1RetryTimeout");
            if (string.IsNullOrEmpty(s))
            {
                // Defaults are only shown in the box; nothing is stored until the matching save
                // handler runs, e.g. a missing Form1RetryTimeout displays 2500 but the setting
                // stays empty.
                s = "2500";
            }

            retryTimeoutSetting.Text = s;
            s = Datamanager.GetSystemSetting("Form1QueryTimeout");
            if (string.IsNullOrEmpty(s))
            {
                s = "900";
            }

            queryTimeoutSetting.Text = s;
            s = Datamanager.GetSystemSetting("ELRIVELPollFreq");
            if (string.IsNullOrEmpty(s))
            {
                s = "70";
            }
            elrivelPollFrequency.Text = s;
            s = Datamanager.GetSystemSetting("MdnsPollFreq");
            if (string.IsNullOrEmpty(s))
            {
                s = "65";
            }
            mDNSPollFrequency.Text = s;
            s = Datamanager.GetSystemSetting("DebugMode");
            // Only the exact text ON checks the box; OFF, an empty value or any other text leaves
            // it in its default state.
            if (s == "ON") { enableDebugMode.IsChecked = true; }

            softwareVersion.Content = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            optionSubTitle.Content = optionButton.ToolTip.ToString();
        }
        public void LoadSites()
        {
            try
            {
                List<string> _v = Datamanager.GetConfigSiteNames();
                // Clearing first keeps rows from doubling, since the database page calls this each
                // time it is opened; an exception part way through leaves the rows added so far.
                SiteList.Children.Clear();
                foreach (string _site in _v)
                {
                    SiteConfigRowItem _w = new SiteConfigRowItem(this, _site);
                    SiteList.Children.Add(_w);
                }
            }
            catch (Exception _e)
            {
                Console.WriteLine("Settings->LoadSites(): " + _e.ToString());
                MessageBox.Show(_e.Message);
            }

        }

        private void getNics()
        {
            nics = NetworkInterface.GetAllNetworkInterfaces();
            // i counts only the interfaces that get a row, so it tracks the row's position among
            // the rows this method adds, e.g. a saved adapter that is the third one listed becomes
            // index 2 even when skipped adapter types came before it.
            int i = 0;
            int ListboxSelection = -1;
            string savedNic = Datamanager.GetSystemSetting("DefaultNic");
            string ipv4 = "";

            foreach (NetworkInterface _thisNic in nics)
            {
                if (_thisNic.NetworkInterfaceType == NetworkInterfaceType.Ethernet || _thisNic.NetworkInterfaceType == NetworkInterfaceType.GigabitEthernet || _thisNic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                {
                    // If several interfaces share the saved name, the last one wins.
                    if (_thisNic.Name == savedNic.Trim())
                    {
                        ListboxSelection = i;
                    }

                    ipv4 = "";
                    foreach (UnicastIPAddressInformation ip in _thisNic.GetIPProperties().UnicastAddresses)
                    {
                        // Only IPv4 addresses are kept, and when an adapter has several, the last
                        // one listed is shown.
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            ipv4 = ip.Address.ToString();
                        }
                    }
                    NicRowItem t = new NicRowItem();
                    t.NicName.Content = _thisNic.Name;
                    t.NicState.Content = _thisNic.OperationalStatus;
                    t.NicIP.Content = ipv4;

                    // Any status other than Up, such as Down or Dormant, shows the down marker.
                    if (_thisNic.OperationalStatus.ToString().ToLower() != "up")
                    {
                        t.NicDown.Visibility = Visibility.Visible;
                    }
                    i += 1;
                    t.MouseLeftButtonUp += select_nic;
                    NicsAvailable.Children.Add(t);
                }
            }
            // -1 means the saved name matched no listed interface, so no row is highlighted.
            if (ListboxSelection >= 0)
            {
                ((NicRowItem)NicsAvailable.Children[ListboxSelection]).Background = Brushes.LightSeaGreen;
            }

        }
        private void clearNicSelection()
        {
            // The loop casts each child to NicRowItem, so the panel must hold only these rows.
            foreach (NicRowItem _t in NicsAvailable.Children)
            {
                _t.Background = Brushes.Transparent;
            }
        }
        private void select_nic(object sender, MouseButtonEventArgs e)
        {
            NicRowItem _i = sender as NicRowItem;
            clearNicSelection();
            _i.Background = Brushes.LightSeaGreen;
            string mc = _i.NicName.Content.ToString();

            // defaultNic is set before the start calls so they see the new name; the loop runs
            // after them so each unit gets the danteListener the MainWindow holds at that point.
            _m.defaultNic = mc;
            _m.startUnitListening();
            _m.startDanteEventListener();
            _m.startDanteMessageListener();
            foreach (KeyValuePair<string, danteUnit> du in _m.danteUnits.OrderBy(cc => cc.Key))
            {
                du.Value.c = _m.danteListener;
            }
            // The choice is saved so getNics highlights this interface the next time the form is
            // built.
            Datamanager.SaveSystemSetting("DefaultNic", mc);
            Console.WriteLine(_m.userfile + " on " + _m.defaultNic);

        }
        private void Save_Nic_X(object sender, SelectionChangedEventArgs e)
        {

        }
        private void ForgetAllUnits(object sender, RoutedEventArgs e)
        {
            // The units table is emptied first, then the in-memory units and their tabs, so stored
            // and shown units end up the same.
            LorlaRix.Datamanager.SiteSqlCommand(_m.userfile, "delete from units");
            _m.danteUnits.Clear();
            _m.device_tabPanel.Children.Clear();
            MessageBox.Show("All units have been purged");
        }
        private void SaveRetry(object sender, RoutedEventArgs e)
        {
            // The box text is stored as typed and is read back into this box by the constructor.
            Datamanager.SaveSystemSetting("Form1RetryTimeout", retryTimeoutSetting.Text);
        }
        private void SaveQuery(object sender, RoutedEventArgs e)
        {
            Datamanager.SaveSystemSetting("Form1QueryTimeout", queryTimeoutSetting.Text);
        }

        private void Unit_Scan(object sender, RoutedEventArgs e)
        {
            throw new Exception("Shouldn't be here");
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DatabaseRefresh D = new DatabaseRefresh(this);
            // The three labels are blanked before CheckVersion so results from an earlier check do
            // not remain.
            swAvailable.Content = "";
            helpAvailable.Content = "";
            modelAvailable.Content = "";
            D.CheckVersion();

        }

        private void SaveELRIVELPoll(object sender, RoutedEventArgs e)
        {
            Datamanager.SaveSystemSetting("ELRIVELPollFreq", elrivelPollFrequency.Text);
        }

        private void SaveMdnsPoll(object sender, RoutedEventArgs e)
        {
            Datamanager.SaveSystemSetting("MdnsPollFreq", mDNSPollFrequency.Text);
        }
        private void OpenTrace(object sender, RoutedEventArgs e)
        {
            if (_m.trace.Visible)
            {
                _m.trace.HideTrace();
            }
            else 
            {
                _m.trace.OpenTrace();
            }
        }



        private void ChangeLogLevel(object sender, SelectionChangedEventArgs e)
        {
            // The selected item's text must parse as a 16-bit integer; otherwise Convert.ToInt16
            // throws.
            _m.logLevel = Convert.ToInt16(Loglevel.SelectedItem.ToString());
        }

        private void HelpMe(object sender, RoutedEventArgs e)
        {
            // An open HelpForm named HelpMe is reused and switched to the Options topic; a new one
            // is created only when none exists.
            HelpForm _helpme = Application.Current.Windows.OfType<HelpForm>().Where(w => w.Name.Equals("HelpMe")).FirstOrDefault();

            if (_helpme != null)
            {
                _helpme.Activate();
                _helpme.HelpTopic("Options");
                _helpme.WindowState = WindowState.Normal;
            }
            else
            {
                HelpForm _h = new HelpForm(_m, "Options");
                _h.Show();
            }
        }
        private void doOptions(object sender, RoutedEventArgs e)
        {
            // All four pages are collapsed first so at most one is visible afterwards; an unknown
            // Tag leaves all collapsed while the subtitle still changes.
            optionsSettings.Visibility = Visibility.Collapsed;
            optionsDatabase.Visibility = Visibility.Collapsed;
            optionsNetwork.Visibility = Visibility.Collapsed;
            optionsUpdates.Visibility = Visibility.Collapsed;

            string t = (sender as Button).Tag.ToString();
            optionSubTitle.Content = (sender as Button).ToolTip.ToString();
            switch (t)
            {
                case "OPTIONS":
                    optionsSettings.Visibility = Visibility.Visible;
                    break;
                case "DATABASE":
                    optionsDatabase.Visibility = Visibility.Visible;
                    LoadSites();                    
                    break;
                case "NETWORK":
                    optionsNetwork.Visibility = Visibility.Visible;
                    break;
                case "UPDATES":
                    optionsUpdates.Visibility = Visibility.Visible;
                    break;
                default:
                    break;
            }                        
        }

        private void setDebug(object sender,RoutedEventArgs e  )
        {
            // IsChecked is a nullable bool, so an indeterminate box saves OFF.
            if ((sender as CheckBox).IsChecked == true)
            {
                Datamanager.SaveSystemSetting("DebugMode", "ON");
            }
            else
            {
                Datamanager.SaveSystemSetting("DebugMode", "OFF");
            }
        }
        private void openForm1(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FormCollection fc = System.Windows.Forms.Application.OpenForms;
            bool addnew = true;
            foreach (System.Windows.Forms.Form f in fc)
            {
                System.Console.WriteLine("  checking form {0}", f.Name);
                // A form is recognised by its type name and a case-insensitive BlankForm1 name;
                // every match is restored and brought forward, and a new one is made only when
                // none matched.
                if (f.GetType().ToString() == "ELRIVEL_Net_Controller.Form1" && f.Name.ToUpper() == "BLANKFORM1")
                {
                    f.Show();
                    f.WindowState = System.Windows.Forms.FormWindowState.Normal;
                    f.BringToFront();
                    addnew = false;
                }
            } // next


            if (addnew)
            {
                // The new Form1 gets the current default interface and no unit.
                Form1 _f = new Form1(_m.defaultNic);
                _f._m = _m;
                _f.ThisUnit = null;
                _f.Name = "BlankForm1"; //so we can tell if this form is already open.
                _f.Show();
            }
        }
    }
}
