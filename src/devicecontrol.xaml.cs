/*
 * A WPF tile for one unit in the main window's device panel, whose menu and button handlers act on
 * that unit. Each handler finds its unit in the shared `_m.danteUnits` dictionary by comparing the
 * control's `Name` with the unit name after hyphens become underscores, mostly ignoring case. From
 * there the handlers toggle display visibility, save or delete the unit through `Datamanager`, and
 * open per-unit windows. Those windows are edit, presets, keywords and a WinForms config form.
 * Each is looked up by the same normalized name first, so an open one is brought forward instead
 * of a second being created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalnoTor;
using LorlaRix;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using MahApps.Metro.Controls;
using System.Net.NetworkInformation;

namespace GarroTro
{
    /// <summary>
    /// Interaction logic for devicecontrol.xaml
    /// </summary>
    public partial class DeviceControl : UserControl
    {
        /// <summary>
        /// Main window this tile belongs to; the handlers read `danteUnits`, `device_tabPanel`,
        /// `userfile` and `defaultNic` from it. Set only by the constructor.
        /// </summary>
        public MainWindow _m;
       
        public DeviceControl(MainWindow m)
        {
            InitializeComponent();
            this._m = m;
        }
        /// <summary>
        /// Disables the Configure and Unit Presets items when the matching unit is not an Ez
        /// device. Nothing here turns them back on, and any exception is only written to the
        /// console.
        /// </summary>
        private void conMenu1_Opening_remove(object sender, CancelEventArgs e)
        {
            try
            {
                foreach(danteUnit du in _m.danteUnits.Values)
                {
                    Console.WriteLine("   ***looping du *****************");
                    // Matching example: a unit named "Amp-01" becomes "AMP_01", which equals a
                    // control named "amp_01" or "AMP_01" once both are upper-cased.
                    if (this.Name.ToUpper() == du.Name.Replace('-', '_').ToUpper())
                    {
                        Console.WriteLine("               found {0}", this.Name);
                        if (!du.isEzDevice)
                        {
                            ELRIVELContext.IsEnabled = false;
                            ELRIVELSettings.IsEnabled = false;
                        }
                        
                    }
                }
            }catch(Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

       /// <summary>
       /// Sends an identify request through `UnitId` to every unit whose normalized name equals
       /// this control's `Name`. It searches each open window of exact type `MainWindow` instead of
       /// using `_m`.
       /// </summary>
       public void IdMe(Object sender, RoutedEventArgs e)
       {
            foreach (Window w in Application.Current.Windows)
            {
                if (w.GetType() == typeof(MainWindow))
                {
                    foreach (danteUnit u in (w as MainWindow).danteUnits.Values)
                    {
                        // Unlike the other handlers, this comparison does not upper-case either
                        // side, so the case must already match.
                        if (this.Name == u.Name.Replace('-','_'))
                        {
                            u.UnitId();
                            continue;
                        }
                    }
                }
            }
            // Closes the context menu whether or not a unit was found.
            ControlContext.IsOpen = false;
        }

        public void showSettings(Object sender, RoutedEventArgs e)
        {
            this.SettingsButton.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Flips `isVisible` on each matching unit, so repeated clicks alternate between hidden and
        /// shown.
        /// </summary>
        public void HideFromDisplay(Object sender, RoutedEventArgs e)
        {
            foreach (Window w in Application.Current.Windows)
            {
                if (w.GetType() == typeof(MainWindow))
                {
                    foreach (danteUnit u in (w as MainWindow).danteUnits.Values)
                    {
                        // Only the visibility flag changes here; the tile itself stays in the
                        // panel until the main window relayouts.
                        if (this.Name.ToUpper() == u.Name.Replace('-', '_').ToUpper())
                        {
                            if (u.isVisible)
                            {
                                u.isVisible = false;

                                continue;
                            }
                            else
                            {
                                u.isVisible = true;
                                continue;
                            }
                        }
                    }
                    (w as MainWindow).RefreshLayoutAsync();
                }
            }
        }
        public void SwapHide(Object sender, RoutedEventArgs e)
        {
        }
        public void hideSettings(Object sender, RoutedEventArgs e)
        {
            this.SettingsButton.Visibility = Visibility.Hidden;
        }
        public void OpenSettings(Object sender, RoutedEventArgs e)
        {
           
        }
        /// <summary>
        /// Re-evaluated on every menu open, so the item states and the hide label track the unit's
        /// current flags.
        /// </summary>
        private void UserControl_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            Console.WriteLine("****************************************************");
            foreach (danteUnit du in _m.danteUnits.Values)
            {
                if (this.Name.ToUpper() == du.Name.Replace('-', '_').ToUpper())
                {
                    
                    // Configure and Unit Presets follow the unit's RNet capability each time the
                    // menu opens.
                    ELRIVELContext.IsEnabled = du.isEzDevice;
                    ELRIVELSettings.IsEnabled = du.isEzDevice;
                    // The header names the action `HideFromDisplay` will perform next: hide if
                    // currently visible, otherwise un-hide.
                    if (du.isVisible)
                    {
                        hideLink.Header = "Hide From Display (This Session Only)";
                    }
                    else
                    {
                        hideLink.Header = "Un-Hide";
                    }
                }  
            }
        }
        /// <summary>
        /// Removes the tile, then the unit's stored row and dictionary entries.
        /// </summary>
        private void DeleteUnit(Object sender, RoutedEventArgs e)
        {
                // The panel removal is queued on the panel's dispatcher. It runs after this
                // handler returns, not before the data removal below.
                this._m.device_tabPanel.Dispatcher.BeginInvoke((Action)(() =>
                {
                    this._m.device_tabPanel.Children.Remove(this);
                }));
                // Deletion goes by the MAC shown in the label, not by name. Both the stored row
                // and every dictionary entry with that MAC are removed, so duplicate entries that
                // share a MAC all go. A tile with no MAC removes only its own unit, by name.
                if (string.IsNullOrEmpty(this.mac.Content?.ToString()))
                {
                    // `ToList` snapshots the dictionary so entries can be removed while looping.
                    foreach (KeyValuePair<String, danteUnit> entry in _m.danteUnits.ToList())
                    {
                        // The stored row is deleted only when `TryRemove` actually removed the
                        // entry.
                        if (this.Name.ToUpper() == entry.Value.Name.Replace('-', '_').ToUpper() && _m.danteUnits.TryRemove(entry.Key, out danteUnit gone))
                        {
                            Datamanager.DeleteUnitByName(_m.userfile, gone.Name);
                        }
                    }
                    return;
                }
                // The stored row goes first, keyed by the MAC text, before any dictionary entry is
                // touched.
                Datamanager.DeleteUnit(_m.userfile, this.mac.Content.ToString());
                
                // `OrderBy` buffers all entries before yielding any, so `TryRemove` inside the
                // loop does not disturb the enumeration.
                foreach (KeyValuePair<String, danteUnit> entry in _m.danteUnits.OrderBy(cc => cc.Key))
                {
                    Console.WriteLine("   DELETE checking >{0}< for >{1}<:>{2}<", this.name.Content.ToString(), entry.Value.Name, entry.Key);
                    // Exact, case-sensitive string comparison between the unit's MAC and the label
                    // text.
                    if (entry.Value.mac == this.mac.Content.ToString())
                    {
                        Console.WriteLine("   DELETE Found {0}", this.name.Content.ToString());
                        danteUnit du;
                        if (_m.danteUnits.TryRemove(entry.Key, out du))
                        {
                            Console.WriteLine("         DELETE removed {0} from collection", entry.Key);
                        }
                    }
                }
                Console.WriteLine("calling refresh now...");
        }
       /// <summary>
       /// Opens the edit window for the matching unit, or restores and activates one already open
       /// under the same normalized name.
       /// </summary>
       private void OpenDeviceEdit(Object sender, RoutedEventArgs e)
       {
            foreach (danteUnit du in _m.danteUnits.Values)
            {
                if (this.Name.ToUpper() == du.Name.Replace('-', '_').ToUpper())
                {
                    Console.WriteLine("open this guy {0}", this.Name);
                    var openWindows = Application.Current.Windows.OfType<danteEdit>();
                    bool open = true;
                    foreach (Window f in openWindows)
                    {
                        // Window names were set upper-cased at creation, so the comparison
                        // upper-cases the unit side to match.
                        if (f.Name.ToUpper() == du.Name.Replace('-', '_').ToUpper())
                        {
                            f.WindowState = WindowState.Normal;
                            f.Activate();
                            open = false;
                        }
                    }
                    if (open)
                    {
                        // WPF `Name` must be a valid identifier and throws on a hyphen; for
                        // example, "Amp-01" is stored as "AMP_01".
                        var p = new danteEdit(this._m, du)
                        {
                            Name = du.Name.Replace('-', '_').ToUpper() // I avoid "funny" characters in the name
                        };
                        p.Show();
                    }
                }
            }
            
        }
        private void OpenDeviceConfig(Object sender, RoutedEventArgs e)
        {
            foreach (danteUnit du in _m.danteUnits.Values)
            {
                if (this.Name.ToUpper() == du.Name.Replace('-', '_').ToUpper())
                {
                    Console.WriteLine("open this guy {0}", this.Name);
                    if (du.Model == "D-RNC")
                    {
                        System.Diagnostics.Process.Start("http://" + du.IpAddress);
                    }
                    else
                    {
                        // The config form is WinForms, so open instances come from WinForms'
                        // `OpenForms`, not WPF's window list.
                        var openForms = System.Windows.Forms.Application.OpenForms;
                        bool open = true;
                        foreach (System.Windows.Forms.Form f in openForms)
                        {
                            Console.WriteLine("  checking form {0}", f.Name);
                            // Filters by the form's full type name string before comparing names.
                            if (f.GetType().ToString() == "ELRIVEL_Net_Controller.Form1")
                            {
                                if (f.Name.ToUpper() == du.Name.Replace('-', '_').ToUpper())
                                {
                                    f.Show();
                                    f.WindowState = System.Windows.Forms.FormWindowState.Normal;
                                    f.BringToFront();
                                    open = false;

                                }
                            }
                        }
                        // A new form is created only for Ez devices. Non-Ez units with no open
                        // form get nothing.
                        if (open && du.isEzDevice)
                        {
                            // The form receives the main window's default network interface, plus
                            // the main window and unit it configures.
                            var p = new ELRIVEL_Net_Controller.Form1(this._m.defaultNic)
                            {
                                _m = this._m,
                                ThisUnit = du,
                                Name = du.Name.Replace('-', '_').ToUpper() // I avoid "funny" characters in the name
                            };
                            p.Show();
                        }
                    }
                }
            }
        }
 
       /// <summary>
       /// Entry point for the gear button. Ez devices go on to `OpenDeviceConfig`; any other unit
       /// gets a "Not Configurable" message.
       /// </summary>
       private void OpenGear(Object sender, RoutedEventArgs e)
        {
            foreach (danteUnit du in _m.danteUnits.Values)
            {
                if (this.Name.ToUpper() == du.Name.Replace('-', '_').ToUpper())
                {
                    if (du.isEzDevice){
                        try
                        {
                            // `OpenDeviceConfig` does not read its sender or event arguments, so
                            // nulls are passed.
                            OpenDeviceConfig(null, null);
                        }
                        catch (Exception er)
                        {
                            // Any failure while opening config is logged and shown in a WinForms
                            // message box with the full exception text.
                            Console.WriteLine("Form1 Invoker: " + er.ToString());
                            System.Windows.Forms.MessageBox.Show("Caught One:" + er.ToString());
                        }
                    }
                    else
                    {
                        MessageBox.Show("This Unit is Not Configurable");
                    }
                }
            }

        }

        /// <summary>
        /// Same reuse-or-create pattern as `OpenDeviceEdit`, for the `UnitPresets` window.
        /// </summary>
        private void LoadUnitSettings(Object sender, RoutedEventArgs e)
        {
            foreach(danteUnit du in _m.danteUnits.Values)
            {
                if(this.Name.ToUpper() == du.Name.Replace('-', '_').ToUpper())
                {
                    Console.WriteLine("open this guy {0}", this.Name);
                    var openWindows = Application.Current.Windows.OfType<UnitPresets>();
                    bool open = true;
                    foreach (Window f in openWindows)
                    {
                        if (f.Name.ToUpper() == du.Name.Replace('-', '_').ToUpper())
                        {
                            f.WindowState = WindowState.Normal;
                            f.Activate();
                            open = false;
                        }
                    }
                    if (open)
                    {
                        var p = new UnitPresets(this._m, du)
                        {
                            Name = du.Name.Replace('-', '_').ToUpper() // I avoid "funny" characters in the name
                        };
                        p.Show();
                    }

                }
            }

        }
        /// <summary>
        /// Saves the matching unit by name, marks its tile as saved, and confirms with a message
        /// per match.
        /// </summary>
        private void SaveToDatabase(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (danteUnit du in _m.danteUnits.Values)
                {
                    if (this.Name.ToUpper() == du.Name.Replace('-', '_').ToUpper())
                    {
                        Datamanager.SaveUnit(_m.userfile, du.Name);
                        UpdateUI(du);
                        System.Windows.MessageBox.Show("Unit Has Been Saved");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the loop and only its message is shown; later matches are not
                // saved.
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Finds the tile for the given unit by normalized name and shows its saved indicator.
        /// </summary>
        private void UpdateUI(danteUnit d)
        {
            // The cast assumes every child of device_tabPanel is a DeviceControl. Any other child
            // type throws InvalidCastException.
            foreach(DeviceControl u in this._m.device_tabPanel.Children)
            {
                // Upper-casing before or after the replace gives the same result, since neither
                // hyphen nor underscore changes with case.
                if (u.Name.ToUpper() == d.Name.ToUpper().Replace('-','_'))
                {
                    u.savedToDBIndicator.Visibility = Visibility.Visible;
                    
                    // Stops at the first tile with that name, so only one indicator is set.
                    break;
                }
            }
        }
        /// <summary>
        /// Same reuse-or-create pattern for the `UnitKeywords` window. This one is built from the
        /// unit alone, without the main window.
        /// </summary>
        private void editKeywords(Object sender, RoutedEventArgs e)
        {
            foreach (danteUnit du in _m.danteUnits.Values)
            {
                if (this.Name.ToUpper() == du.Name.Replace('-', '_').ToUpper())
                {
                    Console.WriteLine("open this guy {0}", this.Name);
                    var openWindows = Application.Current.Windows.OfType<UnitKeywords>();
                    bool open = true;
                    foreach (Window f in openWindows)
                    {
                        if (f.Name.ToUpper() == du.Name.Replace('-', '_').ToUpper())
                        {
                            f.WindowState = WindowState.Normal;
                            f.Activate();
                            open = false;
                        }
                    }
                    if (open)
                    {
                        var p = new UnitKeywords(du)
                        {
                            Name = du.Name.Replace('-', '_').ToUpper() // I avoid "funny" characters in the name
                        };
                        // Opened modally with `ShowDialog`, so this handler blocks until the
                        // keywords window closes.
                        p.ShowDialog();
                    }

                }
            }
        }
    }
}
