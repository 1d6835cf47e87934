/*
 * Shows a popup for one customer, binding its XAML to a new ResetCustomerPWViewModel built from
 * that customer.
 */
using Brarinex.App.Model;
using Brarinex.App.ViewModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarinex.App
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ResetCustomerPWPopupPage : PopupPage
	{
        private ResetCustomerPWViewModel viewModel;

        public ResetCustomerPWPopupPage(Customer customer)
        {
            this.InitializeComponent();

            this.viewModel = new ResetCustomerPWViewModel(customer);

            this.BindingContext = this.viewModel;
        }

        /// <summary>
        /// Always returns true, reporting the back button as handled whatever the base call
        /// returns.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            //do nothing
            return true;
        }
    }
}
