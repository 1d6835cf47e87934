using System;
using Plugin.InputKit.Shared.Controls;
using Xamarin.CommunityToolkit.Behaviors;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.UI.Views;
using Brarinex.App.ViewModels;
using Plugin.FirebasePushNotification;
using Rg.Plugins.Popup.Services;
using FFImageLoading.Forms;
using Brarinex.App.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarinex.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuotedPriceCustomerPage : ContentPage
    {
        /// <summary>
        /// Code-behind for the customer picker used for price quotes. The view model is created
        /// here and set as BindingContext, so every binding in the XAML, including the
        /// RelativeSource ancestor bindings, resolves against this one instance.
        /// </summary>
        private QuotedPriceCustomerViewModel viewModel;
        public QuotedPriceCustomerPage()
        {
            InitializeComponent();
            viewModel = new QuotedPriceCustomerViewModel();
            BindingContext = viewModel;
            viewModel.GetCustomers();
        }

        /// <summary>
        /// The cart is cleared each time the page shows, not only on first load, so any quote items
        /// left from earlier are dropped on return. The cart count follows cart closes only while
        /// the page shows, so it is read again here.
        /// </summary>
        protected override async void OnAppearing()
        {
            MessagingCenter.Subscribe<App>(this, "ShoppingCartClosed", (sender) =>
            {
                this.UpdateCartCount();
            });
            viewModel.CheckCanEditDeliveryDays();
            base.OnAppearing();
            await viewModel.ClearQuoteCart();
            await viewModel.UpdateShoppingCartCount();
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<App>(this, "ShoppingCartClosed");
            base.OnDisappearing();
        }

        private async void UpdateCartCount()
        {
            await viewModel.UpdateShoppingCartCount();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the hardware back press as handled. The return arrow in the
            // title view, bound to ReturnCommand, is the way off this page.
            base.OnBackButtonPressed();
            return true;
        }
    }
}
