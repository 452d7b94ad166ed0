using System.Windows;
using System.Windows.Controls;

namespace GarroTro
{
    /// <summary>
    /// Interaction logic for ReceiverRow.xaml
    /// </summary>
    public partial class ReceiverRow : UserControl
    {
        public ReceiverRow()
        {
            // Named labels from the XAML are null until this call creates them.
            InitializeComponent();
        }

        
    }
}
