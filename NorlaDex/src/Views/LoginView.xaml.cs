/*
 * Code-behind for a WPF user control. Its handler copies the PasswordBox text into the DataContext
 * when that is a LoginWiewModel, and does nothing otherwise.
 */
using System.Windows;
using System.Windows.Controls;
using NorlaDex.ViewModels;

namespace NorlaDex.Views
{
    public partial class LoginView : UserControl
    {
        public LoginView()
        {
            InitializeComponent();
        }

        private void PasswordInput_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is LoginWiewModel viewModel)
                viewModel.Password = ((PasswordBox)sender).Password;
        }
    }
}
