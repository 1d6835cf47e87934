/*
 * Backs the order check page for an order the server has already created. The constructor takes
 * the returned ReturnInfo and order date, exposes the order number, date and free-shipping state,
 * and keeps both values for the completion page. OrderConfirm posts a confirm request and, on a
 * non-null reply, clears the local cart tables and pushes the completion page. BackAndCancelOrder
 * instead posts a delete request and pops back one page whatever the outcome. Both requests
 * identify the order by OrderNo alone.
 */
using System;
using System.Threading.Tasks;
using Brarinex.App.Model;
using Brarinex.App.Service;
using MvvmHelpers.Commands;
using Xamarin.Forms;

namespace Brarinex.App.ViewModels
{
    public class OrderInfoCheckViewModel : ViewModelBase
    {
        CustomerService customerService;

        public AsyncCommand BackAndCancelOrderCommand { get; set; }
        public AsyncCommand OrderConfirmCommand { get; set; }

        private bool isNeedToShowCost = false;
        public bool IsNeedToShowCost
        {
            get => isNeedToShowCost;
            set => SetProperty(ref isNeedToShowCost, value);
        }

        private string userName;
        public string UserName
        {
            get => userName;
            set => SetProperty(ref userName, value);
        }

        Model.ReturnInfo currentOrderNo;
        DateTime theDateOfOrder;

        /// <summary>
        /// orderNo is dereferenced without a null check, so a null ReturnInfo throws here. Cost
        /// starts as an empty string.
        /// </summary>
        public OrderInfoCheckViewModel(Model.ReturnInfo orderNo, DateTime date)
        {
            BackAndCancelOrderCommand = new AsyncCommand(BackAndCancelOrder);
            OrderConfirmCommand = new AsyncCommand(OrderConfirm);

            currentOrderNo = orderNo;
            theDateOfOrder = date;

            OrderNo = orderNo.DOCX_NOX;
            Date = date;
            Cost = "";

            // Only the first price entry is checked. A positive DIFFERENCE such as 50 gives
            // IsFreeShipping false. A DIFFERENCE of 0 or below, or a null or empty list, gives
            // true.
            if (orderNo.l_List_Total_Price != null && orderNo.l_List_Total_Price.Count > 0 &&
                orderNo.l_List_Total_Price[0].DIFFERENCE > 0)
            {
                IsFreeShipping = false;
            }
            else
            {
                IsFreeShipping = true;
            }

            // Copied as text from the reply rather than derived from DIFFERENCE.
            FreeShippingStatus = orderNo.FreeShippingStatus;
        }


        string orderNo;
        public string OrderNo
        {
            get => orderNo;
            set => SetProperty(ref orderNo, value);
        }

        DateTime date;
        public DateTime Date
        {
            get => date;
            set => SetProperty(ref date, value);
        }

        string cost; //訂單運費
        public string Cost
        {
            get => cost;
            set => SetProperty(ref cost, value);
        }

        /// <summary>
        /// 判斷是否免運費(與後台json的運費一致)
        /// </summary>
        bool isFreeShipping;
        public bool IsFreeShipping
        {
            get => isFreeShipping;
            set => SetProperty(ref isFreeShipping, value);
        }

        string freeShippingStatus;
        public string FreeShippingStatus
        {
            get => freeShippingStatus;
            set => SetProperty(ref freeShippingStatus, value);
        }


        /// <summary>
        /// Runs DeleteOrder, which posts the delete and always navigates back.
        /// </summary>
        async Task BackAndCancelOrder()
        {
            await DeleteOrder();
        }

        /// <summary>
        /// Only a non-null reply clears the cart and moves on; a null reply or a failure hides the
        /// loading indicator and keeps the user on this page.
        /// </summary>
        async Task OrderConfirm()
        {
            await ShowLoading();

            try
            {
                var requestData = new HistoryOrderInfo()
                {
                    DOCX_NOX = OrderNo
                };

                var response = await ApiService.PostApiAsyncObjectResponse<string>("api/Order/postConfirmOrder", requestData);

                // 假如沒有錯誤訊息的話，代表訂單成功
                if (response != null)
                {
                    // Step 1. 清空所有的購物車資料
                    // Step 2. 然後導到完成訂單的頁面
                    await ClearLocalAndGoCompletedPage();
                }
                else
                {
                    await HideLoading();
                }
            }
            catch (Exception ex)
            {
                await HideLoading();
                await Application.Current.MainPage.DisplayAlert("錯誤", ex.Message ?? "", "關閉");
            }
        }

        /// <summary>
        /// Detail rows are cleared before the main cart rows, and the indicator is hidden before
        /// the completion page is pushed.
        /// </summary>
        private async Task ClearLocalAndGoCompletedPage()
        {
            if (currentOrderNo != null)
            {
                var shoppingCartMainService = new ShoppingCartMainService();
                var shoppingCartDetailService = new ShoppingCartDetailService();
                await shoppingCartDetailService.Clear();
                await shoppingCartMainService.Clear();

                await HideLoading();

                // The completion page gets the ReturnInfo and date stored by the constructor, not
                // the confirm reply.
                await Application.Current.MainPage.Navigation.PushAsync(new OrderCompletePage(currentOrderNo, theDateOfOrder, false));
            }
            else
            {
                await HideLoading();
            }
        }

        /// <summary>
        /// 因為訂單在下訂時，有帶入購物車庫存的限制，所以當下單失敗要將後端訂單刪除
        /// </summary>
        /// <returns></returns>
        private async Task DeleteOrder()
        {
            // The reply is ignored. The finally pops back one page in every case, so the user
            // leaves this page even when the delete request failed.
            await ShowLoading();

            try
            {
                var requestData = new HistoryOrderInfo()
                {
                    DOCX_NOX = OrderNo
                };

                await ApiService.PostApiAsyncObjectResponse<string>("api/Order/postDeleteOrder", requestData);
            }
            catch (Exception ex)
            {
                await HideLoading();
                await Application.Current.MainPage.DisplayAlert("錯誤", ex.Message ?? "", "關閉");
            }
            finally
            {
                await HideLoading();
                // Back page
                await Application.Current.MainPage.Navigation.PopAsync();
            }
        }

        /// <summary>
        /// UserName becomes an empty string when no customer is logged in or the customer has no
        /// name.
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
