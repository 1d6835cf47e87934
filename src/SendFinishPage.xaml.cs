/*
 * Shows the send-finished screen for one quotation number, binding its view model, and blocks back
 * navigation.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Brarinex.App.ViewModels;

namespace Brarinex.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SendFinishPage : ContentPage
    {
        SendFinishViewModel viewModel;
        public SendFinishPage(string quotationNo)
        {
            InitializeComponent();
            viewModel = new SendFinishViewModel(quotationNo);
            BindingContext = viewModel;
        }

        #region 功能性
        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            // Returning true marks the press handled, so the page stays; the base call's result is
            // discarded.
            return true;
        }
        #endregion
    }
}
