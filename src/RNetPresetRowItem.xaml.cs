/*
 * Shows one preset as a list row with its name and model, and lets the user highlight it, rename
 * it inline, delete it or open a push window for it. showSettings and hideSettings swap the row
 * between a highlighted look with its action buttons and a plain look. A rename swaps the label
 * view for a text box; saving writes an UPDATE either to the system library (useLibrary) or to the
 * parent form's current site file, then has the parent reload that list. Delete and rename match
 * rows by the label text, not by the preset object.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using LorlaRix;

namespace GarroTro
{
    /// <summary>
    /// Interaction logic for PresetRowItem.xaml
    /// </summary>
    public partial class PresetRowItem : UserControl
    {
        /// <summary>
        /// The preset this row was built from; LaunchPush hands it to the push window.
        /// </summary>
        public RNetPreset _p;
        PresetsForm _parent;
        /// <summary>
        /// Chooses the store that renameSave updates and the list it reloads: true means the system
        /// library, false (the default) the parent's current site file.
        /// </summary>
        public bool useLibrary = false;


        /// <summary>
        /// Name and model are copied into the labels here, and those labels are what delete and
        /// rename later match on.
        /// </summary>
        public PresetRowItem(RNetPreset p,PresetsForm parent)
        {
            InitializeComponent();
            _p = p;
            presetName.Content = p.presetName;
            presetModel.Content = p.presetModel;
            this._parent = parent;
            
        }

        /// <summary>
        /// Each colour is looked up as a resource by key, turned into a string and parsed as a
        /// Color, so each key must resolve to a value whose string form is a colour; FindResource
        /// throws if the key is not found.
        /// </summary>
        public void showSettings(object sender,RoutedEventArgs e)
        {

            doStuffButtons.Visibility = Visibility.Visible;
            this.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(this.FindResource("LogoBlue").ToString()));
            this.presetName.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(this.FindResource("White1").ToString()));
            this.presetModel.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(this.FindResource("White1").ToString()));

        }

        /// <summary>
        /// Undoes showSettings: Hidden, unlike Collapsed, keeps the buttons' layout space, so the
        /// row does not change size when toggled.
        /// </summary>
        public void hideSettings(object sender, RoutedEventArgs e)
        {
            doStuffButtons.Visibility = Visibility.Hidden;
            this.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(this.FindResource("Black").ToString()));
            this.presetName.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(this.FindResource("LogoBlue").ToString()));
            this.presetModel.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(this.FindResource("LogoBlue").ToString()));
        }

        private void LaunchEdit(object sender, RoutedEventArgs e)
        {
            RenameMe(sender, e);
        }

        private void LaunchPush(object sender, RoutedEventArgs e)
        {

            // Either branch opens a new PresetPush for _p, so a push window that is already open
            // stays open and a second one appears beside it.
            var Popup = Application.Current.Windows.OfType<PresetPush>().FirstOrDefault();
            if (Popup == null)
            {
                Popup = new PresetPush(_p);
                Popup.Show();
            }
            else
            {
                Popup = new PresetPush(_p);
                Popup.Show();
            }
        }

        /// <summary>
        /// Deletes by the displayed name and model from the current site file, then reloads the
        /// list and every open UnitPresets so none offers the removed preset.
        /// </summary>
        private void DeleteMe(object sender, RoutedEventArgs e)
        {
            Datamanager.DeletePreset(_parent._m.userfile, presetName.Content.ToString(), presetModel.Content.ToString());
            _parent.LoadPresets("");

            foreach (UnitPresets p in Application.Current.Windows.OfType<UnitPresets>())
            {
                 p.loadAvailablePresets();
            }
        }

        /// <summary>
        /// Library counterpart of DeleteMe: removes the preset from the system-wide library,
        /// reloads the parent's library view, then refreshes the library list in every open
        /// UnitPresets window.
        /// </summary>
        private void DeleteMeL(object sender, RoutedEventArgs e)
        {
            Datamanager.DeleteLibraryPreset(presetName.Content.ToString(), presetModel.Content.ToString());
            _parent.LoadLibrary("");

            foreach (UnitPresets p in Application.Current.Windows.OfType<UnitPresets>())
            {
                p.loadLibraryPresets();
            }
        }


        /// <summary>
        /// Fills the box with the current name, swaps the views and focuses the box; Select(length,
        /// 0) is an empty selection at the end, so for "Main" the caret lands at position 4.
        /// </summary>
        private void RenameMe(object sender, RoutedEventArgs e)
        {
            
            RenameTextBox.Text = presetName.Content.ToString();
            displayView.Visibility = Visibility.Collapsed;
            renameView.Visibility = Visibility.Visible;
            RenameTextBox.Focus();
            RenameTextBox.Select(presetName.Content.ToString().Length, 0);
            
        }

        /// <summary>
        /// Only swaps the views back; whatever was typed is left in the box and nothing is written.
        /// </summary>
        private void renameCancel(object sender, RoutedEventArgs e)
        {
            renameView.Visibility = Visibility.Collapsed;
            displayView.Visibility = Visibility.Visible;
        }

        private void renameSave(object sender, RoutedEventArgs e)
        {
            // Marking the click handled stops it bubbling to the row's ancestors.
            e.Handled = true;

            renameView.Visibility = Visibility.Collapsed;
            displayView.Visibility = Visibility.Visible;
            // Single quotes are doubled because the values are concatenated into SQL string
            // literals, e.g. "Bob's Mix" becomes "Bob''s Mix".
            string newName = RenameTextBox.Text.Replace("'", "''");
            string oldName = presetName.Content.ToString().Replace("'", "''");
            string model = presetModel.Content.ToString().Replace("'", "''");
            if (useLibrary)
            {
                // Matches on both old name and unittype, so the same name under another model is
                // left alone; every row that matches both is renamed.
                Datamanager.SystemSqlCommand("update rnetPresets set name='" + newName + "' where name='" + oldName + "' and unittype='" + model+"'");
                _parent.LoadLibrary("");
            }
            else
            {
                Datamanager.SiteSqlCommand(_parent._m.userfile, "update rnetPresets set name='"+newName+"' where name='" + oldName + "' and unittype='" + model+"'");
                _parent.LoadPresets("");
            }
            
        }

        /// <summary>
        /// Return saves by raising Click on the save button, so the same renameSave path runs as
        /// for a mouse click.
        /// </summary>
        private void keyHandler(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                Console.WriteLine("performing save key handler click");
                renameSaveButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }

        }
    }
}
