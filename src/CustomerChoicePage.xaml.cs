/*
 * Binds the page to one view model, checks login once at construction, and on every appearance
 * refreshes the quotation feature, the tab, two customer lists and news, in that order.
 */
using Brarinex.App.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarinex.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomerChoicePage : ContentPage
    {
        private CustomerChoiceViewModel viewModel;
        public CustomerChoicePage()
        {
            this.InitializeComponent();
            this.viewModel = new CustomerChoiceViewModel();
            this.BindingContext = this.viewModel;
            this.viewModel.CheckIsCustomerLogin();
        }

        protected override async void OnAppearing()
        {
            this.viewModel.CheckIfNeedShowQuotationFeature();
            // The tab index is set before the lists load.
            this.viewModel.TabIndex = await this.viewModel.SetTabIndex();
            await this.viewModel.GetTwoTypeCustomerLists();
            await this.viewModel.CheckPopNews();
            base.OnAppearing();
        }

        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            // Returning true marks the press as handled, so back never leaves this page.
            return true;
        }
    }
}
