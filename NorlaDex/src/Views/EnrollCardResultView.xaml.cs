/*
 * Code-behind for the card result view; InitializeComponent builds its XAML layout.
 */
using System.Windows.Controls;

namespace NorlaDex.Views
{
    public partial class EnrollCardResultView : UserControl
    {
        public EnrollCardResultView()
        {
            InitializeComponent();
        }
    }
}
