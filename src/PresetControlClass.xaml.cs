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
            // Hyphens are replaced because a WPF element Name cannot hold them; Content keeps the
            // model as given.
            ModelSelect.Name = model.Replace('-', '_');
            ModelSelect.Content = model;
            ModelSelect.IsChecked = ch;

        }
    }
}
