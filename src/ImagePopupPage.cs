/*
 * A popup page binds its view to an ImagePopupViewModel, made from a Product when one is passed,
 * and awaits the view model's GetImageUrl each time the page appears.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;
using Brarinex.App.ViewModels;
using Brarinex.App.Model;

namespace Brarinex.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImagePopupPage : PopupPage
    {
        private ImagePopupViewModel viewModel = null;
        public ImagePopupPage()
        {
            InitializeComponent();
            viewModel = new ImagePopupViewModel();
            BindingContext = viewModel;
        }

        public ImagePopupPage(Product product)
        {
            InitializeComponent();
            viewModel = new ImagePopupViewModel(product);
            BindingContext = viewModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Both constructors set viewModel, so it is not null here.
            await viewModel.GetImageUrl();
        }

        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            // Returning true marks the back press as handled, so the back button does not close
            // the popup.
            return true;
        }
    }
}
