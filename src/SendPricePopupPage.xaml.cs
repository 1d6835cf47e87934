/*
 * Shows a popup bound to a view model built for one customer, reloads that model's list each time
 * it appears, and ignores the back button.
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
    public partial class SendPricePopupPage : PopupPage
    {
        SendPricePopupViewModel viewModel;
        public SendPricePopupPage(Customer customer)
        {
            InitializeComponent();
            viewModel = new SendPricePopupViewModel(customer);
            BindingContext = viewModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await viewModel.GetListFromLocalDB();
        }

        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            // Returning true marks the press as handled, so the back button does not close the
            // popup.
            return true;
        }
    }
}
