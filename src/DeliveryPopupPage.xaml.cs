/*
 * Popup bound to a view model built from the given customer, which the back button does not close.
 */
using Brarinex.App.Model;
using Brarinex.App.ViewModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarinex.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryPopupPage : PopupPage
    {
        DeliveryPopupViewModel viewModel;
        public DeliveryPopupPage(Customer customer)
        {
            // Set before InitializeComponent so the flag is in effect when the page's controls are
            // created.
            Device.SetFlags(new string[] { "RadioButton_Experimental" });
            InitializeComponent();
            viewModel = new DeliveryPopupViewModel(customer);
            BindingContext = viewModel;
        }

        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            // Returning true marks the back press as handled, so the popup stays open.
            return true;
        }
    }
}
