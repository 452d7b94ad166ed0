using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ELRIVELLogger;
using GalnoTor;
using LorlaRix;
using MahApps.Metro.Controls;
using Makaretu.Dns;

namespace GarroTro
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml: the site's units as tiles, the listeners that feed
    /// them, discovery and polling, and the Profiles, Imports and Settings tabs.
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        public static MainWindow UniqueInstance;
        /// <summary>
        /// Keyed by the upper-case unit name, which AddUnit and Discovered use. Lookups by address
        /// scan the values through UnitAt. Receive threads add units while the UI thread enumerates
        /// the values, hence the concurrent dictionary.
        /// </summary>
        public ConcurrentDictionary<string, danteUnit> danteUnits = new ConcurrentDictionary<string, danteUnit>();
        public mdnsListener danteListener;
        public mdnsListener unitListener;
        public mdnsListener danteMessageListener;
        public string userfile = "Default Site";
        public string defaultNic = "";
        /// <summary>
        /// Decides whether AddUnit saves new units to the site. Only ShowSaveSetting changes it.
        /// </summary>
        public bool SiteUpdateDB = true;
        public TraceForm trace;
        public short logLevel;
        public event EventHandler<DeviceUpdatedEventArgs> deviceAdded;

        /// <summary>
        /// Replaced as a whole by FilterChanged and read by Shows.
        /// </summary>
        private FilterSettings filter = new FilterSettings();
        private PresetsForm profiles;
        private MulticastService mdns;
        private ServiceDiscovery discovery;
        // Host names from SRV records, mapped to the instance they serve, until their A record.
        private ConcurrentDictionary<string, string> mdnsHosts = new ConcurrentDictionary<string, string>();
        private DispatcherTimer pollTimer = new DispatcherTimer();
        private DispatcherTimer mdnsTimer = new DispatcherTimer();

        public MainWindow()
        {
            InitializeComponent();
            UniqueInstance = this;
            trace = new TraceForm();
            Datamanager.ConsoleInitialize();
            // With no DefaultNic saved, the adapter dialog runs modally before any site data is
            // loaded.
            defaultNic = Datamanager.GetSystemSetting("DefaultNic");
            if (string.IsNullOrEmpty(defaultNic))
            {
                new NicSelect(this).ShowDialog();
            }
            // userfile is still "Default Site" at this point.
            Datamanager.Initialize(userfile);
            profiles = new PresetsForm(this);
            profilesTab.Content = profiles;
            importsTab.Content = new ImportForm(this);
            settingsTab.Content = new SettingsForm(this);
        }

        /// <summary>
        /// The listeners start before the first site is chosen, because LoadUnits hands every unit
        /// danteListener.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            startUnitListening();
            startDanteEventListener();
            startDanteMessageListener();
            foreach (string site in Datamanager.GetConfigSiteNames())
            {
                SitesAvailable.Items.Add(site);
            }
            // Selects Default Site in any letter case. When no such site exists, FirstOrDefault
            // gives null and nothing is selected.
            SitesAvailable.SelectedItem = SitesAvailable.Items.Cast<string>().FirstOrDefault(s => s.Equals("Default Site", StringComparison.OrdinalIgnoreCase));

            // Discovery runs once at start, then every MdnsPollFreq seconds.
            Discover();

            // The settings are in seconds: polling defaults to 70 and mDNS discovery to 65 unless
            // a positive number is saved.
            pollTimer.Interval = TimeSpan.FromSeconds(NumberSetting("ELRIVELPollFreq", 70));
            pollTimer.Tick += (s, ev) => Poll();
            pollTimer.Start();
            mdnsTimer.Interval = TimeSpan.FromSeconds(NumberSetting("MdnsPollFreq", 65));
            mdnsTimer.Tick += (s, ev) => Discover();
            mdnsTimer.Start();

            if (Datamanager.GetSystemSetting("HelpMode") != "OFF")
            {
                new SplashScreen().Show();
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The timers stop before the sockets close, so no later tick sends on a closed client.
            // Closing each client ends that listener's receive loop.
            pollTimer.Stop();
            mdnsTimer.Stop();
            unitListener?.client.Close();
            danteListener?.client.Close();
            danteMessageListener?.client.Close();
            mdns?.Stop();
        }

        /// <summary>
        /// A positive whole number kept as a system setting, or fallback when there is none.
        /// </summary>
        internal static int NumberSetting(string name, int fallback)
        {
            int number;
            // Anything that is not a positive integer falls back: "abc", "0" and "-5" give
            // fallback, while "30" gives 30.
            return int.TryParse(Datamanager.GetSystemSetting(name), out number) && number > 0 ? number : fallback;
        }

        #region Sites

        private void SiteChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SitesAvailable.SelectedValue == null)
            {
                return;
            }
            userfile = SitesAvailable.SelectedValue.ToString();
            Datamanager.Initialize(userfile);
            // The units and tiles of the previous site are cleared before LoadUnits, and the loop
            // after it draws a tile for each unit now in danteUnits.
            danteUnits.Clear();
            device_tabPanel.Children.Clear();
            // Any stored value other than "NO", including no value at all, counts as on.
            ShowSaveSetting(Datamanager.GetSiteSetting(userfile, "UpdateDB") != "NO");
            Datamanager.LoadUnits(userfile);
            foreach (danteUnit unit in danteUnits.Values)
            {
                updateDisplay(unit, EventArgs.Empty);
            }
            profiles.LoadPresets("");
            profiles.LoadModels();
        }

        private void AddSite(object sender, RoutedEventArgs e)
        {
            string name = newSiteName.Text.Trim();
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            Datamanager.SaveSiteConfig(name);
            Datamanager.Initialize(name);
            // Adding a name that is already listed saves and selects that site without listing it
            // twice.
            if (!SitesAvailable.Items.Contains(name))
            {
                SitesAvailable.Items.Add(name);
            }
            newSiteName.Text = "";
            SitesAvailable.SelectedItem = name;
        }

        /// <summary>
        /// Shows the site's save setting on SaveToDbButton as SiteConfigRowItem shows it on a row.
        /// </summary>
        private void ShowSaveSetting(bool on)
        {
            SiteUpdateDB = on;
            SaveToDbButton.Tag = on ? "ON" : "OFF";
            SaveToDbButton.Foreground = on ? Brushes.Green : Brushes.Gray;
            SaveToDbButton.ToolTip = on ? "Units Are Being Saved To The Database." : "Units Are NOT Being Saved To The Database.";
        }

        private void ToggleSaveToDb(object sender, RoutedEventArgs e)
        {
            // Tag holds "ON" or "OFF" as ShowSaveSetting wrote it, so this flips the setting.
            // SiteUpdateDB is updated before it is saved.
            ShowSaveSetting(SaveToDbButton.Tag.ToString() != "ON");
            Datamanager.SaveSiteSetting(userfile, "UpdateDB", SiteUpdateDB ? "YES" : "NO");
        }

        #endregion

        #region Listeners

        public void startUnitListening()
        {
            unitListener = Restart(unitListener, "239.254.50.0", 9000, RNetReply);
        }

        public void startDanteEventListener()
        {
            danteListener = Restart(danteListener, "224.0.0.231", 8702, DanteMessage);
            mdns?.Stop();
            // Only the adapter named defaultNic is used. The previous service is stopped first so
            // that two services do not run side by side after a restart.
            mdns = new MulticastService(nics => nics.Where(n => n.Name == defaultNic));
            discovery = new ServiceDiscovery(mdns);
            mdns.AnswerReceived += MdnsAnswer;
            mdns.Start();
        }

        public void startDanteMessageListener()
        {
            // Both Dante ports feed the same handler, which only updates known units.
            danteMessageListener = Restart(danteMessageListener, "224.0.0.231", 8708, DanteMessage);
        }

        private mdnsListener Restart(mdnsListener old, string group, int port, EventHandler<GalnoTor.MessageEventArgs> handler)
        {
            // The old socket is closed before the new one binds the same port, which also ends its
            // receive thread. The sockets set ReuseAddress, so the port can be bound again.
            old?.client.Close();
            mdnsListener listener = new mdnsListener(group, port, true, defaultNic);
            listener.msgReceived += handler;
            listener.startListen();
            return listener;
        }

        private danteUnit UnitAt(string ip)
        {
            // When several units share an address, the first one in enumeration order is used.
            return danteUnits.Values.FirstOrDefault(u => u.IpAddress == ip);
        }

        /// <summary>
        /// An RNet reply goes to the unit at the sender's address; an unknown address becomes a new
        /// unit once its reply has been read. A QC reply gives a unit with no model the model it
        /// reports, and asks a unit that holds no state yet for it.
        /// </summary>
        private void RNetReply(object sender, GalnoTor.MessageEventArgs e)
        {
            try
            {
                string ip = e.RemoteEndPoint.Address.ToString();
                string msg = Encoding.GetEncoding("Windows-1252").GetString(e.Message);
                danteUnit unit = UnitAt(ip);
                bool isNew = unit == null;
                if (isNew)
                {
                    unit = new danteUnit { Name = "RNET-" + ip.Replace('.', '-'), IpAddress = ip, c = danteListener };
                }
                if (msg.StartsWith("ACKQC"))
                {
                    unit.Capabilities = msg;
                    if (string.IsNullOrEmpty(unit.Model))
                    {
                        // The unit's Model is filled from _rdlreportedmodel only while it has
                        // none.
                        unit.Model = unit._rdlreportedmodel;
                    }
                    if (string.IsNullOrEmpty(unit.Gains))
                    {
                        // The state request runs on a worker task so that the receive thread is
                        // not held up.
                        Task.Run(() => unit.RequestRNetState());
                    }
                }
                unit.ProcessRNetResponse(msg);
                // Any RNet reply marks the unit online and clears the miss count that Poll uses.
                unit.NetStatus = "online";
                unit._tempstatus = 0;
                if (isNew)
                {
                    // The unit is added only after its reply is processed, so its first tile
                    // already shows the reply's data.
                    AddUnit(unit);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("RNetReply(): " + ex.ToString());
            }
        }

        private void DanteMessage(object sender, GalnoTor.MessageEventArgs e)
        {
            try
            {
                danteUnit unit = UnitAt(e.RemoteEndPoint.Address.ToString());
                if (unit != null)
                {
                    unit.ParseDanteResponse(e.Message);
                    unit._tempstatus = 0;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("DanteMessage(): " + ex.ToString());
            }
        }

        /// <summary>
        /// Adds a unit new to this window, tells the Imports tab, and shows it; with SiteUpdateDB
        /// on it is saved to the site.
        /// </summary>
        private void AddUnit(danteUnit unit)
        {
            // If the upper-case name is already taken, the unit is dropped: no handler is hooked,
            // no event is raised and nothing is saved.
            if (!danteUnits.TryAdd(unit.Name.ToUpper(), unit))
            {
                return;
            }
            // deviceUpdated can fire on any thread; RefreshAddToDisplay marshals the tile update
            // to the UI thread.
            unit.deviceUpdated += (s, e) => RefreshAddToDisplay(e.device);
            deviceAdded?.Invoke(this, new DeviceUpdatedEventArgs(unit));
            // AddUnit is called from receive threads, so the tile and the save run on the UI
            // thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                updateDisplay(unit, EventArgs.Empty);
                if (SiteUpdateDB)
                {
                    Datamanager.SaveUnit(userfile, unit.Name);
                }
            }));
        }

        #endregion

        #region Discovery and polling

        private void Discover()
        {
            // discovery is null until startDanteEventListener has run.
            discovery?.QueryServiceInstances("_netaudio-arc._udp");
        }

        /// <summary>
        /// Instances are named by PTR records, an SRV record names the host of an instance, and the
        /// host's A record holds its address. What a reply lacks is asked for.
        /// </summary>
        private void MdnsAnswer(object sender, Makaretu.Dns.MessageEventArgs e)
        {
            try
            {
                // Answers and additional records are searched together, because a reply may carry
                // the SRV and A records in either section.
                var records = e.Message.Answers.Concat(e.Message.AdditionalRecords).ToList();
                foreach (PTRRecord ptr in records.OfType<PTRRecord>().Where(p => p.Name.ToString().StartsWith("_netaudio-arc._udp", StringComparison.OrdinalIgnoreCase)))
                {
                    // An SRV query is sent only when this same reply lacks the SRV record for the
                    // instance.
                    if (!records.OfType<SRVRecord>().Any(s => s.Name.Equals(ptr.DomainName)))
                    {
                        mdns.SendQuery(ptr.DomainName, DnsClass.IN, DnsType.SRV);
                    }
                }
                // IndexOf must be above 0, so the record name needs an instance label in front of
                // the service name.
                foreach (SRVRecord srv in records.OfType<SRVRecord>().Where(s => s.Name.ToString().IndexOf("._netaudio-arc._udp", StringComparison.OrdinalIgnoreCase) > 0))
                {
                    // For an SRV named "Amp1._netaudio-arc._udp.local" with target "amp1.local",
                    // this stores mdnsHosts["amp1.local"] = "Amp1".
                    mdnsHosts[srv.Target.ToString().ToLower()] = srv.Name.Labels[0];
                    if (!records.OfType<ARecord>().Any(a => a.Name.Equals(srv.Target)))
                    {
                        mdns.SendQuery(srv.Target, DnsClass.IN, DnsType.A);
                    }
                }
                foreach (ARecord a in records.OfType<ARecord>())
                {
                    string instance;
                    // A records for hosts that no SRV record has named are ignored.
                    if (mdnsHosts.TryGetValue(a.Name.ToString().ToLower(), out instance))
                    {
                        // The instance name is upper-cased to match the dictionary keys: "Amp1"
                        // becomes "AMP1".
                        Discovered(instance.ToUpper(), a.Address.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("MdnsAnswer(): " + ex.ToString());
            }
        }

        private void Discovered(string name, string ip)
        {
            danteUnit unit;
            // The unit is matched by name first, then by address. A unit matched by address keeps
            // its own name and takes the new address.
            if (danteUnits.TryGetValue(name, out unit) || (unit = UnitAt(ip)) != null)
            {
                unit.IpAddress = ip;
            }
            else
            {
                unit = new danteUnit { Name = name, IpAddress = ip, c = danteListener };
                AddUnit(unit);
            }
            // Every discovered unit, new or already known, is asked for its status right away.
            unit.RequestStatus();
            unit.PollRNetStatus();
        }

        /// <summary>
        /// A polled unit that has not answered since the previous tick steps from online to
        /// warning to error; any answer sets _tempstatus back to 0.
        /// </summary>
        private void Poll()
        {
            foreach (danteUnit unit in danteUnits.Values)
            {
                // Units with both kinds of polling off are skipped, and Poll never changes their
                // status.
                if (unit.enableRNetPolling <= 0 && unit.enableDantePolling <= 0)
                {
                    continue;
                }
                if (unit._tempstatus > 0)
                {
                    // Worked example: an online unit goes from _tempstatus 0 to 1 on the first
                    // tick. If it has not answered by the next tick, it becomes warning at 2, then
                    // error at 3. Any status other than online, including warning, goes straight
                    // to error.
                    unit.NetStatus = unit.NetStatus == "online" ? "warning" : "error";
                }
                unit._tempstatus++;
                if (unit.enableRNetPolling > 0)
                {
                    // The RNet requests run on a worker task. The Dante refresh is sent from the
                    // timer's UI thread.
                    Task.Run(() =>
                    {
                        unit.PollRNetStatus();
                        unit.RequestRNetState();
                    });
                }
                if (unit.enableDantePolling > 0)
                {
                    unit.RequestDanteRefresh();
                }
            }
        }

        private void Refresh(object sender, RoutedEventArgs e)
        {
            // Runs one discovery and one poll tick at once, without waiting for the timers.
            Discover();
            Poll();
        }

        #endregion

        #region Tiles

        public void RefreshAddToDisplay(danteUnit d)
        {
            // Can be called from any thread, because the tile update is queued on the Dispatcher.
            Dispatcher.BeginInvoke(new Action(() => updateDisplay(d, EventArgs.Empty)));
        }

        private static string TileName(danteUnit d)
        {
            // Tile names replace hyphens with underscores, so RNET-10-0-0-5 becomes RNET_10_0_0_5.
            // TileOf finds tiles by the same rule.
            return d.Name.Replace('-', '_').ToUpper();
        }

        private DeviceControl TileOf(danteUnit d)
        {
            return device_tabPanel.Children.OfType<DeviceControl>().FirstOrDefault(t => t.Name == TileName(d));
        }

        /// <summary>
        /// Adds or refreshes the unit's tile; runs on the UI thread.
        /// </summary>
        public void updateDisplay(danteUnit d, EventArgs e)
        {
            DeviceControl tile = TileOf(d);
            if (tile == null)
            {
                tile = new DeviceControl(this) { Name = TileName(d) };
                device_tabPanel.Children.Add(tile);
            }
            tile.name.Content = d.DeviceName();
            tile.model.Content = d.mfr2 + " / " + d.Model;
            tile.address.Content = d.IpAddress;
            tile.mac.Content = d.mac;
            tile.rbob.Content = "RNet";
            tile.rbob.Visibility = d.isEzDevice ? Visibility.Visible : Visibility.Collapsed;
            SetDeviceBackground(tile, d);
            // A model gets a filter box the first time a unit with that model is drawn, and the
            // new box starts unticked.
            if (!string.IsNullOrEmpty(d.Model) && !modelFilters.Children.OfType<ModelFilter>().Any(f => f.ModelSelect.Content.ToString() == d.Model))
            {
                modelFilters.Children.Add(new ModelFilter(d.Model, false));
            }
            // Visibility follows the current filter each time the tile is drawn.
            tile.Visibility = Shows(d) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The status colours of PresetPush.SetDeviceBackground, on the tile's name.
        /// </summary>
        public void SetDeviceBackground(DeviceControl child, danteUnit d)
        {
            string back = "Grey1";
            string fore = "LogoBlue";
            switch (d.NetStatus)
            {
                case "warning":
                    back = "Yellow";
                    break;
                case "error":
                    back = "ErrorRed";
                    fore = "White1";
                    break;
                case "online":
                    back = "Online";
                    fore = "White1";
                    break;
            }
            // Each resource is read as text and converted to a Brush, so the resources hold colour
            // strings.
            child.name.Background = (Brush)new BrushConverter().ConvertFromString(FindResource(back).ToString());
            child.name.Foreground = (Brush)new BrushConverter().ConvertFromString(FindResource(fore).ToString());
        }

        /// <summary>
        /// A hidden unit shows only while "hidden" is ticked; otherwise, with no model or status
        /// ticked every unit shows, and with some ticked a unit shows when it matches one of them.
        /// </summary>
        private bool Shows(danteUnit d)
        {
            if (!d.isVisible && !filter.showHidden)
            {
                return false;
            }
            // A unit that is not hidden shows when no model and no status box is ticked.
            if (filter._models.Count == 0 && !filter.showELRIVEL && !filter.showRNet && !filter.showErrored && !filter.showOnline && !filter.showWarning)
            {
                return true;
            }
            return filter._models.Contains(d.Model)
                || (filter.showELRIVEL && (d.mfr + d.mfr2).ToUpper().Contains("ELRIVEL"))
                || (filter.showRNet && d.isEzDevice)
                || (filter.showErrored && d.NetStatus == "error")
                || (filter.showOnline && d.NetStatus == "online")
                || (filter.showWarning && d.NetStatus == "warning");
        }

        private void FilterChanged(object sender, RoutedEventArgs e)
        {
            // The whole filter is rebuilt from the check boxes, and the ticked model boxes become
            // the model list.
            filter = new FilterSettings
            {
                showELRIVEL = filterELRIVEL.IsChecked == true,
                showRNet = filterRNet.IsChecked == true,
                showErrored = filterErrored.IsChecked == true,
                showOnline = filterOnline.IsChecked == true,
                showWarning = filterWarning.IsChecked == true,
                showHidden = filterHidden.IsChecked == true,
                _models = modelFilters.Children.OfType<ModelFilter>().Where(f => f.ModelSelect.IsChecked == true).Select(f => f.ModelSelect.Content.ToString()).ToList()
            };
            RefreshLayoutAsync();
        }

        public Task RefreshLayoutAsync()
        {
            // Runs on the UI thread. The returned task completes once every tile's visibility has
            // been set.
            return Dispatcher.InvokeAsync(() =>
            {
                foreach (danteUnit d in danteUnits.Values)
                {
                    DeviceControl tile = TileOf(d);
                    if (tile != null)
                    {
                        tile.Visibility = Shows(d) ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
            }).Task;
        }

        #endregion

        private void ExportUnits(object sender, RoutedEventArgs e)
        {
            if (FileOperations.DoExportUnits(this))
            {
                MessageBox.Show("Export Complete.");
            }
        }

        private void HelpMe(object sender, RoutedEventArgs e)
        {
            HelpForm.Open(this, "Dashboard");
        }
    }
}
