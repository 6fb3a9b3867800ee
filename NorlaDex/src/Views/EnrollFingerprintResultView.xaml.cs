/*
 * Code-behind for a WPF user control; its constructor only loads the control's XAML markup.
 */
using System.Windows.Controls;

namespace NorlaDex.Views
{
    public partial class EnrollFingerprintResultView : UserControl
    {
        public EnrollFingerprintResultView()
        {
            InitializeComponent();
        }
    }
}
