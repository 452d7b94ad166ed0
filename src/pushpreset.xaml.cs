/*
 * A window that pushes one preset to every known unit of that preset's model. The constructor
 * first gathers the matching units from any open MainWindow into units, then adds one
 * PresetModelSelect card per unit to unitSelect, with its name coloured by network status. Select
 * All and Select None set every checkbox. Push starts one task per card; PushToUnit reads the
 * checkbox and updates the status on the UI thread through the card's Dispatcher, and sends the
 * preset on the worker thread. The help button opens a new help window or reuses one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using GalnoTor;
using ELRIVELLogger;
using LorlaRix;


using MahApps.Metro.Controls;

namespace GarroTro
{
    /// <summary>
    /// Interaction logic for PresetPush.xaml
    /// </summary>
    /// 

    public partial class PresetPush : MetroWindow
    {
        public RNetPreset _p;
        public List<danteUnit> units = new List<danteUnit>();

        public PresetPush(RNetPreset p)
        {
            InitializeComponent();
            _p = p;
            // E.g. a preset "Hall A" for model "X1" gives the title: Push "Hall A" to X1 models.
            // LoadUnitSelections must run before DisplayUnits, since it fills units.
            this.Title = "Push \"" + p.presetName + "\" to " + p.presetModel + " models";
            LoadUnitSelections(p.presetModel);
            DisplayUnits();
        }

        public void DisplayUnits()
        {

            foreach (danteUnit unit in units)
            {
                PresetModelSelect tmpIt = new PresetModelSelect(unit);
                SetDeviceBackground(tmpIt, unit);
                // A WPF element Name must be a valid identifier, so a hyphen would throw; "amp-01"
                // becomes "amp_01". No other characters are replaced.
                tmpIt.Name = unit.Name.Replace('-', '_');
                unitSelect.Children.Add(tmpIt);
            }
        }


        /// <summary>
        /// Checks the exact type MainWindow and an exact, case-sensitive Model match. Matches are
        /// added to units without clearing it first, and every open MainWindow is scanned.
        /// </summary>
        public void LoadUnitSelections(string model)
        {
            foreach (Window win in Application.Current.Windows)
            {
                if(win.GetType() == typeof(MainWindow))
                {
                    foreach(danteUnit unit in (win as MainWindow).danteUnits.Values)
                    {
                        if (unit.Model == model)
                        {
                            Console.WriteLine("userSetName: {0} / {1}", unit.UserSetName, unit.Name);
                            units.Add(unit);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Checked in order: warning, error, online, then a grey fallback. The comparisons are
        /// exact, so a status of "Online" with a capital letter gets the grey look.
        /// </summary>
        public void SetDeviceBackground(PresetModelSelect child, danteUnit d)
        {
            if (d.NetStatus=="warning")
            {
                child.unitName.Background = (Brush)new BrushConverter().ConvertFromString(this.FindResource("Yellow").ToString());
                child.unitName.Foreground = (Brush)new BrushConverter().ConvertFromString(this.FindResource("LogoBlue").ToString());
                return;
            }
            if (d.NetStatus == "error")
            {
                child.unitName.Background = (Brush)new BrushConverter().ConvertFromString(this.FindResource("ErrorRed").ToString());
                child.unitName.Foreground = (Brush)new BrushConverter().ConvertFromString(this.FindResource("White1").ToString());
                return;
            }
            if ((d.NetStatus == "online"))
            {
                child.unitName.Background = (Brush)new BrushConverter().ConvertFromString(this.FindResource("Online").ToString());
                child.unitName.Foreground = (Brush)new BrushConverter().ConvertFromString(this.FindResource("White1").ToString());
                return;
            }
            child.unitName.Background = (Brush)new BrushConverter().ConvertFromString(this.FindResource("Grey1").ToString());
            child.unitName.Foreground = (Brush)new BrushConverter().ConvertFromString(this.FindResource("LogoBlue").ToString());
        }


        private void PresetSelectAll(object sender, RoutedEventArgs e)
        {
            // Every child is cast to PresetModelSelect; a child of any other type would throw
            // InvalidCastException.
            foreach(PresetModelSelect pms in unitSelect.Children)
            {
                pms.SetSelected();
            }
        }

        private void PresetSelectNone(object sender, RoutedEventArgs e)
        {
            foreach (PresetModelSelect pms in unitSelect.Children)
            {
                pms.ClearSelected();
            }
        }

        private void CloseMe(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Push2UnitsAsync(object sender, RoutedEventArgs e)
        {

            Push();
        }

        /// <summary>
        /// Starts one background task per listed unit and returns at once; the tasks are not
        /// awaited, so the try block only sees errors raised while starting them, and each task
        /// reports its own failure in its unit's status.
        /// </summary>
        private void Push()
        {
            //push preset to units as thread
            Console.WriteLine("Setting up background worker");
                Console.WriteLine("Got here");

            

            try
            {
                foreach (PresetModelSelect ms in unitSelect.Children)
                {
                     Console.WriteLine("Loopy...Loopy {0}", ms.Name);
                    // The foreach variable is a new variable on each pass, so each task captures
                    // its own card.
                    Task t = Task.Run(() =>
                    {
                        Console.WriteLine("loop");
                        PushToUnit(ms);

                    });
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());

            }



            Console.WriteLine("Okay, done");
        }



        public void PushToUnit(PresetModelSelect m)
        {
            bool isSelected = false;
            // Controls belong to the UI thread, so the worker reaches the card only through the
            // card's Dispatcher.
            Dispatcher ms = m.Dispatcher;

            // Invoke blocks until the action has run, so isSelected is set before the check below.
            // IsChecked == true counts an indeterminate box as unselected.
            ms.Invoke(new Action(() =>
            {
                Console.WriteLine("Processing {0}", m.unitName);
                if (m.modelSelected.IsChecked == true)
                {
                    isSelected = true;
                    m.SetStatus("Sending...");
                }
            }
            ));

            // Unselected units are skipped and keep their status text unchanged. A send that
            // throws shows Failed instead of Done.
            string status = "Done";
            if (isSelected)
            {
                try
                {
                    m.SendPreset(_p.presetString);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                    status = "Failed";
                }
            }

            ms.Invoke(new Action(() =>
            {
                Console.WriteLine("Processing {0}", m.unitName);
                if (isSelected)
                {
                    m.SetStatus(status);

                }
            }
            ));


        }


        private void GetHelp(object sender, RoutedEventArgs e)
        {
            // Looks for an open HelpForm named "HelpMe". If there is none, a new one opens on
            // "Batch Config"; otherwise that window is brought forward, switched to the topic and
            // restored if minimized.
            HelpForm popup = (from w in Application.Current.Windows.OfType<HelpForm>()
                              where w.Name.Equals("HelpMe")
                              select w).FirstOrDefault();

            if (popup == null)
            {

                HelpForm h = new HelpForm(null, "Batch Config");
                h.Show();
            }
            else
            {
                popup.Activate();
                popup.HelpTopic("Batch Config");
                popup.WindowState = System.Windows.WindowState.Normal;
            }
        }
    }
}
