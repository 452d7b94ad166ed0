/*
 * A settings row for one site configuration: it shows the site name, the number of rows in its
 * units table and a toggle for whether units are saved to the database. The constructor reads the
 * site's UpdateDB setting and counts its units. The toggle stores YES or NO, copies the new state
 * to a MainWindow whose selected site is this one, then raises the main window's refresh click.
 * Delete is refused for the selected site. ForgetAll empties the site's units table and, for the
 * current site, also clears the units and tabs held in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using LorlaRix;

namespace GarroTro
{
    /// <summary>
    /// Interaction logic for SiteConfigRowItem.xaml
    /// </summary>
    public partial class SiteConfigRowItem : UserControl
    {
        /// <summary>
        /// Site name this row was built for; the toggle compares it with a MainWindow's selected
        /// site.
        /// </summary>
        private string _n;
        SettingsForm _p;

        public SiteConfigRowItem(SettingsForm p,string name)
        {
            InitializeComponent();

            this._n = name;
            this._p = p;
            sName.Content = _n;

            string checkUpdateDB = Datamanager.GetSiteSetting(name, "UpdateDB");
            string unitCount = Datamanager.SiteSqlCommand2(name, "select count(name) from units;");
            this.unitCount.Content = unitCount +" Units";

            // Only an exact "NO" counts as off; a missing or any other value shows as on.
            if(checkUpdateDB =="NO")
            {
                siteSaveToDBButton.Foreground = System.Windows.Media.Brushes.Gray;
                siteSaveToDBButton.Tag = "OFF";
                siteSaveToDBButton.ToolTip = "Units Are NOT Being Saved To The Database.";
            }
            else
            {
                
                siteSaveToDBButton.Foreground = System.Windows.Media.Brushes.Green;
                siteSaveToDBButton.Tag = "ON";
                siteSaveToDBButton.ToolTip = "Units Are Being Saved To The Database.";
            }

        }

        private void deleteMe(object sender,RoutedEventArgs e)
        {
            string name = sName.Content.ToString();
            if (_p._m.SitesAvailable.SelectedValue.ToString() == name)
            {
                MessageBox.Show("Can't Delete Selected Site.  Switch to another one and then delete this site.");
                return;
            }
            Datamanager.DeleteSiteConfig(name);
            // The name is taken out of the main window's site list before LoadSites rebuilds the
            // settings list.
            _p._m.SitesAvailable.Items.Remove(name);
            _p.LoadSites();
        }

        private void updateSaveSetting(object sender, RoutedEventArgs e)
        {

            Button d = (Button)sender;
            // The Tag holds the state as "ON" or "OFF", first set by the constructor; each click
            // flips it and saves the matching YES or NO.
            if (d.Tag.ToString()=="ON")
            {
                d.Tag = "OFF";
                d.Foreground = System.Windows.Media.Brushes.Gray;
                d.ToolTip = "Units Are NOT Being Saved To The Database.";
                Datamanager.SaveSiteSetting(sName.Content.ToString(), "UpdateDB", "NO");
            }
            else
            {
                d.Tag = "ON";
                d.Foreground = System.Windows.Media.Brushes.Green;
                d.ToolTip = "Units Are Being Saved To The Database.";
                Datamanager.SaveSiteSetting(sName.Content.ToString(), "UpdateDB", "YES");
            }


            foreach (Window win in Application.Current.Windows)
            {
                // Only a MainWindow whose selected site is this row gets the new SiteUpdateDB
                // value and the button look; windows on other sites are left alone.
                if (win.GetType() == typeof(MainWindow)&&((win as MainWindow).SitesAvailable.SelectedValue.ToString()==this._n))
                {
                    if(d.Tag.ToString()=="ON")
                    {
                        (win as MainWindow).SiteUpdateDB = true;
                    }
                    else
                    {
                        (win as MainWindow).SiteUpdateDB = false;
                    }
                    //update MainWindow to reflect db switch.
                    Button b = (win as MainWindow).SaveToDbButton;
                    b.Tag = d.Tag;
                    b.Foreground = d.Foreground;
                    b.ToolTip = d.ToolTip;
                    Console.WriteLine("Consider updating the display here");
                }
            }


            // RaiseEvent runs the refresh button's Click handlers right away, before this method
            // returns.
            _p._m.btnMDNSRefresh.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void ForgetAll(object sender, RoutedEventArgs e)
        {
            // Deletes every row in the named site's units table; the count label is set to zero
            // without querying again.
            Datamanager.SiteSqlCommand(sName.Content.ToString(), "delete from units");
            unitCount.Content = "0 Units";

            // Units held in memory are cleared only when this site is the main window's current
            // userfile.
            if(sName.Content.ToString()==_p._m.userfile)
            {
                _p._m.danteUnits.Clear();
                _p._m.device_tabPanel.Children.Clear();
            }

            MessageBox.Show("All units have been purged");
        }
    }
}
