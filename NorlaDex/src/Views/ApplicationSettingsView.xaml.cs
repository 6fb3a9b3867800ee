/*
 * Code-behind for the settings view; InitializeComponent builds its XAML layout.
 */
using System.Windows.Controls;

namespace NorlaDex.Views
{
    public partial class ApplicationSettingsView : UserControl
    {
        public ApplicationSettingsView()
        {
            InitializeComponent();
        }
    }
}
