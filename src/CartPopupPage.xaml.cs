/*
 * Shows the shopping cart in a popup bound to a CartViewModel created in the constructor. Each
 * time the page appears, it loads the local cart and then the current customer.
 */
using Brarinex.App.ViewModels;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarinex.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CartPopupPage : PopupPage
    {
        private CartViewModel viewModel;

        public CartPopupPage()
        {
            InitializeComponent();
            viewModel = new CartViewModel();
            BindingContext = viewModel;
            viewModel.ShowCurrentUser();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The awaits run in order, so the customer request starts only after the cart load
            // finishes.
            await viewModel.GetLocalShoppingCart();
            await viewModel.GetCurrentCustomer();
        }

        private void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            Entry entry = sender as Entry;
            // An entry left empty falls back to "1"; other text stays as typed.
            if (entry != null && string.IsNullOrEmpty(entry.Text))
                entry.Text = "1";
        }

        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            // Returning true marks the back press as handled, so the hardware back button does not
            // dismiss this popup.
            return true;
        }
    }
}
