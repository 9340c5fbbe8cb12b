/*
 * Main window code-behind; the constructor only loads the window's XAML.
 */
using System.Windows;

namespace SystemUtilities
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
