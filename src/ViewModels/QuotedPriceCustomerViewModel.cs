/*
 * Lists the customers of the logged-in salesman page by page from the quote API, filtered by a
 * keyword, and opens the delivery popup or the quoted-price page for a chosen customer.
 * GetCustomers wraps GetSalNoxQuote with the loading indicator, and PageIndex, LastKeyword and
 * IsNoDataToLoad hold the shared paging state. A search resets that state to page 0, while
 * load-more increments PageIndex before fetching. Page 0 clears AllCustomerList and later pages
 * append to it. ClearQuoteCart empties both the main and the detail store of the quote cart.
 */
using Brarinex.App.Model;
using Brarinex.App.Models;
using Brarinex.App.Service;
using MvvmHelpers;
using MvvmHelpers.Commands;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Brarinex.App.ViewModels
{
    public class QuotedPriceCustomerViewModel : ViewModelBase
    {
        public AsyncCommand LoadMoreCommand { get; set; }
        public AsyncCommand<Customer> SetDeliveryCommand { get; set; }
        public AsyncCommand KeywordSearchCommand { get; set; }

        public AsyncCommand<Customer> QuotedCommand { get; set; }

        public ObservableRangeCollection<Customer> AllCustomerList { get; set; }

        private string LastKeyword = string.Empty;

        /// <summary>
        /// Nothing is fetched here; the first page comes from a later GetCustomers call.
        /// </summary>
        public QuotedPriceCustomerViewModel()
        {
            LoadMoreCommand = new AsyncCommand(LoadMoreCustomer);
            SetDeliveryCommand = new AsyncCommand<Customer>(ShowSetDeliveryPopup);
            QuotedCommand = new AsyncCommand<Customer>(GoQuotedPricePage);
            KeywordSearchCommand = new AsyncCommand(KeywordSearchAction);
            AllCustomerList = new ObservableRangeCollection<Customer>();
            PageIndex = 0;
            IsNoDataToLoad = false;
        }

        private bool canEditDeliveryDays;

        public bool CanEditDeliveryDays
        {
            get { return canEditDeliveryDays; }
            set { SetProperty(ref canEditDeliveryDays, value); }
        }

        /// <summary>
        /// Reads the stored login type, which defaults to LoginType.Customer when none is saved;
        /// only LoginType.Sale enables editing.
        /// </summary>
        public void CheckCanEditDeliveryDays()
        {
            string loginType = Preferences.Get("LoginType", LoginType.Customer);
            if (loginType.Equals(LoginType.Sale))
            {
                CanEditDeliveryDays = true;
            }
            else
            {
                CanEditDeliveryDays = false;
            }
        }

        /// <summary>
        /// A new search restarts from page 0 with the end-of-data flag cleared. A null keyword, or
        /// a load-more still running, does nothing.
        /// </summary>
        private async Task KeywordSearchAction()
        {
            if (KeywordSearch != null && !IsBusy)
            {
                if (!LastKeyword.Equals(KeywordSearch))
                {
                    LastKeyword = KeywordSearch;
                }

                PageIndex = 0;
                IsNoDataToLoad = false;
                this.AllCustomerList.Clear();
                await GetCustomers();
            }
        }

        private bool isNoDataToLoad;

        /// <summary>
        /// Set when the quote API returns null; a new search clears it again.
        /// </summary>
        public bool IsNoDataToLoad
        {
            get { return isNoDataToLoad; }
            set { SetProperty(ref isNoDataToLoad, value); }
        }

        private int pageIndex;

        public int PageIndex
        {
            get { return pageIndex; }
            set { SetProperty(ref pageIndex, value); }
        }

        private string keywordSearch;

        public string KeywordSearch
        {
            get { return keywordSearch; }
            set
            {
                SetProperty(ref keywordSearch, value);
                CustomerKeywordSearch(KeywordSearch);
            }
        }

        private void CustomerKeywordSearch(string keyword)
        {
        }

        /// <summary>
        /// 加载更多
        /// </summary>
        private async Task LoadMoreCustomer()
        {
            if (IsNoDataToLoad || IsBusy)
            {
                return;
            }
            IsBusy = true;
            // The page index advances before the request; GetSalNoxQuote puts it back when the
            // request fails, so that page is asked for again.
            PageIndex++;
            await GetCustomers();
            // Reset only after GetCustomers returns; GetSalNoxQuote catches its own errors, so
            // this line is still reached after a failed request.
            IsBusy = false;
        }

        #region Popup

        private async Task ShowSetDeliveryPopup(Customer customer)
        {
            await PopupNavigation.Instance.PushAsync(new DeliveryPopupPage(customer));
        }

        private async Task GoQuotedPricePage(Customer customer)
        {
            await Application.Current.MainPage.Navigation.PushAsync(new QuotedPriceProductPage(customer));
        }

        /// <summary>
        /// Requests the customers of the salesman in CurrentUser.ACCOUNT for PageIndex and
        /// LastKeyword, and copies each row field by field into a new Customer.
        /// </summary>
        private async Task GetSalNoxQuote()
        {
            try
            {
                // The page asks for page 0 from its constructor, before the base constructor's
                // unawaited GetCurrentUser has filled CurrentUser.
                if (CurrentUser == null)
                    await GetCurrentUser();

                GetCustomerListRequest request = new GetCustomerListRequest()
                {
                    SALE_MAN = CurrentUser?.ACCOUNT,
                    PAGEINDEX = PageIndex.ToString(),
                    KEYWORD = LastKeyword,
                };

                if (PageIndex == 0)
                {
                    this.AllCustomerList.Clear();
                }

                var apiResult = await ApiService.PostApiAsyncObjectResponse<IEnumerable<CustomerListItem>>("api/Quote/postSalNoxQuote", request);
                // Any non-null list, even an empty one, returns here, so only a null response sets
                // IsNoDataToLoad.
                if (apiResult != null && apiResult is IEnumerable<CustomerListItem> apiList)
                {
                    foreach (var resultItem in apiList as List<CustomerListItem>)
                    {
                        this.AllCustomerList.Add(new Customer()
                        {
                            SALE_MAN = resultItem.SALE_MAN,
                            CUST_ID = resultItem.CUST_ID,
                            SORT_NO = resultItem.SORT_NO,
                            IS_COMMON = resultItem.IS_COMMON,
                            CUST_SNM = resultItem.CUST_SNM,
                            PREX_DAY = resultItem.PREX_DAY,
                            WEEK_DAYS = resultItem.WEEK_DAYS,
                            CUST_NOX = resultItem.CUST_NOX,
                            STOR_CDX = resultItem.STOR_CDX,
                            CUST_NAM = resultItem.CUST_NAM,
                            UNFX_NOX = resultItem.UNFX_NOX,
                            COMM_NAM = resultItem.COMM_NAM,
                            COMM_TEL = resultItem.COMM_TEL,
                            COMM_EXT = resultItem.COMM_EXT,
                            COMM_TE2 = resultItem.COMM_TE2,
                            COMM_EX2 = resultItem.COMM_EX2,
                            MOBI_PHE = resultItem.MOBI_PHE,
                            COMM_FAX = resultItem.COMM_FAX,
                            COMM_FA2 = resultItem.COMM_FA2,
                            SHOP_ADR = resultItem.SHOP_ADR,
                            POST_CDX = resultItem.POST_CDX,
                            NDFX_ADR = resultItem.NDFX_ADR,
                            POST_CD2 = resultItem.POST_CD2,
                            RGNX_CDX = resultItem.RGNX_CDX,
                            EMLX_ADR = resultItem.EMLX_ADR,
                            CHAN_CDX = resultItem.CHAN_CDX,
                            DOCX_TYP = resultItem.DOCX_TYP,
                            DOCX_NOX = resultItem.DOCX_NOX,
                            CUST_GRD = resultItem.CUST_GRD,
                            UNFX_NUM = resultItem.UNFX_NUM,
                            CHBI_TYP = resultItem.CHBI_TYP,
                            FOUQ_YNX = resultItem.FOUQ_YNX,
                            DIST_MAN = resultItem.DIST_MAN,
                            WEBX_ORD = resultItem.WEBX_ORD,
                            WEBX_QRY = resultItem.WEBX_QRY,
                            LINE_SEE = resultItem.LINE_SEE,
                            RESTDAY_SEND = resultItem.RESTDAY_SEND,
                            APPX_ORD = resultItem.APPX_ORD,
                            TYPE = resultItem.TYPE,
                            LIMIT_TIME = resultItem.LIMIT_TIME,
                            DATE_INFO = resultItem.DATE_INFO,
                        });
                    }
                    return;
                }
                IsNoDataToLoad = true;
            }
            catch (Exception ex)
            {
                // Example: load-more moves from page 2 to 3 and the call fails; PageIndex goes
                // back to 2, so the next load-more asks for 3 again. A failed page 0 stays at 0.
                if (PageIndex > 0) PageIndex--;
                await Application.Current.MainPage.DisplayAlert("錯誤", ex.Message ?? "", "關閉");
            }
        }

        /// <summary>
        /// The loading indicator is hidden after failed requests too, since GetSalNoxQuote shows
        /// its error alert itself.
        /// </summary>
        public async Task GetCustomers()
        {
            await ShowLoading();

            await GetSalNoxQuote();

            await HideLoading();
        }

        #endregion Popup

        /// <summary>
        /// The main store is cleared first, then the detail store, each through its own service
        /// instance created on every call.
        /// </summary>
        public async Task ClearQuoteCart()
        {
            QuoteCartMainService service1 = new QuoteCartMainService();
            await service1.Clear();

            QuoteCartDetailService service = new QuoteCartDetailService();
            await service.Clear();
        }
    }
}
