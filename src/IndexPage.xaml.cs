/*
 * Creates its own view model as the binding context and checks customer login once at
 * construction, refreshes cart count, customer name and news popup in sequence on each appearance,
 * and blocks the back button.
 */
using Brarinex.App.ViewModels;
using System;
using Xamarin.Forms;

namespace Brarinex.App
{
    public partial class IndexPage : ContentPage
    {
        MainViewModel viewModel = null;
        public IndexPage()
        {
            InitializeComponent();

            viewModel = new MainViewModel();
            this.BindingContext = viewModel;
            viewModel.CheckIsCustomerLogin();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            await viewModel.UpdateShoppingCartCount();
            await viewModel.ShowCustomerName();
            await viewModel.CheckPopNews();
        }

        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();

            // Returning true tells Xamarin.Forms the back press was handled, so the page is not
            // popped.
            return true;
        }
    }
}
