/*
 * Popup page that builds its own view model, binds to it, runs three checks on it during
 * construction, then loads the current customer whenever the page appears.
 */
using Brarinex.App.ViewModels;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms.Xaml;

namespace Brarinex.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPopupPage : PopupPage
    {
        private MenuPopupViewModel viewModel;

        public MenuPopupPage()
        {
            InitializeComponent();

            viewModel = new MenuPopupViewModel();

            BindingContext = viewModel;

            viewModel.CheckIsCustomerLogin();
            viewModel.CheckIfNeedShowCustomerChoicePage();
            viewModel.ShowCurrentUser();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // The await hands control back, so the page shows before the customer has loaded.
            await viewModel.GetCurrentCustomer();
        }
    }
}
