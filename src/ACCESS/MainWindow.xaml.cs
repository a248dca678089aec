using System.Windows;
using System.Windows.Controls;
using System.Data.SqlClient;

namespace ACCESS
{
    /// <summary>
    /// Lógica de interacción para MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            // Builds the XAML-declared element tree; call it before touching any element.
            InitializeComponent();
        }
    }

}
