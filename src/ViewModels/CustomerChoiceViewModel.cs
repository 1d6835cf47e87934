/*
 * Drives a customer picker that shows the signed-in user's customers in two paged lists: those
 * marked common and all the others. Each list keeps its own zero-based page index and end-of-data
 * flag. Init resets both, and a fetch at page 0 clears its list before adding results, so refresh,
 * search and the common/non-common toggle all reload from the first page. Load-more commands raise
 * the page index first, and the fetch lowers it again on failure. Choosing a customer stores it
 * locally as the active customer and replaces the app's root page. IsBusy lets load-more and
 * refresh skip while another load runs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using FFImageLoading;

using Brarinex.App.Models;
using Brarinex.App.Service;

using MvvmHelpers;
using MvvmHelpers.Commands;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Application = Xamarin.Forms.Application;
using Brarinex.App.Model;
using Rg.Plugins.Popup.Services;

namespace Brarinex.App.ViewModels
{
    public class CustomerChoiceViewModel : ViewModelBase
    {
        public AsyncCommand LoadMoreCommonCustomerCommand { get; set; }
        public AsyncCommand LoadMoreNormalCustomerCommand { get; set; }
        public AsyncCommand<Customer> GoMainPageCommand { get; set; }
        public AsyncCommand<Customer> CustomerKeepOrCommonCommand { get; set; }
        public AsyncCommand KeywordSearchCommand { get; set; }
        public AsyncCommand RefreshCommand { get; set; }
        public AsyncCommand LogoutCommand { get; set; }
        public AsyncCommand<Customer> ResetCustomerPWCommand { get; set; }
        public AsyncCommand QuotedPriceCustomerPageCommand { get; set; }

        public ObservableRangeCollection<Customer> CommonCustomerList { get; set; }
        public ObservableRangeCollection<Customer> NormalCustomerList { get; set; }

        /// <summary>
        /// Wires each command to its handler and creates both lists before Init, because the fetch
        /// methods clear and fill these same instances rather than replacing them.
        /// </summary>
        public CustomerChoiceViewModel()
        {
            LoadMoreCommonCustomerCommand = new AsyncCommand(LoadMoreCommonCustomer);
            LoadMoreNormalCustomerCommand = new AsyncCommand(LoadMoreNormalCustomer);
            GoMainPageCommand = new AsyncCommand<Customer>(GoMainPage);
            CustomerKeepOrCommonCommand = new AsyncCommand<Customer>(UpdateCustomerKeepOrCommon);
            KeywordSearchCommand = new AsyncCommand(KeywordSearchAction);
            RefreshCommand = new AsyncCommand(RefreshData);
            LogoutCommand = new AsyncCommand(Logout);
            ResetCustomerPWCommand = new AsyncCommand<Customer>(ShowResetCustomerPWPopup);
            QuotedPriceCustomerPageCommand = new AsyncCommand(GoQuotedPriceCustomerPage);


            CommonCustomerList = new ObservableRangeCollection<Customer>();
            NormalCustomerList = new ObservableRangeCollection<Customer>();
            Init();
        }

        private bool isNeedShowQuotationFeature;
        public bool IsNeedShowQuotationFeature
        {
            get => isNeedShowQuotationFeature;
            set => SetProperty(ref isNeedShowQuotationFeature, value);
        }

        /// <summary>
        /// Loads the stored user, keeping the previous CurrentUser when the store returns null, and
        /// reads IS_QUOTEUSER, treating null as false. IsSaleLogin is set true just before the
        /// final test, so IsNeedShowQuotationFeature ends up equal to the quote-user flag. Being
        /// async void, it cannot be awaited by callers.
        /// </summary>
        public async void CheckIfNeedShowQuotationFeature()
        {
            UserInfoService userService = new UserInfoService();
            var userInfo = await userService.GetUser();

            if (userInfo != null)
            {
                CurrentUser = userInfo;
            }

            bool? isQuoteUser = false;

            if (CurrentUser != null)
            {
                isQuoteUser = CurrentUser?.IS_QUOTEUSER;
            }

            if (!isQuoteUser.HasValue)
            {
                isQuoteUser = false;
            }

            IsSaleLogin = true;
            IsNeedShowQuotationFeature = (IsSaleLogin || IsAdminLogin) && isQuoteUser.Value;
        }

        /// <summary>
        /// Skips when a refresh or any other load is already running. Init sets both page indices
        /// to 0, so each fetch clears its list and reloads the first page. The common list is
        /// fetched first because that fetch loads CurrentUser when it is missing, and the
        /// non-common request then reuses it.
        /// </summary>
        private async Task RefreshData()
        {
            if (isRefreshing || IsBusy)
                return;

            IsRefreshing = true;
            IsBusy = true;

            Init();
            await GetSalNoxAndIsComm();
            await GetSalNoxAndNoComm();
            IsRefreshing = false;
            IsBusy = false;
        }

        /// <summary>
        /// RefreshData sets this while it reloads and checks the backing field to ignore a second
        /// refresh started meanwhile.
        /// </summary>
        private bool isRefreshing;
        public bool IsRefreshing
        {
            get => isRefreshing;
            set => SetProperty(ref isRefreshing, value);
        }


        /// <summary>
        /// Runs only when KeywordSearch is non-null. The text is copied into LastKeyword, which
        /// both fetches send, so later load-more pages keep the same filter until the next search.
        /// </summary>
        private async Task KeywordSearchAction()
        {
            if (KeywordSearch != null)
            {
                if (!LastKeyword.Equals(KeywordSearch))
                {
                    LastKeyword = KeywordSearch;
                }

                // The lists are cleared here as well as by the page-0 fetch, so old results
                // disappear before the request starts.
                Init();
                CommonCustomerList.Clear();
                NormalCustomerList.Clear();

                await GetTwoTypeCustomerLists();
            }
        }

        /// <summary>
        /// The keyword that is actually sent. It changes only when a search runs, so text typed
        /// without searching does not affect paging or refresh.
        /// </summary>
        private string LastKeyword = string.Empty;

        private int tabIndex;
        public int TabIndex
        {
            get => tabIndex;
            set => SetProperty(ref tabIndex, value);
        }

        /// <summary>
        /// End-of-data flags. A fetch sets its flag when it gets a null result, and after that
        /// load-more for that list does nothing until Init clears the flag.
        /// </summary>
        bool IsNoCommonDataToLoad;
        bool IsNoNormalDataToLoad;

        /// <summary>
        /// Restarts paging for both lists without touching their contents. The next fetch of each
        /// list asks for page 0 and clears the list itself.
        /// </summary>
        private void Init()
        {
            IsNoCommonDataToLoad = false;
            IsNoNormalDataToLoad = false;

            CommonPageIndex = 0;
            NormalPageIndex = 0;
        }

        /// <summary>
        /// Zero-based page last requested for the common list, sent as text in PAGEINDEX. After two
        /// load-more calls from a fresh start it is 2, and the request carries "2".
        /// </summary>
        private int commonPageIndex;
        public int CommonPageIndex
        {
            get => commonPageIndex;
            set => SetProperty(ref commonPageIndex, value);
        }

        private int normalPageIndex;
        public int NormalPageIndex
        {
            get => normalPageIndex;
            set => SetProperty(ref normalPageIndex, value);
        }

        /// <summary>
        /// The save is awaited before the root page is swapped, so the local record is already
        /// written when IndexPage is created. A null customer stores nothing, but the main page
        /// still opens.
        /// </summary>
        private async Task GoMainPage(Customer customer)
        {
            await SaveCustomerInfoInLocal(customer);
            Application.Current.MainPage = new NavigationPage(new IndexPage())
            {
                BarBackgroundColor = Xamarin.Forms.Color.FromHex("#e50013"),
            };
        }

        private string keywordSearch;
        public string KeywordSearch
        {
            get => keywordSearch;
            set => SetProperty(ref keywordSearch, value);
        }

        private Customer selectedCustomer;
        public Customer SelectedCustomer
        {
            get => selectedCustomer;
            set => SetProperty(ref selectedCustomer, value);
        }

        /// <summary>
        /// IS_COMMON of "0" moves the customer into the common list, and any other value moves it
        /// out. Init resets paging so the reload after a successful change starts from page 0.
        /// </summary>
        private async Task UpdateCustomerKeepOrCommon(Customer customer)
        {
            if (customer != null)
            {
                Init();

                if (customer.IS_COMMON.Equals("0"))
                {
                    await SetChangeToComm(customer);
                }
                else
                {
                    await SetChangeToNoComm(customer);
                }
            }
        }

        /// <summary>
        /// Replaces whatever customer record is stored: the store is cleared first and then one new
        /// record is added, so only the chosen customer remains. The record is marked
        /// LoginType.Customer and copies identity, contact, delivery-day and option fields, with
        /// CUST_SNM used for both UserName and CUST_SNM. Account and DeviceId are left empty and
        /// Record is false.
        /// </summary>
        private async Task SaveCustomerInfoInLocal(Customer selectedCustomer)
        {
            if (selectedCustomer != null)
            {
                //清本機端
                CustomerService customerService = new CustomerService();
                await customerService.Clear();

                CustomerInfo customerInfo = new CustomerInfo()
                {
                    //1.App登入判斷
                    Account = "",//選三個職助
                                 //2.趨勢偵測
                    UserName = selectedCustomer.CUST_SNM,
                    //3.登入者顯示文字                
                    CUST_SNM = selectedCustomer.CUST_SNM,
                    //4.推播判斷                  
                    DeviceId = "",//選三個職助
                                  //5.記住我
                    Record = false,
                    //6.驗證身分別   
                    UserType = LoginType.Customer,
                    //7.Customer.STOR_CDX
                    StoreNo = selectedCustomer.STOR_CDX,
                    //8.Customer.CUST_NOX
                    CustomerNo = selectedCustomer.CUST_NOX,
                    //9.Customer.CUST_NAM
                    CustomerName = selectedCustomer.CUST_NAM,         //CUSTOMER_INFO
                                                                       //10.Customer.CUST_ID
                    CustomerId = selectedCustomer.CUST_ID,
                    //11.Customer.EMLX_ADR
                    Email = selectedCustomer.EMLX_ADR,
                    //星期幾                  
                    WeekDay = selectedCustomer.WEEK_DAYS,
                    DOCX_NOX = selectedCustomer.DOCX_NOX,
                    DOCX_TYP = selectedCustomer.DOCX_TYP,
                    COMM_NAM = selectedCustomer.COMM_NAM,
                    COMM_TEL = selectedCustomer.COMM_TEL,
                    COMM_TE2 = selectedCustomer.COMM_TE2,
                    RESTDAY_SEND = selectedCustomer.RESTDAY_SEND,
                    PREX_DAY = selectedCustomer.PREX_DAY,
                    SALE_MAN = selectedCustomer.SALE_MAN,
                    optioN1 = selectedCustomer.optioN1,
                    optioN2 = selectedCustomer.optioN2,
                    optioN3 = selectedCustomer.optioN3,
                    WEB_URL = selectedCustomer.WEB_URL,
                    LIMIT_TIME = selectedCustomer.LIMIT_TIME
                };

                await customerService.AddUser(customerInfo);
            }
        }

        private async Task LoadMoreCommonCustomer()
        {
            // Ignores the request once the server has signalled that no more data exists, or while
            // any other load holds IsBusy.
            if (IsNoCommonDataToLoad || IsBusy)
                return;

            IsBusy = true;
            // The index is advanced before the request; a failed request puts it back, so the
            // next scroll asks for the same page again.
            CommonPageIndex++;

            await ShowLoading();
            await GetSalNoxAndIsComm();
            await HideLoading();

            IsBusy = false;
        }

        /// <summary>
        /// Fetches one page of common customers. CurrentUser is loaded from storage if absent, and
        /// if it stays null the request goes out with a null SALE_MAN. A null result marks the list
        /// as finished. A non-null result is cast to List, and each item is copied field by field
        /// into a new Customer appended to the list, so page N's items follow page N-1's.
        /// </summary>
        private async Task GetSalNoxAndIsComm()
        {
            try
            {
                if (CurrentUser == null)
                {
                    UserInfoService userService = new UserInfoService();
                    CurrentUser = await userService.GetUser();
                }

                GetCustomerListRequest request = new GetCustomerListRequest()
                {
                    SALE_MAN = CurrentUser?.USER_GUID,
                    PAGEINDEX = CommonPageIndex.ToString(),
                    KEYWORD = LastKeyword
                };

                // Page 0 means a fresh load, so earlier results are removed before the new ones
                // are added.
                if (CommonPageIndex == 0)
                {
                    CommonCustomerList.Clear();
                }

                var result = await ApiService.PostApiAsyncObjectResponse<IEnumerable<CustomerListItem>>("api/customer/postSalNoxAndIsComm", request);

                if (result != null)
                    foreach (var item in (List<CustomerListItem>)result)
                    {
                        CommonCustomerList.Add(new Customer()
                        {
                            SALE_MAN = item.SALE_MAN,
                            CUST_ID = item.CUST_ID,
                            SORT_NO = item.SORT_NO,
                            IS_COMMON = item.IS_COMMON,
                            CUST_SNM = item.CUST_SNM,
                            PREX_DAY = item.PREX_DAY,
                            WEEK_DAYS = item.WEEK_DAYS,
                            CUST_NOX = item.CUST_NOX,
                            STOR_CDX = item.STOR_CDX,
                            CUST_NAM = item.CUST_NAM,
                            UNFX_NOX = item.UNFX_NOX,
                            COMM_NAM = item.COMM_NAM,
                            COMM_TEL = item.COMM_TEL,
                            COMM_EXT = item.COMM_EXT,
                            COMM_TE2 = item.COMM_TE2,
                            COMM_EX2 = item.COMM_EX2,
                            MOBI_PHE = item.MOBI_PHE,
                            COMM_FAX = item.COMM_FAX,
                            COMM_FA2 = item.COMM_FA2,
                            SHOP_ADR = item.SHOP_ADR,
                            POST_CDX = item.POST_CDX,
                            NDFX_ADR = item.NDFX_ADR,
                            POST_CD2 = item.POST_CD2,
                            RGNX_CDX = item.RGNX_CDX,
                            EMLX_ADR = item.EMLX_ADR,
                            CHAN_CDX = item.CHAN_CDX,
                            DOCX_TYP = item.DOCX_TYP,
                            DOCX_NOX = item.DOCX_NOX,
                            CUST_GRD = item.CUST_GRD,
                            UNFX_NUM = item.UNFX_NUM,
                            CHBI_TYP = item.CHBI_TYP,
                            FOUQ_YNX = item.FOUQ_YNX,
                            DIST_MAN = item.DIST_MAN,
                            WEBX_ORD = item.WEBX_ORD,
                            WEBX_QRY = item.WEBX_QRY,
                            LINE_SEE = item.LINE_SEE,
                            RESTDAY_SEND = item.RESTDAY_SEND,
                            APPX_ORD = item.APPX_ORD,
                            TYPE = item.TYPE,

                            LIMIT_TIME = item.LIMIT_TIME,
                            DATE_INFO = item.DATE_INFO,
                            optioN1 = item.optioN1,
                            optioN2 = item.optioN2,
                            optioN3 = item.optioN3,
                            WEB_URL = item.WEB_URL
                        });
                    }
                else
                {
                    IsNoCommonDataToLoad = true;
                }
            }
            catch (Exception ex)
            {
                // The > 0 guard keeps a failed page-0 load at 0 instead of -1.
                if (CommonPageIndex > 0) CommonPageIndex--;
                await Application.Current.MainPage.DisplayAlert("錯誤", ex.Message + "", "關閉");
            }
        }

        /// <summary>
        /// Same flow as LoadMoreCommonCustomer but uses the non-common page index and end flag. A
        /// failed fetch lowers NormalPageIndex again.
        /// </summary>
        private async Task LoadMoreNormalCustomer()
        {
            if (IsNoNormalDataToLoad || IsBusy)
                return;

            IsBusy = true;
            NormalPageIndex++;

            await ShowLoading();
            await GetSalNoxAndNoComm();
            await HideLoading();

            IsBusy = false;
        }

        /// <summary>
        /// Mirrors the common fetch against the non-common endpoint, with its own page index and
        /// end flag. It does not load CurrentUser itself; it uses whatever the common fetch or
        /// another caller left there.
        /// </summary>
        private async Task GetSalNoxAndNoComm()
        {
            try
            {
                GetCustomerListRequest request = new GetCustomerListRequest()
                {
                    SALE_MAN = CurrentUser?.USER_GUID,
                    PAGEINDEX = NormalPageIndex.ToString(),
                    KEYWORD = LastKeyword
                };

                if (NormalPageIndex == 0)
                {
                    NormalCustomerList.Clear();
                }

                var result = await ApiService.PostApiAsyncObjectResponse<IEnumerable<CustomerListItem>>("api/customer/postSalNoxAndNoComm", request);

                if (result != null)
                    foreach (var item in (List<CustomerListItem>)result)
                    {
                        NormalCustomerList.Add(new Customer()
                        {
                            SALE_MAN = item.SALE_MAN,
                            CUST_ID = item.CUST_ID,
                            SORT_NO = item.SORT_NO,
                            IS_COMMON = item.IS_COMMON,
                            CUST_SNM = item.CUST_SNM,
                            PREX_DAY = item.PREX_DAY,
                            WEEK_DAYS = item.WEEK_DAYS,
                            CUST_NOX = item.CUST_NOX,
                            STOR_CDX = item.STOR_CDX,
                            CUST_NAM = item.CUST_NAM,
                            UNFX_NOX = item.UNFX_NOX,
                            COMM_NAM = item.COMM_NAM,
                            COMM_TEL = item.COMM_TEL,
                            COMM_EXT = item.COMM_EXT,
                            COMM_TE2 = item.COMM_TE2,
                            COMM_EX2 = item.COMM_EX2,
                            MOBI_PHE = item.MOBI_PHE,
                            COMM_FAX = item.COMM_FAX,
                            COMM_FA2 = item.COMM_FA2,
                            SHOP_ADR = item.SHOP_ADR,
                            POST_CDX = item.POST_CDX,
                            NDFX_ADR = item.NDFX_ADR,
                            POST_CD2 = item.POST_CD2,
                            RGNX_CDX = item.RGNX_CDX,
                            EMLX_ADR = item.EMLX_ADR,
                            CHAN_CDX = item.CHAN_CDX,
                            DOCX_TYP = item.DOCX_TYP,
                            DOCX_NOX = item.DOCX_NOX,
                            CUST_GRD = item.CUST_GRD,
                            UNFX_NUM = item.UNFX_NUM,
                            CHBI_TYP = item.CHBI_TYP,
                            FOUQ_YNX = item.FOUQ_YNX,
                            DIST_MAN = item.DIST_MAN,
                            WEBX_ORD = item.WEBX_ORD,
                            WEBX_QRY = item.WEBX_QRY,
                            LINE_SEE = item.LINE_SEE,
                            RESTDAY_SEND = item.RESTDAY_SEND,
                            APPX_ORD = item.APPX_ORD,
                            TYPE = item.TYPE,
                            LIMIT_TIME = item.LIMIT_TIME,
                            DATE_INFO = item.DATE_INFO,
                            optioN1 = item.optioN1,
                            optioN2 = item.optioN2,
                            optioN3 = item.optioN3,
                            WEB_URL = item.WEB_URL
                        });
                    }
                else
                {
                    IsNoNormalDataToLoad = true;
                }
            }
            catch (Exception ex)
            {
                if (NormalPageIndex > 0) NormalPageIndex--;
                await Application.Current.MainPage.DisplayAlert("錯誤", ex.Message + "", "關閉");
            }
        }

        /// <summary>
        /// Asks the server to move the customer into the common list, sending the customer's own
        /// SALE_MAN and CUST_ID. Success is matched case-insensitively, so "Success" or "SUCCESS"
        /// triggers a reload of both lists. Any other reply leaves the lists as they are, and
        /// exceptions appear as an alert.
        /// </summary>
        private async Task SetChangeToComm(Customer customer)
        {
            try
            {
                GetCustomerListRequest request = new GetCustomerListRequest()
                {
                    SALE_MAN = customer.SALE_MAN,
                    CUST_ID = customer.CUST_ID,
                };

                var result = await ApiService.PostApiAsyncObjectResponse<string>("api/customer/postChangeToComm", request);

                if (result != null)
                    if (result.ToLower().Equals("success"))
                    {
                        await GetTwoTypeCustomerLists();
                    }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("錯誤", ex.Message + "", "關閉");
            }
        }

        /// <summary>
        /// Counterpart that moves the customer out of the common list, with the same reply handling
        /// and the same full reload on success.
        /// </summary>
        private async Task SetChangeToNoComm(Customer customer)
        {
            try
            {
                GetCustomerListRequest request = new GetCustomerListRequest()
                {
                    SALE_MAN = customer.SALE_MAN,
                    CUST_ID = customer.CUST_ID,
                };

                var result = await ApiService.PostApiAsyncObjectResponse<string>("api/customer/postChangeToNoComm", request);

                if (result != null)
                    if (result.ToLower().Equals("success"))
                    {
                        await GetTwoTypeCustomerLists();
                    }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("錯誤", ex.Message + "", "關閉");
            }
        }

        /// <summary>
        /// Sets IsBusy while both lists load; HideLoading clears it again.
        /// </summary>
        public async Task GetTwoTypeCustomerLists()
        {
            // Init makes both fetches start at page 0 and clear their lists. Common customers load
            // before non-common ones so that CurrentUser is available for the second request.
            IsBusy = true;
            Init();

            await ShowLoading();
            await GetSalNoxAndIsComm();
            await GetSalNoxAndNoComm();
            await HideLoading();
        }


        /// <summary>
        /// Picks the starting tab: 1 for sale or admin users and 0 for everyone else. It only
        /// returns the number; TabIndex is not assigned here.
        /// </summary>
        public async Task<int> SetTabIndex()
        {
            if (CurrentUser == null)
            {
                UserInfoService userService = new UserInfoService();
                CurrentUser = await userService.GetUser();
            }

            if (CurrentUser.USER_TYPE == LoginType.Sale || CurrentUser.USER_TYPE == LoginType.Admin)
                return 1;

            return 0;
        }

        private async Task GoQuotedPriceCustomerPage()
        {
            // Pushes onto the navigation stack of the app's current root page.
            await Application.Current.MainPage.Navigation.PushAsync(new QuotedPriceCustomerPage());
        }

        /// <summary>
        /// Opens the password-reset popup for the given customer on the popup stack, above the
        /// current page.
        /// </summary>
        private async Task ShowResetCustomerPWPopup(Customer customer)
        {
            await PopupNavigation.Instance.PushAsync(new ResetCustomerPWPopupPage(customer));
        }

        /// <summary>
        /// Asks the server whether pop news exists for the current user's GUID and, if so, shows it
        /// in a popup with the update time formatted as year/month/day separated by slashes. Any
        /// exception while building the request, calling the server or mapping the reply is shown
        /// in an alert instead.
        /// </summary>
        public async Task CheckPopNews()
        {
            try
            {
                CheckPopNewsRequest request = new CheckPopNewsRequest() { CUST_ID = CurrentUser.USER_GUID };
                var response = await ApiService.PostApiAsyncObjectResponse<CheckPopNewsResponse>("api/Login/postCheckPopNews", request);
                if (response != null)
                {
                    if (response.HasPopNews)
                    {
                        Message message = new Message()
                        {
                            MSG_TITLE = response.PopNews.TITLE,
                            MSG_BODY = response.PopNews.CONTENT,
                            UP_DATE = response.PopNews.UPDATE_TIME.Value.ToString("yyyy/MM/dd"),
                            CUST_NOX = CurrentUser.USER_GUID,
                            MSG_ID = response.PopNews.POPNEWS_GUID
                        };
                        // show popup
                        await PopupNavigation.Instance.PushAsync(new PopNewsPopupPage(message));
                    }
                }

            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("錯誤", ex.Message + "", "關閉");
            }
        }
    }
}
