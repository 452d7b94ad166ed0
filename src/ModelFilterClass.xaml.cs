using System;
using System.Windows;
using System.Windows.Controls;

namespace GarroTro
{
    /// <summary>
    /// Interaction logic for ModelFilter.xaml
    /// </summary>
    /// 
    public partial class ModelFilter : UserControl
    {

        public ModelFilter(string model, bool ch)
        {
            InitializeComponent();
            // A WPF element Name holds only letters, digits and underscores and cannot start with
            // a digit, so every other character becomes '_' behind a leading '_'; Content keeps
            // the model as given.
            ModelSelect.Name = "_" + System.Text.RegularExpressions.Regex.Replace(model, "[^A-Za-z0-9_]", "_");
            ModelSelect.Content = model;
            ModelSelect.IsChecked = ch;

        }
    }
}
