/*
 * Shows a popup bound to a view model built from the given customer and quote product, loading the
 * current customer and then the current user each time the popup appears.
 */
using Brarinex.App.Model;
using Brarinex.App.ViewModels;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarinex.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PricePopupPage : PopupPage
    {
        PricePopupViewModel viewModel;

        public PricePopupPage(Customer customer, QuoteProduct product)
        {
            InitializeComponent();
            viewModel = new PricePopupViewModel(customer, product);
            BindingContext = viewModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The customer load finishes before the user load starts.
            await viewModel.GetCurrentCustomer();
            await viewModel.GetCurrentUser();
        }

        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            // Returning true marks the back press as handled, so the hardware back button does not
            // close the popup.
            return true;
        }
    }
}
