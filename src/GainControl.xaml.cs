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

        /// <summary>
        /// Sends "SG", the channel, then the choice's index: gain 3 on channel "1" gives "SG12".
        /// Nothing is sent while _p.disableUpdate is set.
        /// </summary>
        private void SetGain(object sender, SelectionChangedEventArgs e)
        {
            if (!_p.disableUpdate)
            {
                d.SendRNetCommand("SG" + chan + GainMode.SelectedIndex);
            }
        }
    }
}
