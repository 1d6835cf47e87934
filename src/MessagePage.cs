/*
 * Shows the message screen bound to a MessageViewModel. The constructor binds it and shows the
 * current user. Each appearance loads the current customer and then refreshes the view model.
 * While the page is visible, an app-wide "UpdateMsgListAndCount" message triggers the same
 * refresh.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Brarinex.App.ViewModels;
using Brarinex.App.Model;
using Rg.Plugins.Popup;
using Plugin.DeviceInfo;
using FirebasePushNotification = Plugin.FirebasePushNotification.CrossFirebasePushNotification;
using Xamarin.Essentials;
using Newtonsoft.Json;

namespace Brarinex.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessagePage : ContentPage
    {
        private MessageViewModel viewModel = new MessageViewModel();

        public MessagePage()
        {
            InitializeComponent();
            this.BindingContext = viewModel;

            viewModel.ShowCurrentUser();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // Subscribe while shown; OnDisappearing removes it, so a closed page is not kept.
            Xamarin.Forms.MessagingCenter.Subscribe<App>(this, "UpdateMsgListAndCount", (sender) =>
            {
                UpdateUI();
            });

            // Awaited first, so the refresh below runs only after the customer load has finished.
            await viewModel.GetCurrentCustomer();
            await UpdateUI();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Xamarin.Forms.MessagingCenter.Unsubscribe<App>(this, "UpdateMsgListAndCount");
        }

        private async Task UpdateUI()
        {
            // Queues the refresh on the main thread and returns at once, so awaiting UpdateUI does
            // not wait for the view model's refresh to finish.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await viewModel.UpdateUI();
            });
        }



        // Disable back button
        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();

            // Returning true marks the back press as handled, so the page stays open.
            return true;
        }

    }
}
