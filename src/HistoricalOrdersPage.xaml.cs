using Brarinex.App.Controls;
using Brarinex.App.Models;
using Brarinex.App.Resources;
using Brarinex.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarinex.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoricalOrdersPage : ContentPage
    {
        HistoricalOrderViewModel viewModel;

        public HistoricalOrdersPage()
        {
            InitializeComponent();

            viewModel = new HistoricalOrderViewModel();

            BindingContext = viewModel;

            // Subscriptions are keyed to Application.Current as sender; a message sent with any
            // other sender object is not delivered here.
            MessagingCenter.Subscribe<App>(Application.Current, "UpdateHistoryOrderList", (App sender) =>
            {
                UpdateOderList();
            });

            MessagingCenter.Subscribe<App>(Application.Current, "ShoppingCartClosed", (App sender) =>
            {
                UpdateCartCount();
            });


            MessagingCenter.Subscribe<App>(Application.Current, "OrderEditPopupClosed", (App sender) =>
            {
                OrderEditPopupClosed();
            });

            viewModel.ShowCurrentUser();
        }

        private void OrderEditPopupClosed()
        {
            // The callbacks may arrive off the UI thread, so view-model work that touches bound
            // data is marshalled to the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await viewModel.GetHistoryOrderTotal();
                await viewModel.CancelEditMode();
            });
        }

        private void UpdateOderList()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The total is awaited before the list is reset and reloaded, so the total is
                // refreshed first.
                await viewModel.GetHistoryOrderTotal();
                viewModel.ResetList();
                await viewModel.InitHistoryOrderPageData();
            });
        }

        /// <summary>
        /// async void: exceptions from GetCurrentCustomer are not observed by the caller.
        /// </summary>
        override protected async void OnAppearing()
        {
            base.OnAppearing();

            UpdateOderList();

            await viewModel.GetCurrentCustomer();
        }

        private async void UpdateCartCount()
        {
            await viewModel.UpdateShoppingCartCount();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true reports the back press as handled, so the hardware back button never
            // pops this page, whatever the base call does.
            base.OnBackButtonPressed();
            return true;
        }
    }
}
