/*
 * Shows one order through a view model, built with or without a selected order, that is also the
 * page's binding context. Each time the page appears it loads the customer, the user and a picker
 * list, then starts a thirty-minute wait. If the view model's cancellation source is not cancelled
 * first, the wait ends by running the back-and-cancel-order command. The Android hardware back key
 * is blocked.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using Brarinex.App.Model;
using Brarinex.App.ViewModels;
using Plugin.DeviceInfo;
using Rg.Plugins.Popup.Services;



namespace Brarinex.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderInfoPage : ContentPage
    {
        private OrderInfoViewModel viewModel;
        public OrderInfoPage()
        {
            InitializeComponent();
            this.viewModel = new OrderInfoViewModel();
            this.BindingContext = viewModel;
            this.viewModel.ShowCurrentUser();

        }
        public OrderInfoPage(OrderModel SelectedOrder)
        {
            InitializeComponent();

            this.viewModel = new OrderInfoViewModel(SelectedOrder);
            this.BindingContext = viewModel;
            this.viewModel.ShowCurrentUser();

        }
        /// <summary>
        /// The loads are awaited one after another, so base.OnAppearing runs only after the
        /// customer and user loads finish.
        /// </summary>
        protected async override void OnAppearing()
        {
            await viewModel.GetCurrentCustomer();
            await viewModel.GetCurrentUser();
            base.OnAppearing();
            await viewModel.GetUndevdaysPicker();
            // Cancelling the token makes Task.Delay throw, so that cancellation is caught here;
            // async void would otherwise crash the app. Any other error is shown.
            try
            {
                await TimeoutBackPress(viewModel.source);
            }
            catch(OperationCanceledException) { }
            catch(Exception ex) { await DisplayAlert("錯誤", ex.Message ?? "", "關閉"); }

        }
        protected override bool OnBackButtonPressed()
        {
            //取消android實體返回鍵的功能
            base.OnBackButtonPressed();
            // Returning true marks the press as handled, so the page stays open.
            return true;
        }
        async Task TimeoutBackPress(CancellationTokenSource source)
        {
            // If the token is cancelled during these thirty minutes, the command below never runs.
            await Task.Delay(TimeSpan.FromMinutes(30),source.Token);
            await viewModel.BackPressedAndOrderCancelCommand.ExecuteAsync();

        }
    }
}
