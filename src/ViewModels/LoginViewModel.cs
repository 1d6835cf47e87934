/*
 * Login screen view model. On construction it restores a remembered account from local storage and
 * shows a fixed placeholder in place of the stored password. The login command first checks the
 * app version with the server, then validates input and posts the credentials. On success it saves
 * the returned profile to local storage and replaces the root page according to the user type. The
 * remember-me flag and the kind of the last login live in Preferences, and keepAccount and keepPwd
 * carry the remembered credential between the restore step, the Account and Passwd setters and
 * Login.
 */
using Brarinex.App.Cores;
using Brarinex.App.Model;
using Brarinex.App.Models;
using Brarinex.App.Service;
using MvvmHelpers.Commands;
using Plugin.DeviceInfo;
using Plugin.FirebasePushNotification;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Brarinex.App.ViewModels
{
    public class LoginViewModel : ViewModelBase
    {
        /// <summary>
        /// Placeholder shown in the password box when a password is remembered; Login checks for it
        /// when choosing what to send.
        /// </summary>
        private static string DefaultPasswdString = "**********";
        /// <summary>
        /// Stored password from the local record, or the password last sent; when it is non-empty,
        /// Login sends it instead of the typed text.
        /// </summary>
        string keepPwd;
        /// <summary>
        /// Account restored from storage; the Account setter compares new input against it to
        /// detect that the user switched accounts.
        /// </summary>
        string keepAccount;
        private bool isRemember;
        private bool isCustomerLoginLastTime;
        private string account;
        private string passwd;
        public AsyncCommand LoginCommand { get; set; }

        /// <summary>
        /// The getter reads Preferences on every access, so the choice survives restarts and the
        /// isRemember field is only written. Turning the flag off drops keepPwd, so the next login
        /// sends what is typed.
        /// </summary>
        public bool IsRemember
        {
            get => Preferences.Get("IsRemember", false);
            set
            {
                Preferences.Set("IsRemember", value);

                if (!value)
                {
                    keepPwd = string.Empty;
                }

                SetProperty(ref isRemember, value);
            }
        }

        /// <summary>
        /// True after a customer login and false after an Admin or Sale login; it decides which
        /// local table CheckIfLocalUserExist reads.
        /// </summary>
        public bool IsCustomerLoginLastTime
        {
            get => Preferences.Get("IsCustomerLoginLastTime", false);
            set
            {
                Preferences.Set("IsCustomerLoginLastTime", value);
                SetProperty(ref isCustomerLoginLastTime, value);

            }
        }

        /// <summary>
        /// Set from the stored record on restore and replaced by the current device id in Login. It
        /// is sent as UUID, and also as the password when the placeholder is shown and nothing is
        /// kept.
        /// </summary>
        public string mDeviceId;

        CustomerService customerService = new CustomerService();
        UserInfoService userInfoService = new UserInfoService();

        public LoginViewModel()
        {
            LoginCommand = new AsyncCommand(Login);
            // These must be set before Account and Passwd, because the Account setter calls
            // keepAccount.Equals and would throw on null while IsRemember is on.
            keepAccount = string.Empty;
            keepPwd = string.Empty;
            Account = string.Empty;
            Passwd = string.Empty;
            // This is async void, so the constructor returns before the stored record is loaded;
            // Account and Passwd fill in later through SetProperty notifications.
            CheckIfLocalUserExist();
        }

        /// <summary>
        /// Clears the shopping-cart and quote-cart main and detail stores one after another, each
        /// awaited before the next.
        /// </summary>
        public async Task CleanCart()
        {
            var mainService = new ShoppingCartMainService();
            await mainService.Clear();
            var detailService = new ShoppingCartDetailService();
            await detailService.Clear();
            var quoteMainService = new QuoteCartMainService();
            await quoteMainService.Clear();
            var quoteDetailService = new QuoteCartDetailService();
            await quoteDetailService.Clear();

        }

        private async void CheckIfLocalUserExist()
        {
            //是否記住密碼
            if (IsRemember)
            {
                //是否為客戶登入
                if (!IsCustomerLoginLastTime)
                {
                    var userInfo = await userInfoService.GetUser();

                    if (userInfo != null)
                    {
                        // Account is assigned first because its setter, seeing a value unlike the
                        // still-empty keepAccount, clears Passwd and keepPwd. Assigning the
                        // password fields afterwards keeps them from being wiped.
                        Account = userInfo.ACCOUNT;
                        mDeviceId = userInfo.DeviceId;
                        Passwd = DefaultPasswdString;
                        keepPwd = userInfo.PWD;
                        keepAccount = Account;
                    }
                }
                else
                {
                    var customerInfo = await customerService.GetCustomer();

                    if (customerInfo != null)
                    {
                        Account = customerInfo.Account;
                        mDeviceId = customerInfo.DeviceId;
                        Passwd = DefaultPasswdString;
                        keepPwd = customerInfo.PWD;
                        keepAccount = Account;
                    }
                }
            }
            else
            {
                // Nothing is remembered, so the form starts blank.
                Account = string.Empty;
                Passwd = string.Empty;
            }
        }

        public string Account
        {
            get => account; set
            {
                // With remember on, any value that differs from keepAccount clears the password.
                // For example, if keepAccount is "a1" and the user types "a12", Passwd and keepPwd
                // become empty, so the remembered password is not sent for another account.
                if (IsRemember)
                {
                    if (!keepAccount.Equals(value))
                    {
                        Passwd = string.Empty;
                        keepPwd = string.Empty;
                    }
                }

                SetProperty(ref account, value);
            }
        }

        public string Passwd
        {
            get => passwd; set
            {

                // With remember on, a value equal to this nine-asterisk literal is stored as empty
                // and also clears keepPwd.
                if (IsRemember)
                {
                    if (keepPwd != null && value.Equals("*********"))
                    {
                        value = string.Empty;
                        keepPwd = string.Empty;
                    }
                }

                SetProperty(ref passwd, value);
            }
        }



        public async Task GoMainPage()
        {
            // Replacing MainPage drops the login page, so the back button cannot return to it.
            Xamarin.Forms.Application.Current.MainPage = new NavigationPage(new IndexPage()) { BarBackgroundColor = Color.FromHex("#e50013") };
        }

        public async Task GoCustomerChoicePage()
        {
            // The root swap is queued to the UI thread, so this method returns before the page
            // actually changes.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                Xamarin.Forms.Application.Current.MainPage = new NavigationPage(new CustomerChoicePage()) { BarBackgroundColor = Color.FromHex("#e50013") };
            });

            return;
        }

        private async Task SaveCustomerInfoToLocal(LoginUserInfo loginCustomer)
        {
            //已存在的帳號皆刪除(只保留一個)
            await userInfoService.Clear();
            await customerService.Clear();

            string deviceId = CrossDeviceInfo.Current.Id;

            var customerModel = new CustomerInfo()
            {
                Account = Account,
                PWD = keepPwd,
                Record = IsRemember,
                UserName = loginCustomer.CUST_SNM,
                DeviceId = string.IsNullOrEmpty(deviceId) ? string.Empty : deviceId,
                UserType = loginCustomer.USER_TYPE,
                COMM_NAM = loginCustomer.COMM_NAM,
                COMM_TEL = loginCustomer.COMM_TEL,
                COMM_TE2 = loginCustomer.COMM_TE2,
                RESTDAY_SEND = loginCustomer.RESTDAY_SEND,
                PREX_DAY = loginCustomer.PREX_DAY,
                LIMIT_TIME = loginCustomer.LIMIT_TIME,
                ARXX_DDX = loginCustomer.ARXX_DDX,
                IS_PASSWORD_RESET = loginCustomer.IS_PASSWORD_RESET,
                MCC_APP_FREESHIPSHOW = loginCustomer.MCC_APP_FREESHIPSHOW,
                WEB_URL = loginCustomer.WEB_URL,
                SALE_MAN = loginCustomer.SALE_MAN,
                optioN1 = loginCustomer.optioN1,
                optioN2 = loginCustomer.optioN2,
                optioN3 = loginCustomer.optioN3,
                CustomerId = loginCustomer.CUST_ID,
                StoreNo = loginCustomer.STOR_CDX,
                CustomerNo = loginCustomer.CUST_NOX,
                CustomerName = loginCustomer.CUST_SNM,
                Email = loginCustomer.EMLX_ADR,
                WeekDay = loginCustomer.WEEK_DAYS
            };

            // CurrentCustomer is assigned before the local write so the in-memory customer is
            // available right away.
            CurrentCustomer = customerModel;

            await customerService.AddUser(customerModel);
        }

        private async Task SaveUserInfoToLocal(LoginUserInfo loginUserInfo)
        {
            // Same clearing as for customers; here the account comes from the server reply rather
            // than from the typed value.
            await userInfoService.Clear();
            await customerService.Clear();

            string deviceId = CrossDeviceInfo.Current.Id;
            var userInfoModel = new UserInfo()
            {
                ACCOUNT = loginUserInfo.ACCOUNT,
                PWD = keepPwd,
                USER_GUID = loginUserInfo.USER_GUID,
                USER_TYPE = loginUserInfo.USER_TYPE,
                USER_NAME = loginUserInfo.USER_NAME,
                STOCK_NO = loginUserInfo.STOCK_NO,
                STOCK_NAME = loginUserInfo.STOCK_NAME,
                MOBILE = loginUserInfo.MOBILE,
                TYPE = loginUserInfo.TYPE,
                LEGAL = loginUserInfo.LEGAL,
                IS_SUSPENDED = loginUserInfo?.IS_SUSPENDED,
                IS_LOCKED_OUT = loginUserInfo?.IS_LOCKED_OUT,
                IS_PASSWORD_RESET = loginUserInfo?.IS_PASSWORD_RESET,
                IS_QUOTEUSER = loginUserInfo?.IS_QUOTEUSER,
                Record = IsRemember,
                DeviceId = string.IsNullOrEmpty(deviceId) ? string.Empty : deviceId,
                ARXX_DDX = loginUserInfo.ARXX_DDX,
                MCC_APP_FREESHIPSHOW = loginUserInfo.MCC_APP_FREESHIPSHOW,
                WEB_URL = loginUserInfo.WEB_URL,
                optioN1 = loginUserInfo.optioN1,
                optioN2 = loginUserInfo.optioN2,
                optioN3 = loginUserInfo.optioN3
            };

            await userInfoService.AddUser(userInfoModel);
        }

        /// <summary>
        /// Bound flag and text for the scrolling banner; ShowMarquee sets both and HideMarquee
        /// clears both.
        /// </summary>
        private bool isToShowMarquee;
        public bool IsToShowMarquee
        {
            get => isToShowMarquee;
            set => SetProperty(ref isToShowMarquee, value);
        }
        private string textMarquee;
        public string TextMarquee
        {
            get => textMarquee;
            set => SetProperty(ref textMarquee, value);
        }

        private void ShowMarquee()
        {
            IsToShowMarquee = true;
            TextMarquee = "跑馬燈測試測試測試測試測試,跑馬燈測試測----";
        }


        private void HideMarquee()
        {
            IsToShowMarquee = false;
            TextMarquee = "";
        }

        public async Task GetScrollingText()
        {
        }

        private async Task Login()
        {
            // Guards against re-entry, for example a double tap; the finally block resets the flag
            // on every path.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                //檢查APP版本號
                var checkVersionRequest = new CheckAppVersionRequest
                {
                    AppVersion = Constants.AppVersion
                };
                // The version check runs before any credential check. When a newer version exists,
                // it opens the store URL for the platform or shows an alert, then returns without
                // logging in.
                var result = await ApiService.PostApiAsyncObjectResponse<CheckAppVersionResponse>("api/Login/postCheckAppVersion", checkVersionRequest);

                //已有新版本
                if (result.HasNewVersion)
                {
                    string strUrl = "";
                    if (Device.RuntimePlatform == Device.Android) strUrl = result.GooglePlayUrl;
                    else if (Device.RuntimePlatform == Device.iOS) strUrl = result.AppStoreUrl;
                    if (string.IsNullOrWhiteSpace(strUrl))
                    {
                        await Application.Current.MainPage.DisplayAlert("提醒", "請至下載商店更新程式", "關閉");
                    }
                    else
                    {
                        await Browser.OpenAsync(strUrl, BrowserLaunchMode.External);
                    }
                    return;
                }

                // The current device id replaces any restored id before it is used as UUID or as a
                // fallback password.
                mDeviceId = string.IsNullOrEmpty(CrossDeviceInfo.Current.Id) ? string.Empty : CrossDeviceInfo.Current.Id;

                if (string.IsNullOrEmpty(this.Account))
                {
                    await Application.Current.MainPage.DisplayAlert("提醒", "請輸入帳號", "關閉");
                    return;
                }

                if (string.IsNullOrEmpty(this.Passwd))
                {
                    await Application.Current.MainPage.DisplayAlert("提醒", "請輸入密碼", "確定");
                    return;
                }

                if (!IsRemember)
                {
                    // Without remember, keepPwd is emptied so the typed password is what gets
                    // sent.
                    keepPwd = string.Empty;
                    keepAccount = string.Empty;
                }

                await ShowLoading();

                var fcmToken = CrossFirebasePushNotification.Current.Token;
                if (string.IsNullOrEmpty(fcmToken)) fcmToken = string.Empty;

                var loginInfo = new LoginModel()
                {
                    Account = this.Account,
                    Password = string.IsNullOrEmpty(keepPwd) ? (this.Passwd.Equals(DefaultPasswdString) && IsRemember) ? mDeviceId : this.Passwd : keepPwd,
                    System = DeviceInfo.Platform.ToString(),
                    UUID = mDeviceId,
                    FCM_TOKEN = fcmToken,
                };


                var users = await ApiService.PostApiAsyncObjectResponse<IEnumerable<LoginUserInfo>>("api/Login/postNewLoginCustomer", loginInfo);

                // A null response is treated as wrong credentials. On success the login is
                // recorded first, then keepPwd takes the sent password so the local save stores
                // it.
                if (users is not null)
                {
                    await InsertLogin();
                    keepPwd = loginInfo.Password;
                    var list = (List<LoginUserInfo>)users;
                    // Only the first returned entry is used; the cast relies on the deserializer
                    // producing a List.
                    var first = list[0];
                    if (!string.IsNullOrEmpty(first.USER_TYPE))
                    {
                        // The login type is kept in Preferences alongside the remember flags.
                        Preferences.Set("LoginType", first.USER_TYPE);
                        switch (first.USER_TYPE)
                        {
                            // Admin and Sale share one branch and go to customer choice after
                            // saving a UserInfo record.
                            case LoginType.Admin:
                            case LoginType.Sale:

                                IsCustomerLoginLastTime = false;

                                await SaveUserInfoToLocal(first);

                                await HideLoading();

                                await GoCustomerChoicePage();

                                break;
                            case LoginType.Customer:
                            // Customer and any unrecognised type take the customer path.
                            default:

                                IsCustomerLoginLastTime = true;

                                await SaveCustomerInfoToLocal(first);
                                await HideLoading();

                                // When a password reset is required, the change page is pushed
                                // onto the current navigation instead of replacing the root.
                                if (first?.IS_PASSWORD_RESET == true)
                                {
                                    await Application.Current.MainPage.Navigation.PushAsync(new ChangePasswordPage(true));
                                }
                                else
                                {
                                    await GoMainPage();
                                }

                                break;
                        }
                    }

                }
                else
                {
                    await HideLoading();

                    await Application.Current.MainPage.DisplayAlert("登入失敗", "帳號或密碼錯誤!", "關閉");
                }
            }
            catch (Exception ex)
            {
                // Any failure in the steps above, including the version check, hides the loading
                // indicator and shows the exception message.
                await HideLoading();

                await Application.Current.MainPage.DisplayAlert("錯誤", ex.Message ?? "", "關閉");
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Records the login with the server. Errors are only written to the console, so a failure
        /// here never stops the login, and the response is ignored.
        /// </summary>
        private async Task InsertLogin()
        {
            try
            {
                var fcmToken = CrossFirebasePushNotification.Current.Token;
                // Unlike Login, which sends an empty token, a missing push token is replaced here
                // by a new random GUID.
                if (string.IsNullOrEmpty(fcmToken)) fcmToken = Guid.NewGuid().ToString();
                InsertLoginParam param = new InsertLoginParam()
                {
                    ACCOUNT = Account,
                    DEVICE_ID = mDeviceId,
                    FCM_TOKEN = fcmToken,
                };

                var recordResult = await ApiService.PostApiAsyncObjectResponse<string>("api/Login/postInsertLogin", param);

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }

}
