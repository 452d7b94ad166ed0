using Makaretu.Dns;
using System.Data.SQLite;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Forms;
using static GarroTro.MainWindow;
using System;
using System.Configuration;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using LorlaRix;
using Newtonsoft.Json.Linq;

namespace GarroTro {
    internal partial class DatabaseRefresh {

        public string myversion, myhelp, mymodel;
        private string helptopics;

        /// <summary>
        /// Captured once when this object is constructed, so later changes to either UniqueInstance
        /// are not seen here.
        /// </summary>
        public SettingsForm _p = SettingsForm.UniqueInstance;
        public MainWindow _m = MainWindow.UniqueInstance;

        /// <summary>
        /// The update server, from the appSettings key UpdateServer of the app's config file.
        /// </summary>
        private static string Server
        {
            get { return ConfigurationManager.AppSettings["UpdateServer"]; }
        }

        public DatabaseRefresh(SettingsForm p)
        {
            _p = p;
        }

        public static bool IsBase64String(string s)
        {
            return Data.IsBase64String(s);
        }

        public static string Base64Decode(string s)
        {
            return Data.Base64Decode(s);
        }

        /// <summary>
        /// What an update does without a window. It is a class of its own because DatabaseRefresh,
        /// whose fields are WPF types, can't be loaded where WPF is missing.
        /// </summary>
        public static class Data
        {
            public static bool IsBase64String(string s)
            {
                try
                {
                    Convert.FromBase64String(s);
                    return true;
                }
                catch (FormatException)
                {
                    return false;
                }
            }

            /// <summary>
            /// Help text is Base64 of UTF-8 HTML.
            /// </summary>
            public static string Base64Decode(string s)
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(s));
            }

            public static string Download(string server, string file)
            {
                using (WebClient web = new WebClient { Encoding = Encoding.UTF8 })
                {
                    return web.DownloadString(server.TrimEnd('/') + "/" + file);
                }
            }

            /// <summary>
            /// Stores every topic of the server's helptopics.json, then the help version.
            /// </summary>
            public static void StoreHelpTopics(string server, string version)
            {
                foreach (JObject topic in JArray.Parse(Download(server, "helptopics.json")))
                {
                    Datamanager.SaveSystemHelpTopic((string)topic["topic"], (string)topic["text"]);
                }
                Datamanager.SaveSystemSetting("HelpVersion", version);
            }

            /// <summary>
            /// Stores the website and datasheet links of every model in the server's models.json,
            /// then the model version.
            /// </summary>
            public static void StoreModels(string server, string version)
            {
                foreach (JObject model in JArray.Parse(Download(server, "models.json")))
                {
                    Datamanager.SaveSystemModel((string)model["model"], (string)model["website"], (string)model["datasheet"]);
                }
                Datamanager.SaveSystemSetting("ModelVersion", version);
            }
        }

        /// <summary>
        /// Shows the versions the server offers beside the installed ones, with a Get button for
        /// each that differs. A server that can't be reached is said in the panel.
        /// </summary>
        public async void CheckVersion()
        {
            try
            {
                JObject offered = JObject.Parse(await Task.Run(() => Data.Download(Server, "version.json")));
                myversion = (string)offered["software"];
                myhelp = (string)offered["help"];
                mymodel = (string)offered["models"];
            }
            catch (Exception e)
            {
                Console.WriteLine("CheckVersion(): " + e.Message);
                _p.swAvailable.Content = "The update server can't be reached.";
                return;
            }
            Offer(_p.swAvailable, _p.swGetBtn, myversion, System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(), GetSoftware);
            Offer(_p.helpAvailable, _p.helpGetBtn, myhelp, Datamanager.GetSystemSetting("HelpVersion"), GetHelp);
            Offer(_p.modelAvailable, _p.modelGetBtn, mymodel, Datamanager.GetSystemSetting("ModelVersion"), GetModels);
        }

        /// <summary>
        /// The button keeps this check in its Tag, and its handler is attached once however often
        /// the check runs.
        /// </summary>
        private void Offer(System.Windows.Controls.Label available, System.Windows.Controls.Button get, string version, string installed, RoutedEventHandler click)
        {
            available.Content = version == installed ? version + " installed" : version + " available";
            get.Visibility = version == installed ? Visibility.Collapsed : Visibility.Visible;
            get.Tag = this;
            get.Click -= click;
            get.Click += click;
        }

        private static void GetSoftware(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(Server.TrimEnd('/') + "/download.html");
        }

        private static void GetHelp(object sender, RoutedEventArgs e)
        {
            DatabaseRefresh d = (DatabaseRefresh)((FrameworkElement)sender).Tag;
            Install(d._p.helpAvailable, (UIElement)sender, d.myhelp, Data.StoreHelpTopics);
        }

        private static void GetModels(object sender, RoutedEventArgs e)
        {
            DatabaseRefresh d = (DatabaseRefresh)((FrameworkElement)sender).Tag;
            Install(d._p.modelAvailable, (UIElement)sender, d.mymodel, Data.StoreModels);
        }

        private static void Install(System.Windows.Controls.Label available, UIElement get, string version, Action<string, string> store)
        {
            try
            {
                store(Server, version);
                available.Content = version + " installed";
                get.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Install(): " + ex.Message);
                available.Content = "The update server can't be reached.";
            }
        }
    }
}
