/*
 * Shows the sign-in page, built from its XAML and bound to a new LoginViewModel.
 */
using Brarinex.App.ViewModels;
using Xamarin.Forms;

namespace Brarinex.App
{
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();
            BindingContext = new LoginViewModel();
        }
    }
}
