/*
 * Connects a product page to its view model: the constructor creates and binds it, and the page
 * lifecycle drives loading. While the page is visible, it listens for app-wide messages and has
 * the view model refresh product status, cart count or category products. Edits in the quantity
 * entries go to the view model as product count changes.
 */
using Brarinex.App.ViewModels;
using System;
using Xamarin.Forms;

namespace Brarinex.App
{
    public partial class FrequentlyPurchasedPage : ContentPage
    {
        private FrequentlyPurchasedViewModel viewModel;

        public FrequentlyPurchasedPage()
        {
            InitializeComponent ();

            viewModel = new FrequentlyPurchasedViewModel();
            BindingContext = viewModel;

            viewModel.ShowCurrentUser();
        }

        /// <summary>
        /// Paging is reset to the first page before reloading, so a new category's products are not
        /// fetched at the old page offset.
        /// </summary>
        private async void UpdateCategory()
        {
            viewModel.CurrentPageIndex = 0;
            await viewModel.GetCommonProducts();
        }

        /// <summary>
        /// The subscriptions made here on each appearance are removed in OnDisappearing, so each
        /// message gets one handler while the page is shown.
        /// </summary>
        protected override async void OnAppearing()
        {
            // "ShoppingCartClosed"
            MessagingCenter.Subscribe<App>(this, "ShoppingCartClosed", (sender) =>
            {
                CheckProductUpdate();
                UpdateCartCount();
            });

            MessagingCenter.Subscribe<App>(this, "CategoryChanged", (sender) =>
            {
                UpdateCategory();
            });

            await viewModel.UpdateShoppingCartCount();

            base.OnAppearing ();

            // 看目前有沒有登入
            await viewModel.GetCurrentCustomer();

            // InitPageData is queued to the main thread and not awaited here.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await viewModel.InitPageData();
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<App>(this, "ShoppingCartClosed");
            MessagingCenter.Unsubscribe<App>(this, "CategoryChanged");
        }

        private async void CheckProductUpdate()
        {
            await viewModel.CheckProductStatus();
        }

        private async void UpdateCartCount()
        {
            await viewModel.UpdateShoppingCartCount();
        }

        private void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            Entry entryText = (Entry)sender;
            if (entryText != null)
            {
                // A quantity field left empty is set to "1" when focus leaves it, so the quantity
                // is never blank.
                if (string.IsNullOrEmpty(entryText.Text))
                {
                    entryText.Text = "1";
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            return true;    // If you want to stop the back button
        }

        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The product comes from the entry's binding context; null is passed if the sender is
            // not an Entry or its context is not a Product.
            viewModel.ProductCountChanged((sender as Entry)?.BindingContext as Model.Product);
        }
    }
}
