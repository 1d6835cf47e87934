/*
 * Backs an order-detail popup: the constructor copies header fields from the chosen history order
 * and sets the edit and cancel flags from its status code, and InitDetailData then fills
 * OrderDetailList from the server. CancelOrder posts a cancel request, closes every popup and
 * sends a message so the history list reloads. EditOrder asks the server to begin editing and, on
 * a non-null reply, swaps the top popup for an edit popup that gets the selected order and a copy
 * of the current detail lines. Both commands read SelectedOrder, so they depend on the constructor
 * having received a non-null order.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Brarinex.App.Model;
using Brarinex.App.Service;
using MvvmHelpers.Commands;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Brarinex.App.ViewModels
{
    public class OrderDetailViewModel : ViewModelBase
    {
        GetOrderResponse order;
        HistoryOrderItem selectedOrder;
        bool isOrderStatusCanceled;
        bool isOrderStatusCanEdit;
        string orderNo;
        string orderDate;
        string saleDate;
        string remark;

        public MvvmHelpers.ObservableRangeCollection<HistoryOrderDetailInfo> OrderDetailList { get; set; }
        public AsyncCommand CancelCommand { get; set; }
        public AsyncCommand EditCommand { get; set; }
        public AsyncCommand ClosePopupCommand { get; set; }

        public GetOrderResponse Order
        {
            get => order;
            set => SetProperty(ref order, value);
        }

        /// <summary>
        /// With a null orderItem, the header properties and SelectedOrder stay null and both status
        /// flags stay false.
        /// </summary>
        public OrderDetailViewModel(HistoryOrderItem orderItem)
        {
            CancelCommand = new AsyncCommand(CancelOrder);
            EditCommand = new AsyncCommand(EditOrder);
            ClosePopupCommand = new AsyncCommand(ClosePopup);

            this.OrderDetailList = new MvvmHelpers.ObservableRangeCollection<HistoryOrderDetailInfo>();

            if (orderItem != null)
            {
                this.OrderNo = orderItem.DOCX_NOX;
                this.OrderDate = orderItem.DOCX_DTE;
                this.SaleDate = orderItem.SALE_DTE;
                // String concatenation with a null DOCX_RMK yields just the label prefix, so
                // Remark is never null or empty.
                this.Remark = "備註:" + orderItem.DOCX_RMK;

                SelectedOrder = orderItem;
                // The status is upper-cased before comparing, so lower-case "x" and "p" match too.
                // A null or empty status falls to the else branch and leaves the order editable.
                // The two flags are always set as opposites.
                if (!string.IsNullOrEmpty(orderItem.DOCX_STS) &&
                    (orderItem.DOCX_STS.ToUpper().Equals("X") ||
                     orderItem.DOCX_STS.ToUpper().Equals("P") ||
                     orderItem.DOCX_STS.ToUpper().Equals("1")))
                {
                    IsOrderStatusCanEdit = false;
                    IsOrderStatusCanceled = true;
                }
                else
                {
                    IsOrderStatusCanEdit = true;
                    IsOrderStatusCanceled = false;
                }
            }
        }


        /// <summary>
        /// Pops all popups only when the stack is non-empty, so running the command with no popup
        /// open does nothing.
        /// </summary>
        async Task ClosePopup()
        {
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(true);
            }
        }

        public HistoryOrderItem SelectedOrder
        {
            get => selectedOrder;
            set => SetProperty(ref selectedOrder, value);
        }

        public bool IsOrderStatusCanceled
        {
            get => isOrderStatusCanceled;
            set => SetProperty(ref isOrderStatusCanceled, value);
        }

        public bool IsOrderStatusCanEdit
        {
            get => isOrderStatusCanEdit;
            set => SetProperty(ref isOrderStatusCanEdit, value);
        }

        /// <summary>
        /// Nothing is sent if the user declines the confirmation. Once it is accepted, the finally
        /// block runs whether the post succeeded or threw: it hides the indicator, closes all
        /// popups and sends UpdateHistoryOrderList either way. The ReturnInfo reply is not
        /// inspected.
        /// </summary>
        async Task CancelOrder()
        {
            var isAccept = await App.Current.MainPage.DisplayAlert("作廢訂單", "您確定要作廢本張訂單嗎？", "確定", "取消");
            if (isAccept)
            {
                await ShowLoading();
                try
                {
                    // SelectedOrder is dereferenced here. A null SelectedOrder throws and ends up
                    // in the catch below as an error alert.
                    HistoryOrderInfo requestData = new HistoryOrderInfo()
                    {
                        DOCX_NOX = SelectedOrder.DOCX_NOX
                    };

                    await ApiService.PostApiAsyncObjectResponse<ReturnInfo>("api/Order/postCancelOrder", requestData);
                }
                catch (Exception ex)
                {
                    await App.Current.MainPage.DisplayAlert("錯誤", $"{ex.Message}", "關閉");
                }
                finally
                {
                    await HideLoading();
                    if (PopupNavigation.Instance.PopupStack.Count > 0)
                    {
                        await PopupNavigation.Instance.PopAllAsync(true);
                    }

                    // 回到訂單歷史列表頁時，強制重新讀取該列表的資料
                    MessagingCenter.Send((App)Application.Current, "UpdateHistoryOrderList");
                }
            }
        }

        /// <summary>
        /// Asks the server to start an edit on this order. A non-null string reply is the only
        /// signal that editing may begin.
        /// </summary>
        async Task EditOrder()
        {
            await ShowLoading();
            try
            {
                HistoryOrderInfo requestData = new HistoryOrderInfo()
                {
                    DOCX_NOX = SelectedOrder.DOCX_NOX
                };

                var response = await ApiService.PostApiAsyncObjectResponse<string>("api/Order/postBeginEditOrder", requestData);

                if (response != null)
                {
                    await HideLoading();
                    var details = new List<HistoryOrderDetailInfo>();
                    // The list is copied so the edit popup holds its own list. The
                    // HistoryOrderDetailInfo objects inside are the same references.
                    details.AddRange(this.OrderDetailList);

                    // Only the topmost popup is removed before the edit popup is pushed, so any
                    // popups beneath it stay on the stack.
                    if (PopupNavigation.Instance.PopupStack.Count > 0)
                    {
                        await PopupNavigation.Instance.PopAsync(true);
                    }

                    await PopupNavigation.Instance.PushAsync(new OrderEditPopupPage(
                        SelectedOrder, details), true);
                }
                else
                {
                    // A null reply hides the indicator and closes the top popup without animation,
                    // and it shows no message.
                    await HideLoading();
                    if (PopupNavigation.Instance.PopupStack.Count > 0)
                    {
                        await PopupNavigation.Instance.PopAsync(false);
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the top popup closes before the exception text is shown.
                await HideLoading();
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await PopupNavigation.Instance.PopAsync(false);
                }

                await App.Current.MainPage.DisplayAlert("錯誤", $"{ex.Message}", "關閉");
            }
        }

        public string OrderNo
        {
            get => orderNo;
            set => SetProperty(ref orderNo, value);
        }

        public string OrderDate
        {
            get => orderDate;
            set => SetProperty(ref orderDate, value);
        }

        public string SaleDate
        {
            get => saleDate;
            set => SetProperty(ref saleDate, value);
        }

        public string Remark
        {
            get => remark;
            set => SetProperty(ref remark, value);
        }

        /// <summary>
        /// GetHistoryOrderDetailByDocxNox catches its own exceptions, so HideLoading still runs
        /// after a failed request.
        /// </summary>
        public async Task InitDetailData()
        {
            await ShowLoading();

            await GetHistoryOrderDetailByDocxNox();

            await HideLoading();
        }

        /// <summary>
        /// Lines are requested by OrderNo, so the constructor must have set it. IsBusy is reset in
        /// the outer finally even if showing the error alert throws.
        /// </summary>
        public async Task GetHistoryOrderDetailByDocxNox()
        {
            IsBusy = true;

            try
            {
                try
                {
                    GetHistoryOrderParam requestData = new GetHistoryOrderParam()
                    {
                        DOCX_NOX = this.OrderNo
                    };

                    var response = await ApiService.PostApiAsyncObjectResponse<IEnumerable<HistoryOrderDetailInfo>>("api/HistoryOrder/postHistoryOrderDetailByDocxNox", requestData);

                    if (response != null)
                    {
                        // The reply is cast to List, so any other IEnumerable type from the
                        // deserializer throws InvalidCastException, which the catch below reports.
                        var groups = (List<HistoryOrderDetailInfo>)response;

                        // Clearing first means a repeated call replaces the lines instead of
                        // appending to them. A null reply leaves the old lines in place.
                        this.OrderDetailList.Clear();
                        foreach (var info in groups)
                        {
                            // SALE_QTY arrives as text that may carry decimals. Parsing it as a
                            // double and casting truncates toward zero, so "3.00" becomes 3 and
                            // "2.7" becomes 2, and the line is rebuilt with the whole-number text
                            // "3" or "2". A non-numeric value throws and stops the loop, leaving
                            // only the lines added so far.
                            int count = (int)double.Parse(info.SALE_QTY);
                            this.OrderDetailList.Add(new HistoryOrderDetailInfo()
                            {
                                DOCX_NOX = info.DOCX_NOX,
                                PART_NOX = info.PART_NOX,
                                SALE_QTY = "" + count,
                                PRODUCT_NAME = info.PRODUCT_NAME,
                                UNIT_NAME = info.UNIT_NAME
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    await App.Current.MainPage.DisplayAlert("錯誤", $"{ex.Message}", "關閉");
                }
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
