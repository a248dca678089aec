/*
 * Keypad window whose only handled key is the button named btn_0, which appends "0" to the
 * pantalla text; btn_BTN ignores every other button name.
 */
using System.Windows;
using System.Windows.Controls;

namespace ERP.ACCESS
{
    /// <summary>
    /// Lógica de interacción para wBotonera.xaml
    /// </summary>
    public partial class wBotonera : Window
    {
        public wBotonera()
        {
            InitializeComponent();
        }

        private void btn_BTN(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;

            switch (btn.Name)
            {
                case "btn_0":
                    this.pantalla.Text += "0";
                    break;
                default:
                    break;
            }
        }
    }
}
