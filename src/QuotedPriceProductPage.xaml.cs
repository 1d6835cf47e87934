/*
 * Shows a customer's quoted-price product page bound to a view model built for that customer.
 * While visible, it listens for app messages that the quoted-price cart or the shopping cart was
 * closed and refreshes the matching count. It also refreshes the quoted-price count on each
 * appearance.
 */
using System;
using Xamarin.Forms;

using Brarinex.App.Model;
using Brarinex.App.ViewModels;

namespace Brarinex.App
{
	public partial class QuotedPriceProductPage : ContentPage
	{
        private QuotedPriceProductViewModel viewModel;

        public QuotedPriceProductPage(Customer customer)
		{
			InitializeComponent ();

            //客戶資訊
            viewModel = new QuotedPriceProductViewModel(customer);
            BindingContext = viewModel;
		}

        //更新該頁面購物車數量
		private async void UpdateQuotedPriceCartCount()
        {
            await viewModel.UpdateCartCount();
        }

		protected async override void OnAppearing()
        {
            // Subscribed on every appearance; the matching unsubscribe in OnDisappearing keeps
            // handlers from stacking up.
            MessagingCenter.Subscribe<App>(this, "QuotedPriceCartClosed", (sender) =>
            {
                UpdateQuotedPriceCartCount();
            });

            MessagingCenter.Subscribe<App>(this, "ShoppingCartClosed", (sender) =>
            {
                UpdateCartCount();
            });

            //更新頁面購物車數量
            await viewModel.UpdateCartCount();
			base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<App>(this, "QuotedPriceCartClosed");
            MessagingCenter.Unsubscribe<App>(this, "ShoppingCartClosed");
            base.OnDisappearing();
        }

        //更新主購物車頁面顯示數量
		private async void UpdateCartCount()
        {
            await viewModel.UpdateShoppingCartCount();
        }

        /// <summary>
        /// Returning true marks the hardware back press as handled, so it does not pop this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            return true;
        }
	}
}
