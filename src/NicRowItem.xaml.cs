using System.Windows;
using System.Windows.Controls;

namespace GarroTro
{
    /// <summary>
    /// Interaction logic for NicRowItem.xaml
    /// </summary>
    public partial class NicRowItem : UserControl
    {
        /// <summary>
        /// One adapter row; the XAML labels and icons are filled from outside, this class adds no
        /// logic.
        /// </summary>
        public NicRowItem()
        {
            InitializeComponent();
        }
    }
}
