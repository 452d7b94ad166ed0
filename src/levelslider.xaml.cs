/*
 * Sets a channel level from the slider, preset buttons or a typed value, and sends each new slider
 * value to d as an "SL" command. Every path ends by setting the slider, whose change handler
 * copies the value into the text box and sends it unless _p.disableUpdate is set. _p and d must be
 * assigned before the value first changes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using GalnoTor;

namespace GarroTro
{
    /// <summary>
    /// Interaction logic for levelslider.xaml
    /// </summary>
    public partial class LevelSlider : UserControl
    {
        public int attenlevel;
        public danteEdit _p;
        public String chan;
        public danteUnit d;

        public LevelSlider()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each preset button carries its level in Tag, and setting the slider makes SetNewVal send
        /// it.
        /// </summary>
        private void Setlevel(object sender, RoutedEventArgs e)
        {
            string val = (sender as Button).Tag.ToString();
            this.slValue.Value = Convert.ToDouble(val);   
        }

        private void SetNewVal(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            this.userSetting.Text = this.slValue.Value.ToString();
            if (!_p.disableUpdate)
            {
                // The "00" format pads to two digits, so value 5 on channel "1" sends "SL105".
                d.SendRNetCommand("SL" + chan + this.slValue.Value.ToString("00"));
            }
        }

        private void setValue(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.OemPlus || e.Key == Key.Add || e.Key == Key.OemMinus || e.Key == Key.Subtract || e.Key == Key.Return)
                 
            {
                string localsetting;
                double localval;

                // Plus strips any plus sign and subtracts one, so "12+" becomes "11", and the
                // caret goes to the end of the stripped text.
                if ((e.Key == Key.OemPlus) || (e.Key == Key.Add)) {
                    Console.WriteLine("Handling Plus key");
                    localsetting = this.userSetting.Text;
                    localsetting = localsetting.Replace("+", "");
                    // Text that is not a number is left as it is, for the check below to report.
                    if (Double.TryParse(localsetting, out localval))
                    {
                        this.userSetting.Text = (localval - 1).ToString();
                    }
                    this.userSetting.Focus();
                    this.userSetting.Select(localsetting.Length, 0);
                }

                // Minus mirrors this but adds one, so "12-" becomes "13".
                if ((e.Key == Key.OemMinus) || (e.Key == Key.Subtract))
                {
                    Console.WriteLine("Handling minus key");
                    localsetting = this.userSetting.Text;
                    localsetting = localsetting.Replace("-", "");
                    if (Double.TryParse(localsetting, out localval))
                    {
                        this.userSetting.Text = (localval + 1).ToString();
                    }
     
                    this.userSetting.Focus();
                    this.userSetting.Select(localsetting.Length, 0);
                }


                e.Handled = true;


                string input = userSetting.Text;
                int result;
                // Only whole numbers pass, so "12.5" or empty text shows the message.
                if (Int32.TryParse(input, out result))
                {
                    double val = Convert.ToDouble(input);
                         
                    // Typing 75 then Return sets 60, and -3 sets 0.
                    if (val > 60)
                    {
                        val = 60;
                    }
                    if (val < 0)
                    {   
                        val = 00;
                    }

                    // The slider's change handler sends the level only if it differs.
                    slValue.Value = val;
 
                }
                else
                {
                    MessageBox.Show("Value must be numeric");
                }
                
            }
            
        }
    }
}
