/*
 * A checkable card for one Dante unit in the push window. It shows the unit's name, IP and MAC,
 * holds the checkbox that marks the unit for a push, shows a status line, and passes send,
 * identify and undo actions on to the wrapped unit.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;



using LorlaRix;
using MahApps.Metro.Controls;

namespace GarroTro
{
    /// <summary>
    /// Interaction logic for PresetModelSelect.xaml
    /// </summary>
    public partial class PresetModelSelect : UserControl
    {
        public GalnoTor.danteUnit _d;

        public PresetModelSelect(GalnoTor.danteUnit d)
        {

            InitializeComponent();
            _d = d;
            unitName.Text = d.DeviceName().ToUpper();
            unitMac.Text = d.IpAddress + "  " + d.mac.ToUpper();


        
 
        }

        public void SetStatus(string newStatus)
        {
            pushStatus.Content = newStatus;
        }

        public void SetSelected()
        {
            modelSelected.IsChecked = true;

        }
        public void ClearSelected()
        {
            modelSelected.IsChecked = false;

        }

        public string Unitname()
        {
            return _d.Name;

        }

        /// <summary>
        /// Saves the unit's current state, then loads the preset string. PushToUnit calls this from
        /// a worker thread, and it touches only _d, not the card's controls.
        /// </summary>
        public void SendPreset(string preset)
        {
            _d.SaveState();
            _d.LoadPreset(preset);

        }

        public bool isSelected()
        {
            // IsChecked is a nullable bool; the cast throws if the box is ever in its
            // indeterminate state.
            return (bool)modelSelected.IsChecked;
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Removes the card only when its direct visual parent is a WrapPanel; any other parent
        /// leaves it in place. Once removed, the push loops no longer see it.
        /// </summary>
        private void HideFromDisplay(object sender, RoutedEventArgs e)
        {
            WrapPanel top = VisualTreeHelper.GetParent(this) as WrapPanel;

            if (top != null)
            {
                top.Children.Remove(this);
            }
        }

        private void IdMe(object sender, RoutedEventArgs e)
        {
            _d.UnitId();
        }
        private void UndoMe(object sender, RoutedEventArgs e)
        {
            _d.UndoPreset();
        }


    }
}
