/*
 * Base view model for the app's pages. It exposes login-role flags, the cart item count, the
 * current customer and user loaded from local storage, and commands for going back, opening the
 * cart and closing popups. Its constructor starts the local loads without awaiting them, and their
 * results later arrive through property change notifications. It also shows and hides a loading
 * popup and resets the app to the login page on logout.
 */
using Brarinex.App.Service;
using MvvmHelpers;
using MvvmHelpers.Interfaces;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Brarinex.App;
using Brarinex.App.Models;
using System;
using System.Linq;
using System.Threading.Tasks;
using Command = MvvmHelpers.Commands.Command;

namespace Brarinex.App.ViewModels
{
    /// <summary>
    /// SetProperty from BaseViewModel raises change notifications, so bindings pick up values that
    /// the async loads set after construction.
    /// </summary>
    public class ViewModelBase : BaseViewModel
    {
        /// <summary>
        /// These commands are bound from views and wired to ReturnPage, OpenShoppingCart and
        /// ClosePopup in the constructor.
        /// </summary>
        public Command ReturnCommand { get; set; }
        public Command ShoppingCartCommand { get; set; }
        public Command PopupCloseCommand { get; set; }

        private bool isAdminLogin;
        public bool IsAdminLogin
        {
            get { return isAdminLogin; }
            set { SetProperty(ref isAdminLogin, value); }
        }

        private bool isCustomerLogin;
        public bool IsCustomerLogin
        {
            get { return isCustomerLogin; }
            set { SetProperty(ref isCustomerLogin, value); }
        }

        private bool isSaleLogin;
        public bool IsSaleLogin
        {
            get { return isSaleLogin; }
            set { SetProperty(ref isSaleLogin, value); }
        }

        /// <summary>
        /// The number of product lines in the local cart, not the sum of their quantities.
        /// </summary>
        private int cartCount;

        public int CartCount
        {
            get { return cartCount; }
            set { SetProperty(ref cartCount, value); }
        }

        /// <summary>
        /// Holds the first stored CustomerInfo row, and stays null until GetCurrentCustomer finds
        /// one.
        /// </summary>
        private CustomerInfo currentCustomer;

        protected CustomerInfo CurrentCustomer
        {
            get { return currentCustomer; }
            set
            {
                SetProperty(ref currentCustomer, value);
            }
        }

        private UserInfo currentUser;

        protected UserInfo CurrentUser
        {
            get { return currentUser; }
            set
            {
                SetProperty(ref currentUser, value);
            }
        }

        /// <summary>
        /// The load tasks are started and not awaited, so the constructor returns before
        /// CurrentCustomer, CurrentUser or CartCount are set.
        /// </summary>
        public ViewModelBase()
        {
            ReturnCommand = new Command(ReturnPage);
            ShoppingCartCommand = new Command(OpenShoppingCart);
            PopupCloseCommand = new Command(ClosePopup);

            GetCurrentCustomer();
            GetCurrentUser();
            UpdateShoppingCartCount();
            CheckIsCustomerLogin();
        }

        #region 方法
        public void CheckIsCustomerLogin()
        {
            // When nothing is stored under LoginType, the customer default is used.
            var loginType = Preferences.Get("LoginType", LoginType.Customer);

            // Exactly one role flag ends up true. An unknown stored value falls to the customer
            // case.
            switch (loginType)
            {
                case LoginType.Admin:
                    IsAdminLogin = true;
                    IsSaleLogin = false;
                    IsCustomerLogin = false;
                    break;
                case LoginType.Sale:
                    IsAdminLogin = false;
                    IsSaleLogin = true;
                    IsCustomerLogin = false;
                    break;
                case LoginType.Customer:
                default:
                    IsAdminLogin = false;
                    IsSaleLogin = false;
                    IsCustomerLogin = true;
                    break;
            }
        }

        public async Task GetCurrentCustomer()
        {
            CustomerService customerService = new CustomerService();
            // Only a found row overwrites CurrentCustomer, so a null result keeps the previous
            // value.
            var result = await customerService.GetCurrentLoginCustomer();

            if (result != null)
            {
                CurrentCustomer = result;
            }
        }

        public async Task GetCurrentUser()
        {
            UserInfoService userInfoService = new UserInfoService();
            // As with the customer, a null result leaves CurrentUser unchanged.
            var result = await userInfoService.GetUser();

            if (result != null)
            {
                CurrentUser = result;
            }
        }

        async void ReturnPage()
        {
            // Pops from the navigation stack of the current main page.
            await Application.Current.MainPage.Navigation.PopAsync();
        }

        async void OpenShoppingCart()
        {
            // Opens the cart only when no popup is showing, so repeated taps don't stack copies.
            if (PopupNavigation.Instance.PopupStack.Count == 0)
            {
                await PopupNavigation.Instance.PushAsync(new CartPopupPage(), true);
            }
        }

        /// <summary>
        /// Loading開始
        /// </summary>
        public async Task ShowLoading()
        {
            LoadingScreenPage loadingScreenPage = new LoadingScreenPage();

            // Pushes the loading page unless one is already on top, so repeated calls show a
            // single spinner.
            if (PopupNavigation.PopupStack.Count == 0 || PopupNavigation.PopupStack.Last().GetType() != typeof(LoadingScreenPage))
            {
                await Application.Current.MainPage.Navigation.PushPopupAsync(loadingScreenPage);
            }
        }

        /// <summary>
        /// Loading結束
        /// </summary>
        public async Task HideLoading()
        {
            try
            {
                // IsBusy is cleared even when no loading page is showing.
                IsBusy = false;

                // Pops only when the top popup is the loading page, so a different popup on top
                // stays open.
                if (PopupNavigation.PopupStack.Count > 0 && PopupNavigation.PopupStack.Last().GetType() == typeof(LoadingScreenPage))
                {
                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed so that hiding never throws to the caller.
                Console.WriteLine(ex.Message);
            }
        }

        public async void ClosePopup()
        {
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                // Closes every open popup, not only the top one.
                await PopupNavigation.Instance.PopAllAsync();
            }
        }

        public async Task UpdateShoppingCartCount()
        {
            ShoppingCartMainService shoppingCartMainService = new ShoppingCartMainService();
            var cart = await shoppingCartMainService.GetShoppingCartMain();

            // With no cart header row the count is zero, even if detail rows exist.
            if (cart == null)
            {
                CartCount = 0;
                return;
            }

            ShoppingCartDetailService shoppingCartDetailService = new ShoppingCartDetailService();
            var result = await shoppingCartDetailService.GetAllDetail();

            if (result != null)
            {
                // The count is the number of detail rows, so a header with 3 product lines gives
                // 3.
                CartCount = result.Count;
            }
            else
            {
                CartCount = 0;
            }
        }

        public async Task Logout()
        {
            // 關閉彈出視窗
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAllAsync();
            }

            // Replaces the root page, which discards the whole navigation stack and leaves the
            // login page as the only page.
            Application.Current.MainPage = new NavigationPage(new LoginPage())
            {
                BarBackgroundColor = Color.FromHex("#e50013"),
            };
        }
        #endregion
    }
}
