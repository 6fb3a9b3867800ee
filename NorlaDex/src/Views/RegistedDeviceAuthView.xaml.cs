/*
 * Code-behind for a WPF user control; the constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace NorlaDex.Views
{
    public partial class RegistedDeviceAuthView : UserControl
    {
        public RegistedDeviceAuthView()
        {
            InitializeComponent();
        }
    }
}
