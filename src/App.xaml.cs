/*
 * Handler for the WPF application's Exit event that closes each Windows Forms form still open.
 */
using System.Windows;

namespace GarroTro
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Exit(object sender, ExitEventArgs e)
        {
                    //Application closing.
            for (int index = System.Windows.Forms.Application.OpenForms.Count - 1; index >= 0; index--)
            {
                // Counting down keeps indexes valid as closed forms leave OpenForms.
                System.Windows.Forms.Application.OpenForms[index].Close();
            }
        }

    }
}
