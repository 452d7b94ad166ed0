using System;
using System.Windows;
using System.Windows.Controls;

using GalnoTor;

namespace GarroTro
{
    /// <summary>
    /// Interaction logic for gainControl.xaml
    /// </summary>
    public partial class GainControl : UserControl
    {
        /// <summary>
        /// These fields are public and never set in this class; callers assign them after
        /// construction.
        /// </summary>
        public int gainlevel;
        public danteEdit _p;
        public String chan;
        public danteUnit d;
        public GainControl()
        {
            InitializeComponent();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
        }
    }
}
