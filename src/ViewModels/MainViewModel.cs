/*
 * Backs the main screen. Six commands either open the menu popup or push one of five pages onto
 * the main navigation stack, and the async loaders fetch customer data from the API.
 * ShowCustomerName works out the display name and records the customer id in custId. CheckPopNews
 * later sends that id, or the current user's GUID when it is unset, to ask whether a pop-up news
 * item should be shown, so calling ShowCustomerName first lets the customer id be used. Each API
 * method catches any exception and shows its message in an alert on the main page instead of
 * rethrowing it.
 */
using Brarinex.App.Model;
using Brarinex.App.Service;
using MvvmHelpers.Commands;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Brarinex.App.ViewModels
{
    public class MainViewModel : ViewModelBase
    {
        public Command MenuSwitchCommand { get; set; }

        public Command FrequentlyPurchasedPageCommand { get; set; }

        public Command ProductPageCommand { get; set; }

        public Command HistoricalOrdersPageCommand { get; set; }

        public Command MessagePageCommand { get; set; }

        public Command UserInfoPageCommand { get; set; }

        /// <summary>
        /// Binds each command to a private async void handler, so the command returns as soon as
        /// the handler reaches its first await.
        /// </summary>
        public MainViewModel()
        {
            MenuSwitchCommand = new Command(SwitchMenu);
            FrequentlyPurchasedPageCommand = new Command(GoFrequentlyPurchasedPage);
            ProductPageCommand = new Command(GoProductPage);
            HistoricalOrdersPageCommand = new Command(GoHistoricalOrdersPage);
            MessagePageCommand = new Command(GoMessagePage);
            UserInfoPageCommand = new Command(GoUserInfoPage);

        }

        private string customerName;
        public string CustomerName
        {
            get { return customerName; }
            set
            {
                SetProperty(ref customerName, value);
            }
        }

        private string custId;
        public string CustId
        {
            get { return custId; }
            set
            {
                SetProperty(ref custId, value);
            }
        }

        /// <summary>
        /// Runs the login check and awaits GetCurrentCustomer before reading CurrentCustomer. A
        /// non-empty CustomerName wins and also records the customer id. Otherwise UserName is
        /// shown and custId keeps whatever it held before. If both names are empty, CustomerName
        /// keeps its previous value.
        /// </summary>
        public async Task ShowCustomerName()
        {
            CheckIsCustomerLogin();
            await GetCurrentCustomer();
            if (!string.IsNullOrEmpty(CurrentCustomer?.CustomerName))
            {
                CustomerName = CurrentCustomer?.CustomerName;
                // The id recorded here is what CheckPopNews sends as CUST_ID in preference to the
                // user GUID.
                custId = CurrentCustomer?.CustomerId;
            }
            else if (!string.IsNullOrEmpty(CurrentCustomer?.UserName))
            {
                CustomerName = CurrentCustomer?.UserName;
            }
        }

        public async Task GetUndevdays()
        {
            try
            {
                // With no current customer loaded, STOR_CDX is sent as null.
                var param = new GetUndevdaysRequest()
                {
                    STOR_CDX = CurrentCustomer?.StoreNo
                };

                var response = await ApiService.PostApiAsyncObjectResponse<IEnumerable<DateTime>>("api/Order/postGetUndevdays", param);

                if (response != null && response is List<DateTime> undevDaysList)
                {

                }
            }
            catch (Exception ex)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("錯誤", ex.Message ?? "", "關閉");
            }
        }

        public async Task GetNewsCountByCustNox()
        {
            try
            {
                // Either number is null when no current customer has been loaded.
                var param = new NewsCountRequest()
                {
                    CUST_NOX = CurrentCustomer?.CustomerNo,
                    STOR_CDX = CurrentCustomer?.StoreNo,
                };

                var response = await ApiService.PostApiAsyncObjectResponse<string>("api/News/postNewsCountByCustNox", param);
            }
            catch (Exception ex)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("錯誤", ex.Message ?? "", "關閉");
            }
        }

        public async Task GetMSG()
        {
            try
            {
                // Uses GET rather than POST. Any non-null reply, including an empty string, is
                // shown in a confirmation alert prefixed with "Response : ".
                var response = await ApiService.GetApiAsync<string>("api/Order/GetMSG");


                if (response != null)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("成功", "Response : " + response, "確定");
                }
            }
            catch (Exception ex)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("錯誤", ex.Message ?? "", "關閉");
            }
        }


        private async void SwitchMenu()
        {
            // The menu opens as an animated popup over the current page, not as a pushed page.
            await PopupNavigation.Instance.PushAsync(new MenuPopupPage(), true);
        }

        private async void GoFrequentlyPurchasedPage()
        {
            await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new FrequentlyPurchasedPage());
        }

        private async void GoProductPage()
        {
            await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new ProductPage());
        }

        private async void GoHistoricalOrdersPage()
        {
            await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new HistoricalOrdersPage());
        }

        private async void GoMessagePage()
        {
            await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new MessagePage());
        }

        private async void GoUserInfoPage()
        {
            await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new UserInfoPage());
        }

        public async Task CheckPopNews()
        {
            try
            {
                var param = new CheckPopNewsRequest()
                {
                    CUST_ID = this.custId ?? CurrentUser.USER_GUID

                };

                CheckPopNewsResponse result = await ApiService.PostApiAsyncObjectResponse<CheckPopNewsResponse>("api/Login/postCheckPopNews", param);

                // A message is built only for a non-null result flagged HasPopNews. PopNews and
                // its UPDATE_TIME must then be present, since .Value throws on a null date and the
                // catch turns that into an alert.
                if (result != null && result.HasPopNews)
                {
                    // Maps the pop-up item into a Message so PopNewsPopupPage can show it. The
                    // date is written as a four-digit year, then a two-digit month and day,
                    // separated by slashes. The id that was sent is reused as CUST_NOX.
                    var newMsg = new Model.Message
                    {
                        MSG_TITLE = result.PopNews.TITLE,
                        MSG_BODY = result.PopNews.CONTENT,
                        UP_DATE = result.PopNews.UPDATE_TIME.Value.ToString("yyyy/MM/dd"),
                        CUST_NOX = param.CUST_ID,
                        MSG_ID = result.PopNews.POPNEWS_GUID
                    };
                    await PopupNavigation.Instance.PushAsync(new PopNewsPopupPage(newMsg), true);
                }

            }
            catch (Exception ex)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("錯誤", ex.Message ?? "", "關閉");
            }
        }
    }
}
