/*
 * Lists saved presets as PresetRowItem rows in two lists, user presets from _m.userfile and
 * library presets, and offers model checkboxes that act as a single-choice filter. The constructor
 * loads both lists unfiltered and then builds the checkboxes. handleFilter clears every box except
 * the clicked one and reloads both lists for that model, or for all models when it was unchecked.
 * saveAllUnits turns each online EZ device's state into a user preset, and clearAllUnits deletes
 * every user preset; file import and export go to FileOperations.
 */
using MahApps.Metro.Controls;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Net.NetworkInformation;
using System.Timers;
using System.Text.RegularExpressions;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using GalnoTor;

namespace GarroTro
{
    /// <summary>
    /// Interaction logic for PresetsForm.xaml
    /// </summary>
    public partial class PresetsForm : System.Windows.Controls.UserControl
    {
        public NetworkInterface[] nics;
        public MainWindow _m;
      
  
        public PresetsForm(MainWindow m)
        {
            InitializeComponent();
            _m = m;
            LoadPresets("");
            LoadLibrary("");
            LoadModels();
        }
        /// <summary>
        /// User models come first; a library model is skipped only when the user list already holds
        /// that name, so such a model gets one box.
        /// </summary>
        public void LoadModels()
        {
            PresetFilters.Children.Clear();
            List<string> models = LorlaRix.Datamanager.GetModelNames(_m.userfile);
            List<string> models_library = LorlaRix.Datamanager.GetModelNamesLibrary();
            foreach (string model in models)
            {
                System.Windows.Controls.CheckBox g = new System.Windows.Controls.CheckBox();
                g.Content = model;
                g.Margin = new Thickness(10, 5, 10, 5);
                // All boxes share handleFilter, which reads the model from Content.
                g.Click += new RoutedEventHandler(handleFilter);
                PresetFilters.Children.Add(g);
            }
            foreach (string model in models_library)
            {
                if (models.Contains(model))
                {
                    Console.WriteLine("Gots {0} already", model);
                    continue;
                    //if user presets is the same model, skip it not we have the preset file as well
                }
                System.Windows.Controls.CheckBox g = new System.Windows.Controls.CheckBox();
                g.Content = model;
                g.Margin = new Thickness(10, 5, 10, 5);
                g.Click += new RoutedEventHandler(handleFilter);
                PresetFilters.Children.Add(g);
            }
        }
        public void LoadPresets(string model)
        {
            // Only PresetRowItem children are removed, so any other child of presetList stays;
            // ToList copies them first because the collection cannot change while it is
            // enumerated.
            foreach (PresetRowItem c in presetList.Children.OfType<PresetRowItem>().ToList())
            {
                presetList.Children.Remove(c);
            }
            // The word "all", in any case, means no filter; a model whose name only contains
            // those letters keeps its filter.
            if (model.ToLower() == "all") { model = ""; }
            bool foundSomething = false;

            Console.WriteLine("collecting presets from {0}", _m.userfile);
            var presets = LorlaRix.Datamanager.AvailablePresets(_m.userfile, model);
            if(presets.Count > 0) { foundSomething = true; }
            foreach (RNetPreset z in presets)
            {
                PresetRowItem p = new PresetRowItem(z, this);
                // User rows show presetDelete; library rows below set useLibrary and show
                // presetDeleteL instead.
                p.Width = presetList.Width;
                p.presetDelete.Visibility = Visibility.Visible;
                presetList.Children.Add(p);
            }
            // The placeholder is shown exactly when the lookup returned no presets.
            if (foundSomething)
            {
                this.nothingtoseehere.Visibility = Visibility.Hidden;
            }
            else
            {
                this.nothingtoseehere.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Same steps as LoadPresets for the library list, whose lookup takes no user file.
        /// </summary>
        public void LoadLibrary(string model)
        {
            foreach (PresetRowItem c in libraryList.Children.OfType<PresetRowItem>().ToList())
            {
                libraryList.Children.Remove(c);
            }
            if (model.ToLower() == "all") { model = ""; }
            bool foundSomething = false;

            var presets = LorlaRix.Datamanager.LibraryPresets(model);
            if(presets.Count > 0) { foundSomething = true; }

            foreach (RNetPreset z in presets)
            {
                PresetRowItem p = new PresetRowItem(z, this);
                p.Width = libraryList.Width;
                p.useLibrary = true;
                p.presetDeleteL.Visibility = Visibility.Visible;
                libraryList.Children.Add(p);
            }
            if (foundSomething)
            {
                this.nothingtoseehere2.Visibility = Visibility.Hidden;
            }
            else
            {
                this.nothingtoseehere2.Visibility = Visibility.Visible;
            }
        }

        private void handleFilter(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.CheckBox me = sender as System.Windows.Controls.CheckBox;
            // Example: with box A checked, clicking B leaves B true, so A is cleared and both
            // lists load B's presets; clicking A again leaves it false and both lists reload
            // unfiltered. A null state is not false and takes the filtered path.
            bool? state = me.IsChecked;
            foreach (System.Windows.Controls.CheckBox ch in PresetFilters.Children.OfType<System.Windows.Controls.CheckBox>())
            {
                ch.IsChecked = false;
            }
            me.IsChecked = state;
            if (state == false)
            {
                LoadPresets("");
                LoadLibrary("");
                return;
            }
            LoadPresets(me.Content.ToString());
            LoadLibrary(me.Content.ToString());
        }

        private void DoExport(object sender, RoutedEventArgs e)
        {
            FileOperations.DoExport(this);
        }

        private void DoImport(object sender, RoutedEventArgs e)
        {
            FileOperations.DoImport(this);
        }

        private void saveAllUnits(object sender, RoutedEventArgs e)
        {
            foreach (KeyValuePair<string, danteUnit> d in _m.danteUnits.OrderBy(cc => cc.Key))
            {
                // Only devices with isEzDevice set and NetStatus exactly "online" are saved,
                // visited in key order.
                if(d.Value.isEzDevice && d.Value.NetStatus == "online")
                {
                    Console.WriteLine("{0}", d.Value.DeviceName());
                    Console.WriteLine("preset >>{0}<<", d.Value.StateToPreset());
                    string preset = d.Value.StateToPreset();
                    // Keeps only letters, digits, spaces and hyphens, and the name is upper-cased
                    // when saved: "Stage_Left #2" becomes "STAGELEFT 2".
                    Regex rgx = new Regex("[^a-zA-Z0-9 -]");
                    string name = rgx.Replace(d.Value.DeviceName(), "");
                    Console.WriteLine("Saving Preset {0} for {1}", preset, d.Key);
                    // An empty preset is not saved; a failing save is logged and the loop moves on
                    // to the next device.
                    if (!String.IsNullOrEmpty(preset))
                    {                     
                        try
                        {
                            LorlaRix.Datamanager.SavePreset(_m.userfile, name.ToUpper(), d.Value.Model, "", preset);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.ToString());
                        }

                    }
                }
            }
            // Only the user list is reloaded, unfiltered; the library list is left as is.
            LoadPresets("");
        }

        private void HelpMe(object sender, RoutedEventArgs e)
        {
            HelpForm hForm = Application.Current.Windows.OfType<HelpForm>().Where(w => w.Name.Equals("HelpMe")).FirstOrDefault();
            if (hForm == null)
            {
                HelpForm h = new HelpForm(_m, "Profiles");
                h.Show();
            }
            else
            {
                hForm.Activate();
                hForm.HelpTopic("Profiles");
                // Unlike ImportForm's help handler, this one also restores a minimized window.
                hForm.WindowState = System.Windows.WindowState.Normal;
            }
        }
        private void doFilter(object sender, RoutedEventArgs e)
        {
            PresetFilters.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hides the filter panel that doFilter shows.
        /// </summary>
        private void HideFilter(object sender, MouseEventArgs e)
        {
            PresetFilters.Visibility = Visibility.Hidden;
        }

        private void DoExportL(object sender, RoutedEventArgs e)
        {
            FileOperations.DoExportL(this) ;
        }


        private void DoImportL(object sender, RoutedEventArgs e)
        {
            FileOperations.DoImportL(this);
        }



        private void clearAllUnits(object sender, RoutedEventArgs e)
        {
            // Deletes every row of rnetPresets in the user file with no confirmation; library
            // presets are not touched.
            LorlaRix.Datamanager.SiteSqlCommand(_m.userfile, "delete from rnetPresets");
            LoadPresets("");
            System.Windows.MessageBox.Show("All settings have been purged");
        }
    }
}
