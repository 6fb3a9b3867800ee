/*
 * Code-behind for the card enrolment view; InitializeComponent builds its XAML layout.
 */
using System.Windows.Controls;

namespace NorlaDex.Views
{
    public partial class EnrollCardView : UserControl
    {
        public EnrollCardView()
        {
            InitializeComponent();
        }
    }
}
