/*
 * Shows one message in a popup whose bindings come from a view model built around that message.
 */
using Brarinex.App.Model;
using Brarinex.App.ViewModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarinex.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopNewsPopupPage : PopupPage
    {
        public PopNewsPopupPage(Message msg)
        {
            InitializeComponent();
            // InitializeComponent runs first, so the XAML controls exist before the binding
            // context is set.
            viewModel = new PopNewsViewModel(msg);
            this.BindingContext = viewModel;
            // Tapping the background does not dismiss this popup.
            this.CloseWhenBackgroundIsClicked = false;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            
        }

        private PopNewsViewModel viewModel;

        

        protected override bool OnBackButtonPressed()
        {
            // 返回 true 表示不往下傳送事件, 反之則傳送往下傳送
            base.OnBackButtonPressed();
            // The base result is discarded, so back presses are always reported as handled.
            return true;
        }
    }
}
