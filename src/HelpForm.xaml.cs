/*
 * Shows help in a window that lists every topic from the data manager as a button in HelpMenu and
 * loads the chosen topic into webBrowser1. HelpTopic accepts stored text only when it is base64,
 * decodes it and highlights the matching button; otherwise it shows a fixed message. HelpTopic and
 * webnav share externalNav: HelpTopic clears it so its own load passes, webnav rearms it, and
 * later navigations go to Process.Start instead. Open reuses a window named HelpMe.
 */
using MahApps.Metro.Controls;
using GalnoTor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GarroTro
{
    /// <summary>
    /// Interaction logic for HelpForm.xaml
    /// </summary>
    public partial class HelpForm : MetroWindow
    {
        
        /// <summary>
        /// Starts true, so a navigation that does not come from HelpTopic is sent outside the
        /// window by webnav.
        /// </summary>
        public bool externalNav = true;
        public MainWindow _p;
        public List<danteUnit> units = new List<danteUnit>();

        /// <summary>
        /// Buttons are built before HelpTopic runs, because HelpTopic styles the button whose Tag
        /// matches the topic and would find none otherwise.
        /// </summary>
        public HelpForm(MainWindow p, string topic)
        {
            InitializeComponent();
            _p = p;
            Title = "Help - " + topic;
             LoadButtons();
            HelpTopic(topic);
            this.WindowState = WindowState.Normal;
        }

        private void LoadButtons()
        {
            StackPanel viewButtons = this.HelpMenu;
            var topics = LorlaRix.Datamanager.GetSystemHelpTopics();
            foreach (var t in topics)
            {
                System.Windows.Controls.Button r = new System.Windows.Controls.Button();
                r.Content = t;
                // The topic string is stored as Tag too; HelpTopicBtn and HelpTopic compare topics
                // through Tag, not through the shown Content.
                r.Tag = t;
                r.Click += HelpTopicBtn;
                r.Margin = new Thickness(5, 5, 5, 5);
                r.Height = 35;
                r.FontWeight = FontWeights.Bold;
                viewButtons.Children.Add(r);
            }

        }
        /// <summary>
        /// HelpMenu is expected to hold only buttons, since every child is cast to Button.
        /// </summary>
        private void ResetDashboardButtons()
        {
            Style s1 = (Style)FindResource("ButtonStyle99");
            foreach (System.Windows.Controls.Button cd in this.HelpMenu.Children)
            {
                cd.Style = s1;
            }
        }
        private void HelpTopicBtn(object sender, RoutedEventArgs e)
        {
            ResetDashboardButtons();
            System.Windows.Controls.Button b = (System.Windows.Controls.Button)sender;
            string topic = b.Tag.ToString();
            Style s1 = (Style)FindResource("ButtonStyle3");
            // HelpTopic resets all buttons again and gives MenuButtonPoint to the one whose Tag
            // matches, so that is the style the clicked button ends with.
            b.Style = s1;
            HelpTopic(topic);
        }

        /// <summary>
        /// Shows the topic in the open help window named HelpMe, restored and brought forward, or
        /// else in a new one.
        /// </summary>
        public static void Open(MainWindow p, string topic)
        {
            HelpForm hForm = Application.Current.Windows.OfType<HelpForm>().Where(w => w.Name.Equals("HelpMe")).FirstOrDefault();
            if (hForm == null)
            {
                new HelpForm(p, topic).Show();
            }
            else
            {
                hForm.Activate();
                hForm.HelpTopic(topic);
                hForm.WindowState = WindowState.Normal;
            }
        }

        public void HelpTopic(string topic)
        {
            try
            {
                externalNav = false;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            string row = "";
            // A null topic becomes empty; an empty topic still goes to the lookup but always ends
            // as the unavailable message below.
            if (string.IsNullOrEmpty(topic))
            {
                topic = "";
            }
            row = LorlaRix.Datamanager.GetSystemHelpTopic(topic);
            this.Title = "Help - " + topic;
            if (string.IsNullOrEmpty(topic) || string.IsNullOrEmpty(row) || DatabaseRefresh.IsBase64String(row) == false)
            {
                row = "This topic is unavailable";
            }
            else
            {
                // The decoded text is passed to NavigateToString, so it is shown as HTML.
                row = DatabaseRefresh.Base64Decode(row);
            }
            ResetDashboardButtons();
            foreach (System.Windows.Controls.Button cd in this.HelpMenu.Children)
            {
                // A topic with no matching button leaves every button in the reset style.
                if ((string)cd.Tag == topic)
                {
                    cd.Style = FindResource("MenuButtonPoint") as Style;
                }

            }
            ;
            // externalNav was cleared above so that webnav lets this load through once and then
            // rearms the flag.
            webBrowser1.NavigateToString(row);
            Console.WriteLine("z-externalNav:" + externalNav);
        }

        private void OpenSplash(object sender, RoutedEventArgs e)
        {
            bool found = false;
            // Every open splash window is brought forward; a new one is created only when none is
            // open.
            foreach (SplashScreen w in Application.Current.Windows.OfType<SplashScreen>())
            {
                found = true;
                w.Activate();
                w.BringIntoView();
            }
            if (found == false)
            {
                SplashScreen v = new SplashScreen();
                v.Show();
            }
        }
        private void LaunchELRIVELSite(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.vendor.example");
        }

        private void logoClearPointer(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Hand cursor while over the logo; logoClearPointer sets the override back to null to
        /// restore the normal cursor.
        /// </summary>
        private void logoSetPointer(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Hand;

        }

        private void webnav(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            Console.WriteLine("a-externalNav:" + externalNav);
            if (!externalNav)
            {
                try
                {
                    externalNav = true;
                    Console.WriteLine("b-externalNav:" + externalNav);
                }
                catch (Exception exc)
                {
                    Console.WriteLine("externalnav:" + exc.ToString());
                }
                return;
            }
            Console.WriteLine("Did I get here?");
            // Cancels the in-window load and passes the address to Process.Start, so the help text
            // itself is not replaced by the target page.
            e.Cancel = true;
            System.Diagnostics.Process.Start(e.Uri.ToString());
        }
    }
}
