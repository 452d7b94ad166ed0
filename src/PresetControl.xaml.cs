/*
 * Shows one stored preset as a row and pushes it to a unit when its button is clicked. The row
 * keeps the preset and the UnitPresets form that created it. On click it finds the MainWindow
 * among the open windows and picks the unit whose Name matches the form's ThisUnit. It saves that
 * unit's state, loads the preset from the library or the user file as useLibrary selects, and
 * shows the preset text on the form. showSettings and hideSettings swap the row between
 * highlighted and plain colors.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Newtonsoft.Json;
using LorlaRix;
using GalnoTor;
using Forms = System.Windows.Forms;
using ELRIVEL_Net_Controller;


namespace GarroTro
{
    /// <summary>
    /// Interaction logic for PresetControl.xaml
    /// </summary>
    /// 
    public partial class PresetControl : UserControl
    {

        private UnitPresets _callingform;
        /// <summary>
        /// Chooses the preset source on click: true reads the shared library, false reads the
        /// MainWindow's user file.
        /// </summary>
        public bool useLibrary;

        private RNetPreset _p = new RNetPreset();

        public PresetControl(RNetPreset p, UnitPresets callingForm)
        {
            _p = p;
            _callingform = callingForm;
            InitializeComponent();

            presetName.Content = p.presetName;
            presetModel.Content = p.presetModel;

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            foreach (object _w in System.Windows.Application.Current.Windows)
            {
                if (_w.GetType() == typeof(MainWindow))
                {
                    foreach (KeyValuePair<string, danteUnit> _d in (_w as MainWindow).danteUnits)
                    {
                        if (_callingform.ThisUnit.Name == _d.Value.Name)
                        {
                            // State is saved before LoadPreset so the unit's settings from before
                            // the preset can be restored later.
                            _d.Value.SaveState();
                            Console.WriteLine("preset control: {0}", _d.Value._deviceundostate);
                            if (useLibrary)
                            {

                                _d.Value.LoadPreset(LorlaRix.Datamanager.GetLibraryPreset(_p.presetName, _p.presetModel));
                            }
                            else
                            {
                                _d.Value.LoadPreset(LorlaRix.Datamanager.GetPreset((_w as MainWindow).userfile, _p.presetName, _p.presetModel));
                            }
                            _callingform.presetdata.Text = LorlaRix.Datamanager.GetPreset((_w as MainWindow).userfile, _p.presetName, _p.presetModel);
                        }
                    }
                }
            }


            // Shown after the scan whether or not any unit matched the calling form's unit name.
            MessageBox.Show("Configuration has been sent");
        }
        public void showSettings(object sender, RoutedEventArgs e)
        {
            presetPushBtn.Visibility = Visibility.Visible;
            // Each resource's string form is parsed as a color; a key that is missing, or whose
            // text is not a color, makes FindResource or ConvertFromString throw.
            Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(this.FindResource("LogoBlue").ToString()));
            presetName.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(this.FindResource("White1").ToString()));
            presetModel.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(this.FindResource("White1").ToString()));

        }
        public void hideSettings(object sender, RoutedEventArgs e)
        {
            presetPushBtn.Visibility = Visibility.Hidden;
            Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(this.FindResource("Black").ToString()));
            presetName.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(this.FindResource("LogoBlue").ToString()));
            presetModel.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(this.FindResource("LogoBlue").ToString()));
        }

    }
}
