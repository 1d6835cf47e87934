/*
 * Drives the order edit popup. The constructor turns the detail lines handed over by
 * OrderDetailViewModel.EditOrder into editable items with integer quantities, and the item
 * commands keep quantities within 1 to 999 or remove lines, updating CurrentItemCount after each
 * removal. UpdateOrder rebuilds the header and renumbered lines into an OrderModel, sets
 * IsOrderUpdate, closes the top popup and pushes OrderInfoPage with that model. Closing through
 * PopupClose checks IsOrderUpdate: if no update was started, it posts a cancel-edit request for
 * the order and closes every popup.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Brarinex.App.Model;
using Brarinex.App.Service;
using MvvmHelpers;
using MvvmHelpers.Commands;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Brarinex.App.ViewModels
{
    public class OrderEditViewModel : ViewModelBase
    {
        CustomerService customerService;

        #region Attributes

        int currentItemCount;
        HistoryOrderItem selectedOrder;
        /// <summary>
        /// Set once UpdateOrder passes its checks and never reset in this class. While it is false,
        /// closing the popup cancels the server-side edit.
        /// </summary>
        bool isOrderUpdate;
        string userName;

        #endregion

        #region Properties
        public AsyncCommand UpdateOrderCommand { get; set; }
        public AsyncCommand PopupCloseCommand { get; set; }
        public MvvmHelpers.Commands.Command<HistoryOrderDetailItem> IncreaseCountCommand { get; set; }
        public MvvmHelpers.Commands.Command<HistoryOrderDetailItem> DecreaseCountCommand { get; set; }
        public MvvmHelpers.Commands.Command<HistoryOrderDetailItem> DeleteItemCommand { get; set; }

        public ObservableRangeCollection<HistoryOrderDetailItem> OrderDetailList { get; set; }

        public int CurrentItemCount
        {
            get => currentItemCount;
            set => SetProperty(ref currentItemCount, value);
        }

        public HistoryOrderItem SelectedOrder
        {
            get => selectedOrder;
            set => SetProperty(ref selectedOrder, value);
        }

        public bool IsOrderUpdate
        {
            get => isOrderUpdate;
            set => SetProperty(ref isOrderUpdate, value);
        }

        public string UserName
        {
            get => userName;
            set => SetProperty(ref userName, value);
        }
        #endregion

        /// <summary>
        /// The commands are created before the null check, so they exist even when the early return
        /// leaves OrderDetailList null. Every method that touches the list checks for that null,
        /// and CurrentItemCount then stays 0.
        /// </summary>
        public OrderEditViewModel(HistoryOrderItem orderItem, List<HistoryOrderDetailInfo> details)
        {
            IncreaseCountCommand = new MvvmHelpers.Commands.Command<HistoryOrderDetailItem>(item => IncreaseCount(item));
            DecreaseCountCommand = new MvvmHelpers.Commands.Command<HistoryOrderDetailItem>(item => DecreaseCount(item));
            DeleteItemCommand = new MvvmHelpers.Commands.Command<HistoryOrderDetailItem>(item => DeleteItem(item));
            UpdateOrderCommand = new AsyncCommand(UpdateOrder);
            PopupCloseCommand = new AsyncCommand(PopupClose);

            if (orderItem == null || details == null) return;
            SelectedOrder = orderItem;
            this.OrderDetailList = new MvvmHelpers.ObservableRangeCollection<HistoryOrderDetailItem>();
            foreach (var detail in details)
            {
                this.OrderDetailList.Add(new HistoryOrderDetailItem()
                {
                    DOCX_NOX = detail.DOCX_NOX,
                    PART_NOX = detail.PART_NOX,
                    SALE_QTY = Convert.ToInt32(detail.SALE_QTY),
                    PRODUCT_NAME = detail.PRODUCT_NAME,
                    UNIT_NAME = detail.UNIT_NAME
                });
            }
            UpdateItemCount();
        }

        void UpdateItemCount()
        {
            if (OrderDetailList != null)
            {
                CurrentItemCount = OrderDetailList.Count;
            }
            else
            {
                CurrentItemCount = 0;
            }
        }

        /// <summary>
        /// Removal uses the collection's default equality. An item not in the list changes nothing
        /// apart from the count being read again.
        /// </summary>
        void DeleteItem(HistoryOrderDetailItem item)
        {
            if (item == null || OrderDetailList == null) return;
            OrderDetailList.Remove(item);
            UpdateItemCount();
        }

        /// <summary>
        /// Keeps the quantity at least 1: 3 becomes 2 and 1 stays 1. A value below 1, such as 0, is
        /// raised to 1 instead of lowered. Removing a line is done through DeleteItem.
        /// </summary>
        void DecreaseCount(HistoryOrderDetailItem item)
        {
            if (item == null) return;
            if (item.SALE_QTY > 1)
            {
                item.SALE_QTY -= 1;
            }
            else if (item.SALE_QTY < 1)
            {
                item.SALE_QTY = 1;
            }
        }

        /// <summary>
        /// Caps the quantity at 999: 998 becomes 999 and 999 stays. Anything above 999 is pulled
        /// back to 999.
        /// </summary>
        void IncreaseCount(HistoryOrderDetailItem item)
        {
            if (item == null) return;
            if (item.SALE_QTY < 999)
            {
                item.SALE_QTY += 1;
            }
            else if (item.SALE_QTY > 999)
            {
                item.SALE_QTY = 999;
            }
        }

        /// <summary>
        /// Nothing is posted here. The built OrderModel goes to OrderInfoPage.
        /// </summary>
        async Task UpdateOrder()
        {
            if (SelectedOrder == null || OrderDetailList == null)
                return;

            // An empty list is refused with an alert that points the user to the cancel action on
            // the order detail view.
            if (OrderDetailList.Count < 1)
            {
                await App.Current.MainPage.DisplayAlert("錯誤", $"不得將所有品項全部刪除\n如欲取消訂單請回到訂單明細點擊[取消訂單]", "關閉");
                return;
            }

            // Set before navigating, so closing the popup afterwards does not cancel the edit.
            IsOrderUpdate = true;
            List<CTB_APP_SSWOD> sswod = new List<CTB_APP_SSWOD>();

            // Item numbers are regenerated from 1 in the current list order. After the second of
            // three lines is deleted, the remaining two are sent as items 1 and 2.
            for (int i = 0; i < OrderDetailList.Count; i++)
            {
                sswod.Add(new CTB_APP_SSWOD()
                {
                    DOCX_NOX = OrderDetailList[i].DOCX_NOX,
                    ITEM_XXX = "" + (i + 1),
                    PART_NOX = OrderDetailList[i].PART_NOX,
                    SALE_QTY = "" + OrderDetailList[i].SALE_QTY
                });
            }

            // Both dates have their slashes stripped, so a slash-separated date is sent as its
            // digits only. A null date stays null through the ?. chain.
            OrderModel requestData = new OrderModel()
            {
                DOCX_NOX = SelectedOrder?.DOCX_NOX,
                DOCX_DTE = SelectedOrder?.DOCX_DTE?.Replace("/", ""),
                STOR_CDX = SelectedOrder?.STOR_CDX,
                ORDX_SRC = SelectedOrder?.ORDX_SRC,
                ORDX_CST = SelectedOrder?.ORDX_CST,
                CUST_NOX = SelectedOrder?.CUST_NOX,
                DOCX_STS = SelectedOrder?.DOCX_STS,
                DOCX_RMK = SelectedOrder?.DOCX_RMK,
                SALE_DTE = SelectedOrder?.SALE_DTE?.Replace("/", ""),
                VERSION = Cores.Constants.AppVersion,
                l_List_CTB_APP_SSWOD = sswod
            };
            UpdateItemCount();

            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAsync(true);
            }

            // To the OrderInfoPage
            await Application.Current.MainPage.Navigation.PushAsync(new OrderInfoPage(requestData));
        }

        /// <summary>
        /// CheckIsOrderUpdate may already have closed all popups through CancelEdit. In that case
        /// the stack check below finds nothing to pop.
        /// </summary>
        public async Task PopupClose()
        {
            await CheckIsOrderUpdate();

            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAsync(true);
            }
        }

        public async Task CheckIsOrderUpdate()
        {
            if (!IsOrderUpdate)
            {
                await ShowLoading();
                await CancelEdit();
                await HideLoading();
            }
        }

        /// <summary>
        /// Any reply is ignored, and a failure only shows an alert. The finally closes every popup
        /// whether the request succeeded, failed or was skipped.
        /// </summary>
        public async Task CancelEdit()
        {
            try
            {
                // Without an order no edit was begun, so there is nothing to cancel; the popups
                // still close below.
                if (SelectedOrder == null)
                    return;

                HistoryOrderInfo requestData = new HistoryOrderInfo()
                {
                    DOCX_NOX = SelectedOrder.DOCX_NOX
                };

                await ApiService.PostApiAsyncObjectResponse<string>("api/Order/postCancelEditOrder", requestData);
            }
            catch (Exception ex)
            {
                await App.Current.MainPage.DisplayAlert("錯誤", $"{ex.Message}", "關閉");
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
        /// Creates a new CustomerService on each call. UserName becomes empty instead of null when
        /// there is no logged-in customer or no name.
        /// </summary>
        public async Task ShowCurrentUser()
        {
            customerService = new CustomerService();

            var currentCustomer = await customerService.GetCurrentLoginCustomer();

            if (currentCustomer != null && !string.IsNullOrEmpty(currentCustomer.UserName))
            {
                UserName = currentCustomer.UserName;
            }
            else
            {
                UserName = string.Empty;
            }
        }
    }
}
