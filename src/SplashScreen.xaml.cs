/*
 * Shows a start-up window whose checkbox is tied to the stored HelpMode setting and whose button
 * opens help on the Dashboard topic. The checkbox state is read from settings once, when the
 * window is built, and written back on every click. Both buttons end by closing this window.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace GarroTro
{
    /// <summary>
    /// Interaction logic for SplashScreen.xaml
    /// </summary>
    public partial class SplashScreen : MahApps.Metro.Controls.MetroWindow
    {
        public SplashScreen()
        {
            InitializeComponent();
            String mode = LorlaRix.Datamanager.GetSystemSetting("HelpMode");
            // An empty, unset value counts as ON, so the box starts unchecked until a user checks
            // it.
            if (mode == "" || mode == "ON")
            {
                autoHelp.IsChecked = false;

            }
            else
            {
                autoHelp.IsChecked = true;
            }

        }
        private void setAutoOpen(object sender, RoutedEventArgs e)
        {
            if ((sender as CheckBox).IsChecked == true)
            {
                 LorlaRix.Datamanager.SaveSystemSetting("HelpMode", "OFF");
            }
            else
            {
                LorlaRix.Datamanager.SaveSystemSetting("HelpMode", "ON");
            }
        }
        private void CloseMe(object sender, RoutedEventArgs e)
        {

            this.Close();
        }
        private void getStarted(object sender, RoutedEventArgs e)
        {
            // Reuses an already open help window named HelpMe so that only one is shown; otherwise
            // a new one opens on the Dashboard topic.
            HelpForm helpWindow = Application.Current.Windows.OfType<HelpForm>().Where(w => w.Name.Equals("HelpMe")).FirstOrDefault();

            if (helpWindow == null)
            {
                HelpForm temphelp = new HelpForm(null, "Dashboard");
                temphelp.Show();

            }
            else
            {
                // If the window is already open, we'll bring it to the foreground.
                helpWindow.Activate();
                helpWindow.HelpTopic("Dashboard");
                helpWindow.WindowState = WindowState.Normal;
            }
            this.Close();

        }
    }
}
