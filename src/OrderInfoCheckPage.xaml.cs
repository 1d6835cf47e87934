/*
 * Shows an order check page: the constructor builds a view model from the return info and date,
 * binds the page to it and shows the user; each appearance then reloads the current customer.
 */
using System;
using Brarinex.App.Model;
using Brarinex.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarinex.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderInfoCheckPage : ContentPage
    {
        OrderInfoCheckViewModel viewModel;
        public OrderInfoCheckPage(ReturnInfo orderNo,DateTime date)
        {          
            InitializeComponent();
            this.viewModel = new OrderInfoCheckViewModel(orderNo, date);
            this.BindingContext = viewModel;
            viewModel.ShowCurrentUser();           
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();           
            await viewModel.GetCurrentCustomer();
        }

        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            // Returning true marks the back press as handled, so the page stays open.
            return true;
        }
    }
}
