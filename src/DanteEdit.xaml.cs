/*
 * Shows one networked audio unit in a window: its receiver and transmitter channel lists,
 * per-output attenuation sliders, per-input gain selectors, polling switches and preset save
 * controls. The constructor subscribes to the unit's deviceUpdated event, asks the unit for its
 * transmitters and receivers, starts a multicast listener and then lays out the sliders from the
 * unit's channel counts. Replies from the unit's IP address are sorted by their five-character
 * prefix and written into the slider and gain controls on the UI thread, with disableUpdate raised
 * while they are set. Buttons send short query strings to the unit through that same listener.
 * Settings and presets are saved through Datamanager after the matching unit is found by name in
 * each open MainWindow's danteUnits dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using GalnoTor;
using LorlaRix;

using MahApps.Metro.Controls;
using MahApps.Metro.IconPacks;


namespace GarroTro {
   /// <summary>
   /// Interaction logic for DanteEdit.xaml
   /// </summary>
   public partial class danteEdit : MetroWindow {
      public class UdpState {
         public UdpClient u;
         public System.Net.IPEndPoint e;
      }
      public danteUnit ThisUnit;
      public mdnsListener elrivel;
      public mdnsListener audinate;
      public System.Net.Sockets.UdpClient client;
      public MainWindow _m;
      public string _modelLink;
      public mdnsListener danteListener;
      /// <summary>
      /// True only while a received reply is being written into the slider and gain controls; it is
      /// raised and lowered inside the same dispatcher callback, so it never stays set between
      /// replies.
      /// </summary>
      public bool disableUpdate;



      public danteEdit(MainWindow m, danteUnit myUnit) {
         _m = m;
         ThisUnit = myUnit;
         InitializeComponent();
         // The handler is subscribed after InitializeComponent, so any update raised by the two
         // requests below finds ReceiverList and TransmitterList already built.
         ThisUnit.deviceUpdated += URHandler;
         ThisUnit.RequestTransmitters();
         ThisUnit.RequestRecievers();
         Console.WriteLine($"myUnit.name: {myUnit.Name} by {myUnit.mfr2}");
         this.Listen();
         loadDanteUnitSpecs();
         Title = ThisUnit.DeviceName() + " Unit Overview";
         // The subtitle copies the info button's tooltip text, so that tooltip must be set in the
         // XAML; a null ToolTip makes ToString throw here and stops the window from opening.
         editsubTitle.Content = infoButton.ToolTip.ToString();
         // The polling flags are stored as numbers. Any value above zero checks the box, while
         // zero or a negative value leaves it unchecked.
         rnetPollingEnabled.IsChecked = ThisUnit.enableRNetPolling > 0;
         dantePollingEnabled.IsChecked = ThisUnit.enableDantePolling > 0;
         // The preset lists are loaded only for units flagged as isEzDevice; other units skip both
         // calls.
         if (ThisUnit.isEzDevice) {
            loadAvailablePresets();
            loadLibraryPresets();
         }
      }

      #region "Util"

      /// <summary>
      /// Device updates can be raised from a background thread. The receiver and transmitter lists
      /// are rebuilt on their own dispatcher, synchronously when called from elsewhere. Any
      /// exception from the rebuild is swallowed and only logged.
      /// </summary>
      private void URHandler(object sender, DeviceUpdatedEventArgs e) {
         try {
            Dispatcher dispatcher = this.ReceiverList.Dispatcher;
            if (!dispatcher.CheckAccess()) {
               dispatcher.Invoke(new Action(() => { UpdateReceivers(); UpdateTransmitters(); }));
            } else {
               UpdateReceivers();
               UpdateTransmitters();
            }
         } catch (Exception) {
            Console.WriteLine("just as I figured...");
         }
      }
      /// <summary>
      /// Rows are rebuilt from scratch on each update, so the list always mirrors
      /// ThisUnit.transmitters.
      /// </summary>
      public void UpdateTransmitters() {
         if (ThisUnit.transmitters == null) {
            return;
         }
         TransmitterList.Children.Clear();
         foreach (string tx in ThisUnit.transmitters) {
            ReceiverRow receiver = new ReceiverRow();
            receiver.ReceiverName.Content = tx;
            TransmitterList.Children.Add(receiver);
         }
      }

      /// <summary>
      /// Rebuilds one row per receiver entry. The key is the receiver channel name and the value is
      /// its subscription text. An empty or null value leaves the row showing "Not Routed" with no
      /// status colour.
      /// </summary>
      public void UpdateReceivers() {
         if (ThisUnit.receivers == null) {
            return;
         }
         ReceiverList.Children.Clear();
         foreach (KeyValuePair<string, string> rx in ThisUnit.receivers) {
            ReceiverRow receiver = new ReceiverRow();
            receiver.ReceiverName.Content = rx.Key;
            receiver.Router.Content = "Not Routed";
            receiver.Routed.Content = " <== ";
            if (!string.IsNullOrEmpty(rx.Value)) {
               receiver.Routed.Visibility = Visibility.Visible;
               receiver.Router.Content = rx.Value.ToUpper();
               // The unit name is the text after the first '@'. For "CH1@UnitA" it is "UnitA",
               // which is looked up as "UNITA". A value with no '@' has no index 1 and throws
               // here; when called through URHandler, that is caught and logged, and the rows
               // added so far remain.
               Console.WriteLine($"Mapped unit = {rx.Value.Split('@')[1]}");
               danteUnit unit;
               // Green is shown only when the named unit is known to the main window and its
               // NetStatus is not "error". An unknown unit and an erroring unit both show red.
               if (_m.danteUnits.TryGetValue(rx.Value.Split('@')[1].ToUpper(), out unit)) {
                  if (unit.NetStatus == "error") {
                     receiver.RowRed.Visibility = Visibility.Visible;
                  } else {
                     receiver.RowGreen.Visibility = Visibility.Visible;
                  }
               } else {
                  receiver.RowRed.Visibility = Visibility.Visible;
               }
            }
            ReceiverList.Children.Add(receiver);
         }
      }

      
      public void loadAvailablePresets() {
      }
      public void loadLibraryPresets() {

      }
      #endregion
      #region "UDP"
      /// <summary>
      /// The listener is stored in elrivel so the query buttons can send through it later. This
      /// means Listen must run before any of those buttons is used, which the constructor
      /// guarantees.
      /// </summary>
      public void Listen() {
         this.elrivel = new mdnsListener("239.254.50.0", 9000, true, this._m.defaultNic);
         this.elrivel.msgReceived += delegate (object s, MessageEventArgs ex) {
            // Only messages from this unit's IP address are parsed. Messages from other addresses
            // reach just the log line at the end of the callback.
            if (ex.RemoteEndPoint.Address.ToString() == ThisUnit.IpAddress) {
               string msg = Encoding.Default.GetString(ex.Message, 0, ex.Message.Length);
               // Every check reads the first five characters. A reply shorter than five characters
               // makes Substring throw inside the listener callback before anything is parsed.
               if (msg.Substring(0, 5) == "ACKGL") {
                  // BeginInvoke queues the update on the UI thread without making the listener
                  // thread wait. The slider and combo values can only be set on the dispatcher's
                  // thread.
                  atten1.Dispatcher.BeginInvoke(new Action(() => {
                     disableUpdate = true;
                     if (atten1.Visibility == Visibility.Visible) {
                        // Two digits after the prefix set the level on every visible slider alike.
                        // For example, "ACKGL35" puts 35 on each slider shown for this unit.
                        atten1.slValue.Value = Convert.ToDouble(msg.Substring(5, 2));
                     }
                     if (atten2.Visibility == Visibility.Visible) {
                        atten2.slValue.Value = Convert.ToDouble(msg.Substring(5, 2));
                     }
                     if (atten3.Visibility == Visibility.Visible) {
                        atten3.slValue.Value = Convert.ToDouble(msg.Substring(5, 2));
                     }
                     if (atten4.Visibility == Visibility.Visible) {
                        atten4.slValue.Value = Convert.ToDouble(msg.Substring(5, 2));
                     }
                     disableUpdate = false;
                  }
                  ));
               }
               if (msg.Substring(0, 5) == "ACKSL") {
                  // The digit after the prefix picks the channel and the next two digits give the
                  // level. For "ACKSL212", channel "2" maps to atten3 and its value is set to 12.
                  // A channel digit outside 0 to 3 changes nothing.
                  var chan = msg.Substring(5, 1);
                  var val = msg.Substring(6, 2);
                  atten1.Dispatcher.BeginInvoke(new Action(() => {
                     disableUpdate = true;
                     switch (chan) {
                        case "0":
                           atten1.slValue.Value = Convert.ToDouble(val);
                           break;
                        case "1":
                           atten2.slValue.Value = Convert.ToDouble(val);
                           break;
                        case "2":
                           atten3.slValue.Value = Convert.ToDouble(val);
                           break;
                        case "3":
                           atten4.slValue.Value = Convert.ToDouble(val);
                           break;
                     }
                     disableUpdate = false;
                  }
                  ));
               }
               if (msg.Substring(0, 5) == "ACKGG") {
                  atten1.Dispatcher.BeginInvoke(new Action(() => {
                     disableUpdate = true;
                     if (gain1.Visibility == Visibility.Visible) {
                        // One digit is used directly as the combo index on every visible gain
                        // control. The constructor, by contrast, subtracts 1 from the stored gain
                        // values.
                        gain1.GainMode.SelectedIndex = Convert.ToInt16(msg.Substring(5, 1));
                     }
                     if (gain2.Visibility == Visibility.Visible) {
                        gain2.GainMode.SelectedIndex = Convert.ToInt16(msg.Substring(5, 1));
                     }
                     if (gain3.Visibility == Visibility.Visible) {
                        gain3.GainMode.SelectedIndex = Convert.ToInt16(msg.Substring(5, 1));
                     }
                     if (gain4.Visibility == Visibility.Visible) {
                        gain4.GainMode.SelectedIndex = Convert.ToInt16(msg.Substring(5, 1));
                     }
                     disableUpdate = false;
                  }
                  ));
               }
               if (msg.Substring(0, 5) == "ACKSG") {
                  // The channel digit is followed by a one-digit index. For "ACKSG31", gain4 gets
                  // SelectedIndex 1.
                  var chan = msg.Substring(5, 1);
                  var val = msg.Substring(6, 1);
                  atten1.Dispatcher.BeginInvoke(new Action(() => {
                     disableUpdate = true;
                     switch (chan) {
                        case "0":
                           gain1.GainMode.SelectedIndex = Convert.ToInt16(val);
                           break;
                        case "1":
                           gain2.GainMode.SelectedIndex = Convert.ToInt16(val);
                           break;
                        case "2":
                           gain3.GainMode.SelectedIndex = Convert.ToInt16(val);
                           break;
                        case "3":
                           gain4.GainMode.SelectedIndex = Convert.ToInt16(val);
                           break;
                     }
                     disableUpdate = false;
                  }
                  ));
               }
            }
            // Every received message is logged with its sender address, whether or not it came
            // from this unit.
            Console.WriteLine("L:" + ex.RemoteEndPoint.Address + ":" + Encoding.Default.GetString(ex.Message, 0, ex.Message.Length));
         };
         this.elrivel.startListen();
      }
      #endregion
      private void dantePollTask_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e) {
         // Sleeps 10 * 1000 = 10000 ms between receiver requests. The loop has no exit, so it runs
         // until its thread ends.
         int msec = 10 * 1000;
         _ = new mdnsListener("239.254.50.0", 9000, true, this._m.defaultNic);
         while (true) {
            ThisUnit.RequestRecievers();
            Thread.Sleep(msec);
         }
      }
      

      private void loadDanteUnitSpecs() {
         doGains();
         Console.WriteLine($"Output Channels:{ThisUnit._channelsout}");
         // The two-output layout is also used for model "DD-RN31" whatever count that unit
         // reports. The next block excludes that model, so a DD-RN31 reporting four outputs shows
         // only two sliders.
         if(ThisUnit._channelsout == 2 || ThisUnit.Model == "DD-RN31") {
            atten1.Visibility = Visibility.Visible;
            atten1.chan = "0";
            atten1.d = ThisUnit;
            atten1._p = this;
            atten1.slValue.Value = Convert.ToDouble(ThisUnit._l1);
            atten1.channelname.Content = "Output 1";

            atten2.Visibility = Visibility.Visible;
            atten2.chan = "1";
            atten2.d = ThisUnit;
            atten2._p = this;
            atten2.slValue.Value = Convert.ToDouble(ThisUnit._l2);
            atten2.channelname.Content = "Output 2";
         }
         // The four-output layout repeats the first two sliders and then adds two more. The
         // controls start Collapsed in the XAML, so outputs beyond what the unit reports stay hidden,
         // and so does any count other than 2 or 4.
         if (ThisUnit._channelsout == 4 && ThisUnit.Model != "DD-RN31") {
            atten1.Visibility = Visibility.Visible;
            atten1.chan = "0";
            atten1.d = ThisUnit;
            atten1._p = this;
            atten1.slValue.Value = Convert.ToDouble(ThisUnit._l1);
            atten1.channelname.Content = "Output 1";

            atten2.Visibility = Visibility.Visible;
            atten2.chan = "1";
            atten2.d = ThisUnit;
            atten2._p = this;
            atten2.slValue.Value = Convert.ToDouble(ThisUnit._l2);
            atten2.channelname.Content = "Output 2";

            atten3.Visibility = Visibility.Visible;
            atten3.chan = "2";
            atten3.d = ThisUnit;
            atten3._p = this;
            atten3.slValue.Value = Convert.ToDouble(ThisUnit._l3);
            atten3.channelname.Content = "Output 3";

            atten4.Visibility = Visibility.Visible;
            atten4.chan = "3";
            atten4.d = ThisUnit;
            atten4._p = this;
            atten4.slValue.Value = Convert.ToDouble(ThisUnit._l4);
            atten4.channelname.Content = "Output 4";
         }
         // Content is concatenated as a string, so each call of this method appends the user file
         // name again after a space.
         settingsSiteSettings.Content += " " +_m.userfile;
         capabilities.Text = ThisUnit.Capabilities;
      }
      /// <summary>
      /// Only input counts of 2 and 4 show any gain controls. The stored gain values are treated as
      /// 1-based, so _g1 = 3 selects combo index 2, and a stored 0 gives index -1, which leaves the
      /// combo with no selection.
      /// </summary>
      private void doGains() {
         if (ThisUnit._channelsin == 2) {
            gain1.Visibility = Visibility.Visible;
            gain1.chan = "0";
            gain1.d = ThisUnit;
            gain1._p = this;
            gain1.GainMode.SelectedIndex = Convert.ToInt16(ThisUnit._g1) - 1;
            gain1.channelName.Content = "Input 1";

            gain2.Visibility = Visibility.Visible;
            gain2.chan = "1";
            gain2.d = ThisUnit;
            gain2._p = this;
            gain2.GainMode.SelectedIndex = Convert.ToInt16(ThisUnit._g2) - 1;
            gain2.channelName.Content = "Input 2";
         }
         if (ThisUnit._channelsin == 4) {
            gain1.Visibility = Visibility.Visible;
            gain1.chan = "0";
            gain1.d = ThisUnit;
            gain1._p = this;
            gain1.GainMode.SelectedIndex = Convert.ToInt16(ThisUnit._g1) - 1;
            gain1.channelName.Content = "Input 1";

            gain2.Visibility = Visibility.Visible;
            gain2.chan = "1";
            gain2.d = ThisUnit;
            gain2._p = this;
            gain2.GainMode.SelectedIndex = Convert.ToInt16(ThisUnit._g2) - 1;
            gain2.channelName.Content = "Input 2";

            gain3.Visibility = Visibility.Visible;
            gain3.chan = "2";
            gain3.d = ThisUnit;
            gain3._p = this;
            gain3.GainMode.SelectedIndex = Convert.ToInt16(ThisUnit._g3) - 1;
            gain3.channelName.Content = "Input 3";

            gain4.Visibility = Visibility.Visible;
            gain4.chan = "3";
            gain4.d = ThisUnit;
            gain4._p = this;
            gain4.GainMode.SelectedIndex = Convert.ToInt16(ThisUnit._g4) - 1;
            gain4.channelName.Content = "Input 4";
         }
      }


      private void buttonDeviceClose_Click(object sender, TextChangedEventArgs e) {
      }

      private void DeviceResults_TextChanged(object sender, TextChangedEventArgs e) {
      }

      private void ButtonDeviceClose_Click_1(object sender, RoutedEventArgs e) {
      }

      private void DeviceResults_TextChanged_1(object sender, TextChangedEventArgs e) {
      }

      private void Button_Click(object sender, RoutedEventArgs e) {
         // Sends the query to the unit's IP address on port 18700 through the listener created in
         // Listen. Any reply from that address is handled by the callback set up there.
         elrivel.mdnsSender("QG", ThisUnit.IpAddress, 18700);
      }

      private void Button_Click_1(object sender, RoutedEventArgs e) {
         elrivel.mdnsSender("QL", ThisUnit.IpAddress, 18700);
      }

      private void Button_Click_2(object sender, RoutedEventArgs e) {
         elrivel.mdnsSender("QP", ThisUnit.IpAddress, 18700);
      }
      /// <summary>
      /// Reads the string two characters at a time, taking only even start positions, and parses
      /// each pair as base 16, so "0aff" gives {0x0A, 0xFF}. An odd-length string throws on its
      /// last single character, and any non-hex character throws a FormatException.
      /// </summary>
      public static byte[] StringToByteArray(string hex) {
         return Enumerable.Range(0, hex.Length)
                          .Where(x => x % 2 == 0)
                          .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                          .ToArray();
      }
      private void Button_Click_3(object sender, RoutedEventArgs e) {
         string d = "27290040004230100000010100020020003100000000000000000000000000004d69632f4c696e6520496e70757420310044442d524e34322d39316136303900";
         byte[] data = StringToByteArray(d);
         d = "27290040097930100000010100010020003102100211830183028306031003114d69632f4c696e6520496e70757420310044442d524e34322d39316136303900";
         data = StringToByteArray(d);
      }

      private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
      }

      private void Button_Click_4(object sender, RoutedEventArgs e) {
         ThisUnit.UnitId();
      }

      private void Button_Click_5(object sender, RoutedEventArgs e) {
      }

      private void Button_Click_6(object sender, RoutedEventArgs e) {
         ThisUnit.RequestTransmitters();
      }

      private void Button_Click_7(object sender, RoutedEventArgs e) {
         ThisUnit.RequestRecievers();
      }

      private void Button_Click_8(object sender, RoutedEventArgs e) {
         foreach (string tx in ThisUnit.transmitters) {
         }
      }

      private void Button_Click_9(object sender, RoutedEventArgs e) {
         ThisUnit.RequestStatus();
      }

      private void Button_Click_10(object sender, RoutedEventArgs e) {
         foreach(KeyValuePair<string,string> rx in ThisUnit.receivers) {
         }
      }

      private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e) {

      }

      /// <summary>
      /// Swaps the save button for the name entry. Select(0, 0) puts the caret at the start of the
      /// box with no text selected.
      /// </summary>
      private void Button_Click_12(object sender, RoutedEventArgs e) {
         presetNameView.Visibility = Visibility.Visible;
         btnSaveConfig.Visibility = Visibility.Collapsed;
         presetName.Focus();
         presetName.Select(0, 0);
      }

      private void Button_Click_13(object sender, RoutedEventArgs e) {
         presetNameViewLibrary.Visibility = Visibility.Visible;
         btnSaveConfigLibrary.Visibility = Visibility.Collapsed;
         presetNameLibrary.Focus();
         presetNameLibrary.Select(0, 0);
      }

      /// <summary>
      /// Searches every open window whose exact type is MainWindow, then every unit whose Name
      /// equals this unit's. The preset state comes from that dictionary entry, while the model and
      /// mac come from ThisUnit. If several entries share the name, one save is made for each of
      /// them.
      /// </summary>
      private void SavemeSomePreset() {
         foreach (Window thewindow in Application.Current.Windows) {
            if (thewindow.GetType() == typeof(MainWindow)) {
               var someWindow = (MainWindow)thewindow;
               foreach (KeyValuePair<string, danteUnit> kvp in someWindow.danteUnits) {
                  // An empty name skips the save, though the preset list is still reloaded after
                  // the loops.
                  if (ThisUnit.Name == kvp.Value.Name && presetName.Text.Length > 0) {
                     Datamanager.SavePreset(_m.userfile, presetName.Text, ThisUnit.Model, ThisUnit.mac, kvp.Value.StateToPreset());
                  } 
               }
            }
         }
         loadAvailablePresets();
      }
      /// <summary>
      /// Follows the same search as SavemeSomePreset but writes through SaveLibraryPreset, which
      /// takes no user file, and then reloads the library list.
      /// </summary>
      private void SavemeSomePresetLibrary() {
         Console.WriteLine("got here");
         foreach (Window thewindow in Application.Current.Windows) {
            if (thewindow.GetType() == typeof(MainWindow)) {
               var someWindow = (MainWindow)thewindow;
               foreach (KeyValuePair<string, danteUnit> kvp in someWindow.danteUnits) {
                  if (ThisUnit.Name == kvp.Value.Name && presetNameLibrary.Text.Length > 0) {
                     Console.WriteLine($"saving {presetNameLibrary.Text} {kvp.Value.StateToPreset()} to library");
                     Datamanager.SaveLibraryPreset(presetNameLibrary.Text, ThisUnit.Model, ThisUnit.mac, kvp.Value.StateToPreset());
                  }
               }
            }
         }
         loadLibraryPresets();
      }

      private void RnetPollingEnabled_Click(object sender, RoutedEventArgs e) {
         foreach (Window thewindow in Application.Current.Windows) {
            if (thewindow.GetType() == typeof(MainWindow)) {
               var someWindow = (MainWindow)thewindow;
               // The flag is set only on units whose name matches this one. SaveUnit sits outside
               // that check, so it runs once per dictionary entry, each time with ThisUnit.Name.
               foreach (KeyValuePair<string, danteUnit> kvp in someWindow.danteUnits) {
                  Console.WriteLine($"ThisUnit.Name {ThisUnit.Name} Unit.name {kvp.Value.Name}");
                  if(ThisUnit.Name ==  kvp.Value.Name) {
                     if (rnetPollingEnabled.IsChecked.Value) {
                        kvp.Value.enableRNetPolling = 1;
                     } else {
                        kvp.Value.enableRNetPolling = 0;
                     }
                  }
                  Datamanager.SaveUnit(_m.userfile, ThisUnit.Name);
               }
            }
         }
      }

      private void Button_Click_14(object sender, RoutedEventArgs e) {
         foreach (Window thewindow in Application.Current.Windows) {
            if (thewindow.GetType() == typeof(MainWindow)) {
               var someWindow = (MainWindow)thewindow;
               // A MessageBox is shown for every matching unit, reporting whether UndoPreset found
               // a saved config to restore.
               foreach (KeyValuePair<string, danteUnit> kvp in someWindow.danteUnits) {
                  if (ThisUnit.Name == kvp.Value.Name) {
                     Console.WriteLine("Undo preset started");
                     if (kvp.Value.UndoPreset()) {
                        MessageBox.Show("Undo Successful");
                     } else {
                        MessageBox.Show("No Config was saved.  Nothing to undo.");
                     }
                  }
               }
            }
         }
      }


      private void Cancel_Add_View(object sender, RoutedEventArgs e) {
         presetNameView.Visibility = Visibility.Collapsed;
         btnSaveConfig.Visibility = Visibility.Visible;
      }

      /// <summary>
      /// An empty name only shows a prompt. The open PresetsForm views are still refreshed and the
      /// name entry is still hidden afterwards.
      /// </summary>
      private void SaveConfig(object sender, RoutedEventArgs e) {
         if (String.IsNullOrEmpty(presetName.Text)) {
            MessageBox.Show("Please provide a name for this config");
         } else {
            SavemeSomePreset();
         }
         // Each PresetsForm that TreeHelper.FindChildren returns under the main window gets its _m
         // reset and then reloads its presets with an empty filter string and reloads its models.
         foreach (var ps in TreeHelper.FindChildren<PresetsForm>(_m, false)) {
            Console.WriteLine($"Found a winder");
            ps._m = _m;
            ps.LoadPresets("");
            ps.LoadModels();
         }
         presetNameView.Visibility = Visibility.Collapsed;
         btnSaveConfig.Visibility = Visibility.Visible;
      }

      private void DantePollingEnabled_Click(object sender, RoutedEventArgs e) {
         foreach (Window thewindow in Application.Current.Windows) {
            if (thewindow.GetType() == typeof(MainWindow)) {
               var someWindow = (MainWindow)thewindow;
               foreach (KeyValuePair<string, danteUnit> kvp in someWindow.danteUnits) {
                  Console.WriteLine($"ThisUnit.Name {ThisUnit.Name} Unit.name {kvp.Value.Name}");
                  if (ThisUnit.Name == kvp.Value.Name) {
                     if (dantePollingEnabled.IsChecked.Value) {
                        kvp.Value.enableDantePolling = 1;
                     } else {
                        kvp.Value.enableDantePolling = 0;
                     }
                  }
                  Datamanager.SaveUnit(_m.userfile, ThisUnit.Name);
               }
            }
         }
      }

      private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e) {
         Console.WriteLine("Going..." + e.Uri.ToString());
         // The link's absolute URI is handed to Process.Start. Setting Handled afterwards stops
         // the hyperlink's own navigation from also running.
         System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
         e.Handled = true;
      }

      private void cancel_receivers(object sender, RoutedEventArgs e) {
         Console.WriteLine("cancel Receivers");
      }

      private void getHelp(object sender, RoutedEventArgs e) {
         // An open HelpForm named "HelpMe" is reused by activating it and switching its topic;
         // otherwise a new help window opens on the "Unit Overview" topic.
         var existingWindow = Application.Current.Windows.OfType<HelpForm>().Where(w => w.Name.Equals("HelpMe")).FirstOrDefault();

         if (existingWindow == null) {
            var childWindow1 = new HelpForm(null, "Unit Overview");
            childWindow1.Show();
         } else {
            existingWindow.Activate();
            existingWindow.HelpTopic("Unit Overview");
         }
      }

      /// <summary>
      /// Does the same as Button_Click_13, so either handler can be wired to the library save
      /// button.
      /// </summary>
      private void Save2Library(object sender, RoutedEventArgs e) {
         presetNameViewLibrary.Visibility = Visibility.Visible;
         btnSaveConfigLibrary.Visibility = Visibility.Collapsed;
         presetNameLibrary.Focus();
         presetNameLibrary.Select(0, 0);
      }
      private void SaveConfig2Library(object sender, RoutedEventArgs e) {
         if (String.IsNullOrEmpty(presetNameLibrary.Text)) {
            MessageBox.Show("Please provide a name for this config");
         } else {
            SavemeSomePresetLibrary();
         }
         // Refreshes the library view of each found PresetsForm rather than its preset view, even
         // when the name was empty and nothing was saved.
         foreach (var ps in TreeHelper.FindChildren<PresetsForm>(_m, false)) {
            Console.WriteLine($"Found a winder");
            ps._m = _m;
            ps.LoadLibrary("");
            ps.LoadModels();
         }
         presetNameViewLibrary.Visibility = Visibility.Collapsed;
         btnSaveConfigLibrary.Visibility = Visibility.Visible;
      }
      private void Cancel_Add_View_Library(object sender, RoutedEventArgs e) {
         presetNameViewLibrary.Visibility = Visibility.Collapsed;
         btnSaveConfigLibrary.Visibility = Visibility.Visible;
      }
      private void KeyHandler(object sender, KeyEventArgs e) {
         if (e.Key == Key.Return) {
            e.Handled = true;
            // The sender must be a TextBox; any other sender makes the as-cast yield null and Name
            // throw. Enter in a box other than the two named ones is still marked handled but
            // raises nothing.
            string name = (sender as TextBox).Name;
            switch (name) {
               case "presetName":
                  // Raising Click runs whatever Click handlers the save button has, so pressing
                  // Enter takes the same path as clicking it.
                  presetSave.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                  break;
               case "presetNameLibrary":
                  presetSave2Library.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                  break;
            }
         }
      }

      private void switchPanel1(object sender, RoutedEventArgs e) {
         // The three panels share one dock slot, so all are collapsed first and then only the one
         // named by the button's Tag is shown. An unknown Tag leaves every panel collapsed.
         this.statusPanel.Visibility = Visibility.Collapsed;
         this.settingsPanel.Visibility = Visibility.Collapsed;
         this.dantePanel.Visibility = Visibility.Collapsed;

         // The sender must be a Button with a Tag set; otherwise the cast or ToString throws, and
         // this happens after all three panels have already been collapsed.
         string whatPanel = ((Button)sender).Tag.ToString();

         switch (whatPanel) {
            case "stat":
               this.statusPanel.Visibility = Visibility.Visible;
               break;
            case "setting":
               settingsPanel.Visibility = Visibility.Visible;
               break;
            case "dante":
               dantePanel.Visibility = Visibility.Visible;
               break;
         }
      }
   }
}
