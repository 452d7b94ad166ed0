/*
 * Lets a user edit the tag text of one unit and writes it back into the main window's unit list.
 * The text box starts filled with the unit's current keywords. Saving copies the text to the
 * matching units, stores them and closes the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.IconPacks;

namespace GarroTro
{
    /// <summary>
    /// Interaction logic for UnitKeywords.xaml
    /// </summary>

    public partial class UnitKeywords : MahApps.Metro.Controls.MetroWindow
    {
        public GalnoTor.danteUnit _ThisUnit;
     
        public UnitKeywords(GalnoTor.danteUnit ThisUnit)
        {
            _ThisUnit = ThisUnit;
            InitializeComponent();
            this.Title = _ThisUnit.DeviceName() + " Tags";
            unitKeywords.Text = _ThisUnit.keywords;
            unitKeywords.Focus();
            // Puts the caret after the existing text so typing appends to the tags.
            unitKeywords.Select(unitKeywords.Text.Length, 0);
        }
        private void SaveMe(object sender, RoutedEventArgs e)
        {
            foreach (Window window in Application.Current.Windows)
            {
                if (window.GetType() == (typeof(MainWindow)))
                {

                    foreach (KeyValuePair<string, GalnoTor.danteUnit> thisUnit in (window as MainWindow).danteUnits)
                    {
                        Console.WriteLine("ThisUnit.Name {0} Unit.name {1}", _ThisUnit.Name, thisUnit.Value.Name);
                        // Units are matched by Name rather than by reference, so every entry with
                        // that Name is updated and saved.
                        if (_ThisUnit.Name == thisUnit.Value.Name)
                        {
                            Console.WriteLine("Updating Keywords for {0}", thisUnit.Value.Name);
                            thisUnit.Value.keywords = unitKeywords.Text;
                            LorlaRix.Datamanager.SaveUnit((window as MainWindow).userfile, thisUnit.Value.Name);
                        }
                    }
                }
            }
            // The window closes even when no MainWindow is open, and in that case nothing is
            // saved.
            this.Close();

        }


        private void getHelp(object sender, RoutedEventArgs e)
        {
            HelpForm.Open(null, "Tags");
        }

    }
}
