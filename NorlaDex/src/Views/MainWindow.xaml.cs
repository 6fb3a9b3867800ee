/*
 * Code-behind for a WPF window; the constructor only loads its XAML.
 */
using System.Windows;

namespace NorlaDex.Views
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
