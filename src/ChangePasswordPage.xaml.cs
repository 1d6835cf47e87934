/*
 * Binds the page to a view model built from the force-reset flag and loads login, customer and
 * user data at construction. While the page is visible, a cart-closed message refreshes the cart
 * badge count.
 */
using Brarinex.App.ViewModels;
using MvvmHelpers.Commands;
using Plugin.InputKit.Shared.Controls;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarinex.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChangePasswordPage : ContentPage
	{
        private ChangePasswordViewModel viewModel;

        public ChangePasswordPage(bool isForceReset)
        {
            InitializeComponent();

            viewModel = new ChangePasswordViewModel(isForceReset);
            BindingContext = viewModel;

            viewModel.CheckIsCustomerLogin();
            viewModel.GetCurrentCustomer();
            viewModel.GetCurrentUser();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Keeps the badge in step after the cart closes, while this page is shown.
            MessagingCenter.Subscribe<App>(this, "ShoppingCartClosed", (sender) =>
            {
                UpdateCartCount();
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Pairs with the OnAppearing subscription, so repeated appearances don't stack
            // handlers and the hidden page stops refreshing.
            MessagingCenter.Unsubscribe<App>(this, "ShoppingCartClosed");
        }

        private async void UpdateCartCount()
        {
            await viewModel.UpdateShoppingCartCount();
        }

        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            // Returning true marks the press as handled, so the hardware back button never leaves
            // this page.
            return true;
        }
	}
}
