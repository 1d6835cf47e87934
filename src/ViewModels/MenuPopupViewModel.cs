/*
 * Drives the menu shown as a popup. Most commands close every open popup and then push a page onto
 * the main navigation stack. The customer-choice command also clears the shopping and quote carts
 * and replaces the whole main page. ShowCurrentUser loads the logged-in customer through
 * CustomerService, sets UserName and caches the web address in _WEB_URL for OpenBrowser.
 * OpenBrowser does nothing until ShowCurrentUser has stored a non-empty address.
 * CheckIfNeedShowCustomerChoicePage shows the choice entry only when IsCustomerLogin is false.
 */
using Brarinex.App.Service;
using MvvmHelpers.Commands;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Brarinex.App.ViewModels
{
    public class MenuPopupViewModel : ViewModelBase
    {
        /// <summary>
        /// Created anew on each ShowCurrentUser call rather than in the constructor.
        /// </summary>
        CustomerService customerService;

        public Command MenuCloseCommand { get; set; }

        public Command MenuFrequentlyPurchasedCommand { get; set; }

        public Command MenuProductPageCommand { get; set; }

        public Command MenuHistoricalOrdersCommand { get; set; }

        public Command MenuMessageCommand { get; set; }

        public Command MenuUserInfoCommand { get; set; }

        public Command MenuChangePasswordCommand { get; set; }

        public Command MenuCustomerChoiceCommand { get; set; }

        public AsyncCommand MenuLogoutCommand { get; set; }

        public AsyncCommand OpenBrowserCommand { get; set; }
         
        /// <summary>
        /// Set only by ShowCurrentUser, and only when a customer record comes back; a null record
        /// leaves any earlier address in place.
        /// </summary>
        string _WEB_URL { get; set; }

        public MenuPopupViewModel()
        {
            MenuCloseCommand = new Command(CloseMenu);
            MenuFrequentlyPurchasedCommand = new Command(GoFrequentlyPurchasedPage);
            MenuProductPageCommand = new Command(GoProductPage);
            MenuHistoricalOrdersCommand = new Command(GoHistoricalOrdersPage);
            MenuMessageCommand = new Command(GoMessagePage);
            MenuUserInfoCommand = new Command(GoUserInfoPage);
            MenuChangePasswordCommand = new Command(GoChangePasswordPage);
            MenuCustomerChoiceCommand = new Command(GoCustomerChoicePage);
            // These two are AsyncCommands, so the command awaits their Task instead of firing an
            // async void handler.
            OpenBrowserCommand = new AsyncCommand(OpenBrowser);
            MenuLogoutCommand = new AsyncCommand(Logout);
        }

        bool isNeedShowCustomerChoicePage;
        public bool IsNeedShowCustomerChoicePage
        {
            get { return isNeedShowCustomerChoicePage; }
            set { SetProperty(ref isNeedShowCustomerChoicePage, value); }
        }

        /// <summary>
        /// Reads IsCustomerLogin as it stands, so any login check must already have run for the
        /// result to be current.
        /// </summary>
        public void CheckIfNeedShowCustomerChoicePage()
        {
            IsNeedShowCustomerChoicePage = !IsCustomerLogin;
        }

        public async Task ShowCurrentUser()
        {
            customerService = new CustomerService();

            var data = await customerService.GetCurrentLoginCustomer();

            // A null record and an empty user name both give an empty string, so the bound label
            // never receives null.
            if(data == null || string.IsNullOrEmpty(data.UserName))
            {
                UserName = string.Empty;
            }
            else
            {
                UserName = data.UserName;
            }

            if(data != null)
            {
                this._WEB_URL = data.WEB_URL;
            }
        }

        string userName;
        public string UserName
        {
            get
            { return userName; }
            set
            { SetProperty(ref userName, value); }
        }

        /// <summary>
        /// Checking the count first makes closing a no-op when no popup is open. PopAllAsync closes
        /// every stacked popup, not only the menu.
        /// </summary>
        private async void CloseMenu()
        {
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAllAsync(true);
            }
        }

        /// <summary>
        /// Each navigation handler from here down follows the same order: clear all popups first,
        /// then push the target page onto the main page's navigation.
        /// </summary>
        private async void GoFrequentlyPurchasedPage()
        {
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAllAsync(true);
            }

            await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new FrequentlyPurchasedPage());
        }

        private async void GoProductPage()
        {
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAllAsync(true);
            }

            await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new ProductPage());
        }
         
        private async void GoHistoricalOrdersPage()
        {
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAllAsync(true);
            }

            await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new HistoricalOrdersPage());
        }

        private async void GoMessagePage()
        {
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAllAsync(true);
            }

            await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new MessagePage());
        }

        private async void GoUserInfoPage()
        {
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAllAsync(true);
            }

            await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new UserInfoPage());
        }

        private async void GoChangePasswordPage()
        {
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAllAsync(true);
            }

            // The false argument is passed straight to ChangePasswordPage's constructor.
            await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new ChangePasswordPage(false));
        }

        /// <summary>
        /// Awaits the clearing of the shopping cart main and detail stores and the quote cart main
        /// and detail stores one after another, before any popup is closed or the page changes.
        /// </summary>
        private async void GoCustomerChoicePage()
        {
            var service = new ShoppingCartMainService();
            await service.Clear();

            var svc = new ShoppingCartDetailService();
            await svc.Clear();

            var quoteService = new QuoteCartMainService();
            await quoteService.Clear();

            var quoteSvc = new QuoteCartDetailService();
            await quoteSvc.Clear();

            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAllAsync(true);
            }

            // MainPage is swapped on the main thread. The new NavigationPage rooted at
            // CustomerChoicePage replaces the whole navigation stack instead of pushing onto it.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                App.Current.MainPage = new Xamarin.Forms.NavigationPage(new CustomerChoicePage())
                {
                    BarBackgroundColor = Xamarin.Forms.Color.FromHex("#e50013")
                };
            });
            
        }

        /// <summary>
        /// An empty or unset _WEB_URL returns without doing anything. A malformed address makes the
        /// Uri constructor throw; that, like a failed launch, ends in a fixed alert text rather
        /// than the exception message.
        /// </summary>
        public async Task OpenBrowser()
        {
            try
            {
                if (!string.IsNullOrEmpty(_WEB_URL))
                {
                    await Browser.OpenAsync(new Uri(_WEB_URL), BrowserLaunchMode.SystemPreferred);
                }
            }
            catch (Exception ex)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("錯誤", "開啟瀏覽器失敗!", "關閉");
            }
        }

    }
}
