/*
 * Code-behind for a product page that uses its view model as the binding context. Each time the
 * page appears, it refreshes the cart count, clears the selection, loads the customer, initializes
 * the view model and loads products, in that order. While the page is shown, a cart-closed message
 * triggers a status recheck. Entry handlers restore an empty quantity and report count changes.
 */
using System;
using Brarinex.App.Model;
using Brarinex.App.ViewModels;
using MvvmHelpers;
using MvvmHelpers.Commands;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarinex.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductPage : ContentPage
    {
        private ProductViewModel viewModel = null;

        public ProductPage()
        {
            InitializeComponent();

            this.viewModel = new ProductViewModel();

            this.BindingContext = this.viewModel;

            this.viewModel.ShowCurrentUser();
        }

        protected override async void OnAppearing()
        {
            // Subscribed while the page is shown (a popup over it does not hide it); each cart
            // close rechecks product status, then the cart count.
            MessagingCenter.Subscribe<App>(this, "ShoppingCartClosed", (sender) =>
            {
                this.CheckProductUpdate();
            });

            await this.viewModel.UpdateShoppingCartCount();
            // Reset on every appearance, so a product selected before leaving is not still
            // selected on return.
            this.viewModel.SelectedProduct = null;
            base.OnAppearing();

            await this.viewModel.GetCurrentCustomer();

            // Init runs only after GetCurrentCustomer completes, and GetProducts only after Init.
            this.viewModel.Init();
            await this.viewModel.GetProducts(); 
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Removes the handler added in OnAppearing, so appearing again does not stack a second
            // one.
            MessagingCenter.Unsubscribe<App>(this, "ShoppingCartClosed");
        }

        private async void CheckProductUpdate()
        {
            await this.viewModel.CheckProductStatus();
            await this.viewModel.UpdateShoppingCartCount();
        }

        private void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            var entry = sender as Entry;

            if (entry != null && string.IsNullOrEmpty(entry.Text))
            {
                // A quantity left empty is restored to 1 when focus leaves.
                entry.Text = "1";
            }
        }

        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();

            // Returning true consumes the back press and ignores the base result, so the page
            // stays.
            return true;
        }

        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Passes null when the sender is not an Entry or its context is not a Product.
            this.viewModel.ProductCountChanged((sender as Entry)?.BindingContext as Product);
        }
    }
}
