/*
 * Shows an order-completion screen: it builds a view model from the returned order info, date and
 * edit flag, binds it, loads the current customer each time the page appears, and stops the
 * hardware back button.
 */
using Brarinex.App.Model;
using Brarinex.App.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarinex.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderCompletePage : ContentPage
    {
        OrderCompleteViewModel viewModel;
        public OrderCompletePage(ReturnInfo orderNo, DateTime date, bool IsEdit)
        {
            InitializeComponent();

            viewModel = new OrderCompleteViewModel(orderNo, date, IsEdit);
            BindingContext = viewModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, not only the first.
            await viewModel.GetCurrentCustomer();
        }

        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            // Returning true marks the back press as handled, so the page stays on the stack.
            return true;
        }
    }
}
