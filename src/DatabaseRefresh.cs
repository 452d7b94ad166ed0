using Makaretu.Dns;
using System.Data.SQLite;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Forms;
using static GarroTro.MainWindow;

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
    }
}
