/*
 * Shows one message in a popup bound to a detail view model, marks it read each time the page
 * appears, and keeps the popup open on background taps and the back button.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Brarinex.App.ViewModels;
using Brarinex.App.Model;

namespace Brarinex.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessagePopupPage : PopupPage
    {
        private MessageDetailViewModel viewModel;

        public MessagePopupPage(Message msg)
        {
            InitializeComponent();
            this.viewModel = new MessageDetailViewModel(msg);
            this.BindingContext = this.viewModel;

            base.CloseWhenBackgroundIsClicked = false;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await this.viewModel.SetMsgRead();
        }

        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            // Returning true marks the back press as handled, so the popup is not closed.
            return true;
        }
    }
}
