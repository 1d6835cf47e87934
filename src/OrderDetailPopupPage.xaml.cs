/*
 * Shows an order's details in a popup that cannot be dismissed by tapping outside it or by
 * pressing back, with its data loaded each time it appears.
 */
using Rg.Plugins.Popup.Pages;
using Brarinex.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Brarinex.App.Model;
using FFImageLoading.Forms;

namespace Brarinex.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderDetailPopupPage : PopupPage
    {
        OrderDetailViewModel viewModel;

        public OrderDetailPopupPage(HistoryOrderItem orderItem)
        {

            CloseWhenBackgroundIsClicked = false;
            InitializeComponent();
            viewModel = new OrderDetailViewModel(orderItem);
            BindingContext = viewModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Runs after the constructor has bound the view model, so the loaded detail data
            // reaches the bindings.
            await viewModel.InitDetailData();
        }

        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            // Returning true marks the back press as handled, so the popup stays open.
            return true;
        }
    }
}
