/*
 * Shows the stored presets for one Dante unit and lets the user save the unit's current state as a
 * named preset, either to the user's own file or to a shared library. It can also undo the last
 * applied preset and send query commands to the device. The owning MainWindow supplies the user
 * file, the default network interface and the live danteUnits collection. Save and undo handlers
 * look up the matching live unit in that collection by Name. After saving, they reload this
 * window's preset panels and any PresetsForm children of the MainWindow. The elrivel listener is
 * created only in _Listen, so that must run before the query buttons that send through it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using MahApps.Metro.Controls;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using GalnoTor;
using System.Data.SQLite;
using System.Windows.Media.Animation;
using Microsoft.Win32;


namespace GarroTro
{
    /// <summary>
    /// Interaction logic for UnitPresets.xaml
    /// </summary>
    public partial class UnitPresets : MetroWindow
    {
        /// <summary>
        /// Pairs a UdpClient with an IPEndPoint in a single object.
        /// </summary>
        public class UdpState
        {
            public UdpClient u;
            public IPEndPoint e;
        }

        /// <summary>
        /// The unit this window was opened for: its Model selects which presets are listed, and its
        /// Name is matched against MainWindow.danteUnits to find the live unit.
        /// </summary>
        public danteUnit ThisUnit;
        public mdnsListener elrivel;
        public mdnsListener audinate;
        public UdpClient client;
        /// <summary>
        /// Owning main window; its userfile picks the user preset store and its defaultNic picks
        /// the interface the multicast listener binds to.
        /// </summary>
        public MainWindow _m;
        public string _modelLink;
        public mdnsListener danteListener;

        /// <summary>
        /// InitializeComponent must run before settingsSiteSettings and the preset panels are
        /// touched. Presets are loaded only for units with isEzDevice set; for any other unit both
        /// panels stay empty.
        /// </summary>
        public UnitPresets(MainWindow m, danteUnit myUnit)
        {

            _m = m;
            ThisUnit = myUnit;
            InitializeComponent();


            Console.WriteLine("myUnit.name: {0} by {1}",myUnit.Name, myUnit.mfr2);
            this.Title = ThisUnit.DeviceName() + " Load Settings";
            // Appends the user file name to the label's existing text, e.g. "Site Settings"
            // becomes "Site Settings <userfile>".
            this.settingsSiteSettings.Content = this.settingsSiteSettings.Content.ToString() + " " + _m.userfile;
            if (ThisUnit.isEzDevice)
            {
                loadAvailablePresets();
                loadLibraryPresets();
            }
        }

        /// <summary>
        /// Clearing first means a reload after a save replaces the list instead of appending
        /// duplicates. Each preset for this model in the user file becomes a PresetControl that
        /// gets a reference back to this window and the panel's width.
        /// </summary>
        public void loadAvailablePresets()
        {

            availablepresets.Children.Clear();
            Console.WriteLine("Getting presets for model {0}", ThisUnit.Model);
            foreach (var p in LorlaRix.Datamanager.AvailablePresets(_m.userfile, ThisUnit.Model))
            {
                PresetControl pc = new PresetControl(p, this);
                Console.WriteLine("Adding Preset {0}", p.presetName);
                pc.Width = availablepresets.Width;
                pc.presetPushBtn.ToolTip = "Push this setting to " + ThisUnit.DeviceName();
                availablepresets.Children.Add(pc);
            }
        }
        /// <summary>
        /// Same as loadAvailablePresets but reads the shared library, which is not keyed by user
        /// file; useLibrary tells each control which store its preset came from.
        /// </summary>
        public void loadLibraryPresets()
        {

            librarypresets.Children.Clear();
            Console.WriteLine("Getting presets for model {0}", ThisUnit.Model);
            foreach (var p in LorlaRix.Datamanager.LibraryPresets(ThisUnit.Model))
            {
                PresetControl pc = new PresetControl(p, this);
                pc.useLibrary = true;
                pc.presetPushBtn.ToolTip = "Push this setting to " + ThisUnit.DeviceName();
                pc.Width = librarypresets.Width;
                Console.WriteLine("Adding Preset {0}", p.presetName);
                librarypresets.Children.Add(pc);
            }
        }

        public void _Listen()
        {
            elrivel = new mdnsListener("239.254.50.0", 9000, true, _m.defaultNic);
            elrivel.msgReceived += (s, ex) =>
            {
                var src_ip = ex.RemoteEndPoint.Address.ToString();
            };
            elrivel.startListen();
        }
        /// <summary>
        /// BackgroundWorker body: requests the receiver list every 10 s (10 * 1000 = 10000 ms).
        /// Thread.Sleep blocks only the worker thread, and the loop has no exit, so polling lasts
        /// as long as that thread does.
        /// </summary>
        private void dantePollTask_DoWork(object sender, DoWorkEventArgs e)
        {
            ushort sendSeconds = 10;
            int sendMilliSeconds = sendSeconds * 1000;


            //Dante Multicast Reply
            new mdnsListener("239.254.50.0", 9000, true, _m.defaultNic);
            while (true)
            {
                ThisUnit.RequestRecievers();
                Thread.Sleep(sendMilliSeconds);
            }
        }

        private void buttonDeviceClose_Click(object sender, TextChangedEventArgs e)
        {

        }

        private void DeviceResults_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void ButtonDeviceClose_Click_1(object sender, RoutedEventArgs e)
        {
        }

        private void DeviceResults_TextChanged_1(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// The three query buttons each send a two-letter code to the unit's IP on port 18700
        /// through elrivel.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            elrivel.mdnsSender("QG", ThisUnit.IpAddress, 18700);
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            elrivel.mdnsSender("QL", ThisUnit.IpAddress, 18700);
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            elrivel.mdnsSender("QP", ThisUnit.IpAddress, 18700);
        }
        /// <summary>
        /// Parses a hex string two characters at a time, starting at each even index. Example:
        /// "0A1F" uses indices 0 and 2 and gives {0x0A, 0x1F} = {10, 31}. With an odd length, e.g.
        /// "ABC", Substring(2, 2) runs past the end and throws.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            ThisUnit.UnitId();
        }
        private void Button_Click_5(object sender, RoutedEventArgs e)
        {

        }
        private void Button_Click_6(object sender, RoutedEventArgs e)
        {
            ThisUnit.RequestTransmitters();
        }

        private void Button_Click_7(object sender, RoutedEventArgs e)
        {
            ThisUnit.RequestRecievers();
        }

        private void Button_Click_8(object sender, RoutedEventArgs e)
        {
            foreach (string tx in ThisUnit.transmitters)
            {

            }
        }

        private void Button_Click_9(object sender, RoutedEventArgs e)
        {
            ThisUnit.RequestStatus();
        }

        private void Button_Click_10(object sender, RoutedEventArgs e)
        {
            foreach (KeyValuePair<string, string> rx in ThisUnit.receivers)
            {


            }
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Shows the name entry panel in place of the save button and puts the caret at the start
        /// of the name box; Cancel_Add_View and SaveConfig switch the two back.
        /// </summary>
        private void Button_Click_12(object sender, RoutedEventArgs e)
        {
            presetNameView.Visibility = Visibility.Visible;
            btnSaveConfig.Visibility = Visibility.Hidden;
            presetName.Focus();
            presetName.Select(0,0);
        }
        /// <summary>
        /// Library counterpart of Button_Click_12, toggling the library name panel and its save
        /// button.
        /// </summary>
        private void Button_Click_13(object sender, RoutedEventArgs e)
        {
            presetNameViewLibrary.Visibility = Visibility.Visible;
            btnSaveConfigLibrary.Visibility = Visibility.Hidden;
            presetNameLibrary.Focus();
            presetNameLibrary.Select(0, 0);
        }

        /// <summary>
        /// Takes the preset data from the MainWindow's live unit whose Name matches, but Model and
        /// mac from ThisUnit. If several entries share the name, one preset is saved per entry.
        /// With an empty name nothing is saved. The list is reloaded in every case.
        /// </summary>
        private void SavemeSomePreset() {

            foreach (var window in Application.Current.Windows) {
                if (window.GetType() == typeof(MainWindow)) { // its our window

                    foreach (KeyValuePair<string, danteUnit> unit in (window as MainWindow).danteUnits)
                    {
                        if (ThisUnit.Name == unit.Value.Name && presetName.Text.Length > 0)
                        {

                        LorlaRix.Datamanager.SavePreset(_m.userfile,presetName.Text, ThisUnit.Model, ThisUnit.mac, unit.Value.StateToPreset());
     

                        }
                    }

                }
            }
            loadAvailablePresets();
        }
        /// <summary>
        /// Library counterpart of SavemeSomePreset: SaveLibraryPreset takes no user file, and the
        /// library panel is reloaded afterwards.
        /// </summary>
        private void SavemeSomePresetLibrary()
        {
            Console.WriteLine("got here");
            foreach (var window in Application.Current.Windows)
            {
                if (window.GetType() == typeof(MainWindow))
                { // its our window

                    foreach (KeyValuePair<string, danteUnit> unit in (window as MainWindow).danteUnits)
                    {
                        if (ThisUnit.Name == unit.Value.Name && presetNameLibrary.Text.Length > 0)
                        {
                            Console.WriteLine("saving {0} {1} to library", presetNameLibrary.Text, unit.Value.StateToPreset());
                            LorlaRix.Datamanager.SaveLibraryPreset(presetNameLibrary.Text, ThisUnit.Model, ThisUnit.mac, unit.Value.StateToPreset());


                        }
                    }

                }
            }
            loadLibraryPresets();
        }

        /// <summary>
        /// Calls SaveUnit once for every entry in danteUnits, each time with ThisUnit.Name, so with
        /// 3 units the same name is passed 3 times.
        /// </summary>
        private void RnetPollingEnabled_Click(object sender, RoutedEventArgs e)
        {


            foreach (var window in Application.Current.Windows)
            {
                if (window.GetType() == typeof(MainWindow))
                { // its our window

                    foreach (KeyValuePair<string, danteUnit> unit in (window as MainWindow).danteUnits)
                    {
                        Console.WriteLine("ThisUnit.Name {0} Unit.name {1}", ThisUnit.Name, unit.Value.Name);
                        LorlaRix.Datamanager.SaveUnit(_m.userfile, ThisUnit.Name);
                    }

                }
            }
        }

        /// <summary>
        /// Runs UndoPreset on the live unit whose Name matches; its boolean result picks the
        /// success message or the "nothing to undo" message.
        /// </summary>
        private void Button_Click_14(object sender, RoutedEventArgs e)
        {
            foreach (var window in Application.Current.Windows)
            {
                if (window.GetType() == typeof(MainWindow))
                { // its our window

                    foreach (KeyValuePair<string, danteUnit> unit in (window as MainWindow).danteUnits)
                    {
                        if (ThisUnit.Name == unit.Value.Name)
                        {
                            Console.WriteLine("Undo preset started");
                            if (unit.Value.UndoPreset()) {
                                System.Windows.MessageBox.Show("Undo Successful");
                            } else {
                                System.Windows.MessageBox.Show("No Config was saved.  Nothing to undo.");
                            }


                        }
                    }

                }
            }

        }

        private void Cancel_Add_View(object sender, RoutedEventArgs e) {
            presetNameView.Visibility = Visibility.Hidden;
            btnSaveConfig.Visibility = Visibility.Visible;

        }

        /// <summary>
        /// An empty name shows a prompt and skips the save, but the refresh and panel reset below
        /// still run. Each PresetsForm found under the main window gets _m again before reloading
        /// its presets and models, since those reloads read from it.
        /// </summary>
        private void SaveConfig(object sender, RoutedEventArgs e) {

            if (string.IsNullOrEmpty(presetName.Text)) {
                System.Windows.MessageBox.Show("Please provide a name for this config");
            } else {
                // Save the data in the DB
                SavemeSomePreset();
            }

            // update everyone
            foreach (PresetsForm window in TreeHelper.FindChildren<PresetsForm>(_m, false)) {
                Console.WriteLine("Found a winder");
                window._m = _m;
                window.LoadPresets("");
                window.LoadModels();
            }
             
            presetNameView.Visibility = Visibility.Hidden;
            btnSaveConfig.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Same as RnetPollingEnabled_Click: one SaveUnit call with ThisUnit.Name per entry in
        /// danteUnits.
        /// </summary>
        private void DantePollingEnabled_Click(object sender, RoutedEventArgs e)
        {


            foreach (var window in Application.Current.Windows)
            {
                if (window.GetType() == typeof(MainWindow))
                { // its our window

                    foreach (KeyValuePair<string, danteUnit> unit in (window as MainWindow).danteUnits)
                    {
                        Console.WriteLine("ThisUnit.Name {0} Unit.name {1}",ThisUnit.Name, unit.Value.Name);
                        LorlaRix.Datamanager.SaveUnit(_m.userfile, ThisUnit.Name);
                    }

                }
            }
        }

        /// <summary>
        /// Opens the link's absolute URI through the shell; setting Handled stops the navigation
        /// event from being processed any further.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Console.WriteLine("Going..." + e.Uri.ToString());
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
        private void cancel_receivers(object sender, RoutedEventArgs e) {
            Console.WriteLine("cancel Receivers");
        }

        /// <summary>
        /// Reuses an open HelpForm named "HelpMe" if there is one: it is brought forward, switched
        /// to the "Load Settings" topic and restored from minimized. Otherwise a new help window is
        /// opened on that topic.
        /// </summary>
        private void getHelp(object sender, RoutedEventArgs e)
        {
            var helpWindow = Application.Current.Windows.OfType<HelpForm>().Where(w => w.Name.Equals("HelpMe")).FirstOrDefault();
            if (helpWindow == null) {
                // No previous window open so spawn a new one
                HelpForm newHelp = new HelpForm(null, "Load Settings");
                newHelp.Show();

            } else {
                helpWindow.Activate();
                // Open the message of the button we just pressed
                helpWindow.HelpTopic("Load Settings");

                helpWindow.WindowState = WindowState.Normal;
            }
        }

        /// <summary>
        /// Does the same as Button_Click_13, showing the library name entry panel.
        /// </summary>
        private void Save2Library(object sender, RoutedEventArgs e) {
            presetNameViewLibrary.Visibility = Visibility.Visible;
            btnSaveConfigLibrary.Visibility = Visibility.Hidden;
            presetNameLibrary.Focus();
            presetNameLibrary.Select(0, 0);
        }

        /// <summary>
        /// Library version of SaveConfig: an empty name only prompts, and the PresetsForm children
        /// reload their library and models whether or not a save happened.
        /// </summary>
        private void SaveConfig2Library(object sender, RoutedEventArgs e)
        {

            if (string.IsNullOrEmpty(presetNameLibrary.Text))
            {
                System.Windows.MessageBox.Show("Please provide a name for this config");
            }
            else
            {
                // Save the data in the DB
                SavemeSomePresetLibrary();
            }
            // update everyone
            foreach (PresetsForm window in TreeHelper.FindChildren<PresetsForm>(_m, false))
            {
                Console.WriteLine("Found a winder");
                window._m = _m;
                window.LoadLibrary("");
                window.LoadModels();
            }

            presetNameViewLibrary.Visibility = Visibility.Hidden;
            btnSaveConfigLibrary.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hides the library name panel and brings back its save button without saving anything.
        /// </summary>
        private void Cancel_Add_View_Library(object sender, RoutedEventArgs e)
        {
            presetNameViewLibrary.Visibility = Visibility.Hidden;
            btnSaveConfigLibrary.Visibility = Visibility.Visible;

        }

    }
}
