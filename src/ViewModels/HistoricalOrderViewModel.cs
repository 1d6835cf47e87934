/*
 * Drives a paged, filterable list of a customer's past orders, and lets the user open one in a
 * popup or copy its lines into the shopping cart. Refresh, filter and load-more all go through
 * InitHistoryOrderPageData, which posts the current filters and CurrentPageIndex and then appends
 * deduplicated rows to HistoryOrderList. These paths share IsBusy, so only one of them loads at a
 * time. They also share IsNoDataToLoad, which stops further paging once the server returns
 * nothing, until a refresh, a filter or ResetList clears it. Cancelling edit mode tells the
 * server, closes popups and reloads from page zero.
 */
using MvvmHelpers;
using MvvmHelpers.Commands;
using Brarinex.App.Model;
using Brarinex.App.Models;
using Brarinex.App.Service;
using Brarinex.App.ViewModels;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Brarinex.App.ViewModels
{
    public class HistoricalOrderViewModel : ViewModelBase
    {
        private CustomerService customerService;
        /// <summary>
        /// Set when a page request returns null. LoadMore does nothing while it is true, and only
        /// RefreshData, FilterQueryOrderByCondition and ResetList set it back to false.
        /// </summary>
        private bool IsNoDataToLoad;
        private string queryProductName;
        /// <summary>
        /// The order last opened in the detail popup. CancelEditOrder reads its DOCX_NOX, so it
        /// must stay set until that call ends.
        /// </summary>
        private HistoryOrderItem editItem;
        private OrderStatus selectedOrderStatus;
        private DateTime queryStartDateTime;
        private DateTime queryEndDateTime;
        /// <summary>
        /// Zero-based page number sent to the server. Page zero also means the list is cleared
        /// before the request in GetHistoryOrderByCustNo.
        /// </summary>
        private int currentPageIndex;

        public ObservableRangeCollection<HistoryOrderItem> HistoryOrderList { get; set; }
        public ObservableCollection<OrderStatus> OrderStatusList { get; set; }
        public AsyncCommand FilterCommand { get; set; }
        public AsyncCommand<HistoryOrderItem> OrderDetailCommand { get; set; }
        public AsyncCommand<HistoryOrderItem> CopyOrderCommand { get; set; }
        public AsyncCommand RefreshCommand { get; set; }
        public AsyncCommand LoadMoreCommand { get; set; }
        public string QueryProductName
        {
            get { return queryProductName; }
            set
            {
                SetProperty(ref queryProductName, value);
            }
        }

        public HistoryOrderItem EditItem
        {
            get { return editItem; }
            set
            {
                SetProperty(ref editItem, value);
            }
        }

        public OrderStatus SelectedOrderStatus
        {
            get { return selectedOrderStatus; }
            set
            {
                SetProperty(ref selectedOrderStatus, value);
            }
        }

        /// <summary>
        /// Clamped so the start never passes the end: a start set three days after the current end
        /// is stored as the end itself.
        /// </summary>
        public DateTime QueryStartDateTime
        {
            get { return queryStartDateTime; }
            set
            {
                if (value > QueryEndDateTime)
                    SetProperty(ref queryStartDateTime, QueryEndDateTime);
                else
                    SetProperty(ref queryStartDateTime, value);
            }
        }

        /// <summary>
        /// Mirrors the start clamp: an end earlier than the current start is stored as the start,
        /// so the range is never inverted.
        /// </summary>
        public DateTime QueryEndDateTime
        {
            get
            {
                return queryEndDateTime;
            }
            set
            {
                if (value < QueryStartDateTime)
                    SetProperty(ref queryEndDateTime, QueryStartDateTime);
                else
                    SetProperty(ref queryEndDateTime, value);
            }
        }

        public int CurrentPageIndex
        {
            get { return currentPageIndex; }
            set
            {
                SetProperty(ref currentPageIndex, value);
            }
        }


        public HistoricalOrderViewModel()
        {
            this.CurrentPageIndex = 0;

            // In GetHistoryOrderByCustNo the first entry means no status filter, the second sends
            // "0" and the third sends "X".
            this.OrderStatusList = new ObservableCollection<OrderStatus>
                {
                    new OrderStatus(){ Status = "全部"},
                    new OrderStatus(){ Status = "新建"},
                    new OrderStatus(){ Status = "取消"},
                };
            this.HistoryOrderList = new ObservableRangeCollection<HistoryOrderItem>();
            this.FilterCommand = new AsyncCommand(
                FilterQueryOrderByCondition
            );
            this.OrderDetailCommand = new AsyncCommand<HistoryOrderItem>(
                OpenOrderDetail
            );
            this.CopyOrderCommand = new AsyncCommand<HistoryOrderItem>(
                CopyOrder
            );


            this.RefreshCommand = new AsyncCommand(
                RefreshData
            );

            this.LoadMoreCommand = new AsyncCommand(
                LoadMore
            );

            OrderTotal = 0;
            AddTotal = 0;
            CancelTotal = 0;
            // The end must be set before the start. Both fields still hold DateTime.MinValue here,
            // so setting the end to now passes its clamp. Setting the start first would clamp it
            // to the end's MinValue, and the start would stay there.
            this.QueryEndDateTime = DateTime.Now;
            this.QueryStartDateTime = DateTime.Now.AddDays(-90);
            QueryProductName = string.Empty;
        }
        /// <summary>
        /// Set only by RefreshData around its load, together with IsBusy, so a second refresh
        /// during one is ignored.
        /// </summary>
        private bool isRefreshing;

        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                SetProperty(ref isRefreshing, value);
            }
        }

        /// <summary>
        /// Returns at once when a refresh or any other load is under way. Otherwise it re-enables
        /// paging and reloads page zero, which GetHistoryOrderByCustNo clears before posting.
        /// </summary>
        private async Task RefreshData()
        {
            if (IsRefreshing || IsBusy)
                return;

            IsBusy = true;
            IsRefreshing = true;
            IsNoDataToLoad = false;
            CurrentPageIndex = 0;

            await InitHistoryOrderPageData();

            IsRefreshing = false;
            IsBusy = false;
        }

        string userName;
        public string UserName
        {
            get => userName;
            set
            {
                SetProperty(ref userName, value);
            }
        }
        /// <summary>
        /// Advances CurrentPageIndex before loading, so the request asks for the next page and its
        /// rows are appended to those already shown.
        /// </summary>
        private async Task LoadMore()
        {
            if (IsNoDataToLoad || IsBusy)
            {
                return;
            }
            IsBusy = true;
            CurrentPageIndex += 1;
            await InitHistoryOrderPageData();
            IsBusy = false;
        }

        /// <summary>
        /// Starts the filtered query again from page zero, with an emptied list and paging
        /// re-enabled.
        /// </summary>
        private async Task FilterQueryOrderByCondition()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            CurrentPageIndex = 0;
            IsNoDataToLoad = false;
            HistoryOrderList.Clear();
            await InitHistoryOrderPageData();
            IsBusy = false;
        }

        /// <summary>
        /// Keeps the chosen order in EditItem, which CancelEditMode later relies on, and shows it
        /// in the detail popup.
        /// </summary>
        private async Task OpenOrderDetail(HistoryOrderItem orderItem)
        {
            if (orderItem == null)
                return;

            EditItem = orderItem;
            await PopupNavigation.Instance.PushAsync(new OrderDetailPopupPage(this.EditItem));
        }

        /// <summary>
        /// Replaces the cart with the lines of a past order. IsBusy is reset in finally whatever
        /// happens, and on an error the loading indicator is hidden before the message is shown.
        /// </summary>
        private async Task CopyOrder(HistoryOrderItem item)
        {
            if (item == null || IsBusy)
                return;

            try
            {
                await ShowLoading();
                IsBusy = true;
                ShoppingCartMainService shoppingCartMainService = new ShoppingCartMainService();
                ShoppingCartDetailService shoppingCartDetailService = new ShoppingCartDetailService();
                var orderDetails = await GetHistoryOrderDetailByDocxNox(item);
                if (orderDetails != null)
                {
                    // The existing cart header and its lines are both wiped once the order's lines
                    // are in hand, so the copied order replaces the cart instead of merging into it.
                    await shoppingCartMainService.Clear();
                    await shoppingCartDetailService.Clear();
                    // Agent is "1" for sales and admin logins and "0" for customer logins; with no
                    // stored login type the default is Customer. The value is stored on the new
                    // cart header.
                    string agent = "0";
                    switch (Preferences.Get("LoginType", LoginType.Customer))
                    {
                        case LoginType.Customer:
                            break;
                        case LoginType.Sale:
                        case LoginType.Admin:
                            agent = "1";
                            break;
                    }
                    var shoppingCart = new ShoppingCart()
                    {
                        StoreNo = CurrentCustomer?.StoreNo,
                        CustomerNo = CurrentCustomer?.CustomerNo,
                        Account = CurrentCustomer?.Account,
                        Agent = agent
                    };
                    await shoppingCartMainService.AddShoppingCart(shoppingCart);
                    var historyOrderDetailList = orderDetails as List<HistoryOrderDetailInfo>;
                    foreach (var orderDetail in historyOrderDetailList)
                    {
                        // The quantity text is parsed as a double and truncated, so "2.7" gives a
                        // count of 2. Text that does not parse gives 1.
                        double result = 1;
                        bool success = double.TryParse(orderDetail.SALE_QTY, out result);
                        var product = new Product()
                        {
                            ProductNo = orderDetail.PART_NOX,
                            Count = success ? (int)result : 1,
                            ProductName = orderDetail.PRODUCT_NAME,
                            ProductUnit = orderDetail.UNIT_NAME,
                            IsAddToShoppingCart = true
                        };
                        await shoppingCartDetailService.AddDetail(product);
                    }
                }
                // Runs even when no order lines came back, so the cart count is refreshed on every
                // path that does not throw.
                await UpdateShoppingCartCount();
                await HideLoading();
            }
            catch (Exception ex)
            {
                await HideLoading();
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("錯誤", ex.Message ?? "", "關閉");
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Posts only the order number and returns the server's lines. It returns null on a null
        /// reply or after showing an error alert, and CopyOrder then has nothing to copy.
        /// </summary>
        public async Task<IEnumerable<HistoryOrderDetailInfo>> GetHistoryOrderDetailByDocxNox(HistoryOrderItem selectedOrder)
        {
            try
            {
                GetHistoryOrderParam param = new GetHistoryOrderParam()
                {
                    DOCX_NOX = selectedOrder.DOCX_NOX
                };
                var result = await ApiService.PostApiAsyncObjectResponse<IEnumerable<HistoryOrderDetailInfo>>("api/HistoryOrder/postHistoryOrderDetailByDocxNox", param);
                if (result != null)
                {
                    return result;
                }

                return null;
            }
            catch (Exception ex)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("錯誤", ex.Message ?? "", "關閉");
                return null;
            }
        }

        int orderTotal;
        public int OrderTotal
        {
            get => orderTotal;
            set
            {
                SetProperty(ref orderTotal, value);
            }
        }

        int addTotal;
        public int AddTotal
        {
            get => addTotal;
            set
            {
                SetProperty(ref addTotal, value);
            }
        }

        int cancelTotal;
        public int CancelTotal
        {
            get => cancelTotal;
            set
            {
                SetProperty(ref cancelTotal, value);
            }
        }

        string queryOrderNo;
        public string QueryOrderNo
        {
            get => queryOrderNo;
            set
            {
                SetProperty(ref queryOrderNo, value);
            }
        }

        /// <summary>
        /// The single load path for refresh, filter and load-more: it shows the loading indicator,
        /// fetches the page for CurrentPageIndex and appends the rows before hiding the indicator.
        /// </summary>
        public async Task InitHistoryOrderPageData()
        {
            await ShowLoading();

            var result = await GetHistoryOrderByCustNo();
            UpdateHistoryOrderList(result);

            await HideLoading();
        }

        /// <summary>
        /// Puts paging back to its starting state without loading anything. Callers follow it with
        /// InitHistoryOrderPageData, as CancelEditMode does.
        /// </summary>
        public void ResetList()
        {
            CurrentPageIndex = 0;
            IsNoDataToLoad = false;
            if (HistoryOrderList != null)
            {
                HistoryOrderList.Clear();
            }
        }

        /// <summary>
        /// Requests a page through a GET query string rather than the POST used by
        /// GetHistoryOrderByCustNo. The product name is first changed from null to empty, because
        /// Uri.EscapeDataString throws on null.
        /// </summary>
        public async Task<IEnumerable<HistoryOrderInfo>> GetHistoryOrderList()
        {
            try
            {
                QueryProductName = QueryProductName == null ? string.Empty : QueryProductName;

                var result = await ApiService.GetApiAsync<IEnumerable<HistoryOrderInfo>>($"api/Order/GetHistoryOrderList?p_CUST_NOX={CurrentCustomer?.CustomerNo}&p_STOR_CDX={CurrentCustomer?.StoreNo}&p_PAGEINDEX={CurrentPageIndex.ToString()}&p_KEYWORD={Uri.EscapeDataString(QueryProductName)}");
                if (result != null)
                {
                    return result;
                }

                // A null reply marks the end of paging, so LoadMore stops asking for more.
                IsNoDataToLoad = true;
                return null;
            }
            catch (Exception ex)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("錯誤", ex.Message ?? "", "關閉");
                return null;
            }
        }

        /// <summary>
        /// Appends the rows of one page. Rows that share a DOCX_NOX collapse to the first one, rows
        /// with status "W" are skipped, and both dates are reformatted for display. Deduplication
        /// covers only this page, not rows already in the list.
        /// </summary>
        private void UpdateHistoryOrderList(IEnumerable<HistoryOrderInfo> result)
        {
            if (result != null)
            {
                foreach (var item in result.GroupBy(x => x.DOCX_NOX).Select(y => y.First()).ToList())
                {
                    if (!item.DOCX_STS.Equals("W"))
                    {
                        string docDate = item.DOCX_DTE;
                        // A date of eight or more characters is split into its first four, next
                        // two and next two characters, so "12345678" becomes "1234/56/78". Shorter
                        // or empty values are kept as they are.
                        if (!string.IsNullOrEmpty(item.DOCX_DTE) && item.DOCX_DTE.Length >= 8)
                        {
                            docDate = item.DOCX_DTE.Substring(0, 4) + "/" + item.DOCX_DTE.Substring(4, 2) + "/" + item.DOCX_DTE.Substring(6, 2);
                        }
                        string saleDate = item.SALE_DTE;
                        if (!string.IsNullOrEmpty(item.SALE_DTE) && item.SALE_DTE.Length >= 8)
                        {
                            saleDate = item.SALE_DTE.Substring(0, 4) + "/" + item.SALE_DTE.Substring(4, 2) + "/" + item.SALE_DTE.Substring(6, 2);
                        }
                        HistoryOrderList.Add(new HistoryOrderItem
                        {
                            OrderStatus = item.DOCX_STS,
                            DOCX_NOX = item.DOCX_NOX,
                            DOCX_DTE = docDate,
                            STOR_CDX = item.STOR_CDX,
                            ORDX_SRC = item.ORDX_SRC,
                            ORDX_CST = item.ORDX_CST,
                            CUST_NOX = item.CUST_NOX,
                            DOCX_STS = item.DOCX_STS,
                            DOCX_RMK = item.DOCX_RMK,
                            SALE_DTE = saleDate
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Fills the three counters from the server, or sets all of them to zero on a null reply.
        /// After an error alert they keep their previous values.
        /// </summary>
        public async Task GetHistoryOrderTotal()
        {
            try
            {
                var result = await ApiService.GetApiAsync<HistoryOrderTotal>($"api/HistoryOrder/GetHistoryOrderTotalByCustNo?STOR_CDX={CurrentCustomer?.StoreNo}&CUST_NOX={CurrentCustomer?.CustomerNo}");
                if (result != null)
                {

                    AddTotal = result.AddTotal;
                    CancelTotal = result.CancelTotal;
                    OrderTotal = result.OrderTotal;
                    return;
                }

                AddTotal = 0;
                CancelTotal = 0;
                OrderTotal = 0;
                return;
            }
            catch (Exception ex)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("錯誤", ex.Message ?? "", "關閉");

            }
        }

        /// <summary>
        /// Builds the POST filters from the current state and returns the page's rows. It returns
        /// null on a null reply, which also ends paging, or after an error alert.
        /// </summary>
        public async Task<IEnumerable<HistoryOrderInfo>> GetHistoryOrderByCustNo()
        {
            try
            {
                string p_DOCX_STS = string.Empty;

                if (SelectedOrderStatus != null)
                {
                    // Maps the displayed status to the server code. Any other label, including the
                    // first list entry, sends an empty status, as does a null selection.
                    switch (SelectedOrderStatus.Status)
                    {
                        case "新建":
                            p_DOCX_STS = "0";
                            break;
                        case "取消":
                            p_DOCX_STS = "X";
                            break;
                        default:
                            p_DOCX_STS = string.Empty;
                            break;
                    }
                }

                GetHistoryOrderParam param = new GetHistoryOrderParam()
                {
                    STOR_CDX = CurrentCustomer?.StoreNo,
                    CUST_NOX = CurrentCustomer?.CustomerNo,
                    CUST_ID = CurrentCustomer?.CustomerId,
                    KEYWORD = QueryProductName,
                    START_DTE = QueryStartDateTime.ToString("yyyyMMdd"),
                    END_DTE = QueryEndDateTime.ToString("yyyyMMdd"),
                    DOCX_STS = p_DOCX_STS,
                    PAGEINDEX = CurrentPageIndex.ToString(),
                };
                // Clearing happens here, before the request, so on a refresh the list is empty
                // while the reply is awaited.
                if (CurrentPageIndex == 0)
                    HistoryOrderList.Clear();
                var result = await ApiService.PostApiAsyncObjectResponse<IEnumerable<HistoryOrderInfo>>("api/HistoryOrder/postHistoryOrderByCustNo", param);
                if (result != null)
                {
                    return result;
                }

                IsNoDataToLoad = true;
                return null;
            }
            catch (Exception ex)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("錯誤", ex.Message ?? "", "關閉");
                return null;
            }
        }

        /// <summary>
        /// The order matters: CancelEditOrder still needs EditItem, which is cleared only
        /// afterwards, and the list is reset before it is reloaded from page zero.
        /// </summary>
        public async Task CancelEditMode()
        {
            await CancelEditOrder();
            EditItem = null;
            ResetList();
            await InitHistoryOrderPageData();
        }

        /// <summary>
        /// Posts the edited order number for cancellation. Any exception, including one from a null
        /// EditItem, is ignored, and all open popups are closed in every case.
        /// </summary>
        private async Task CancelEditOrder()
        {
            try
            {
                var orderInfo = new HistoryOrderInfo()
                {
                    DOCX_NOX = EditItem.DOCX_NOX
                };

                var result = await ApiService.PostApiAsyncObjectResponse<string>("api/Order/postCancelEditOrder", orderInfo);
            }
            catch (Exception)
            {
            }
            finally
            {
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await PopupNavigation.Instance.PopAllAsync(true);
                }
            }


        }

        /// <summary>
        /// Loads the logged-in customer and shows its user name, or an empty string when there is
        /// no user or no name.
        /// </summary>
        public async Task ShowCurrentUser()
        {
            customerService = new CustomerService();
            var user = await customerService.GetCurrentLoginCustomer();
            if (user != null && !string.IsNullOrEmpty(user.UserName))
                UserName = user.UserName;
            else
                UserName = string.Empty;
        }
    }
}
