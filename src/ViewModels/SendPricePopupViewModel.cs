/*
 * Runs the quote cart popup. GetListFromLocalDB loads the items held in the local cart into
 * Products and sets the cart messages. RemoveFromCartCommand deletes one item and reloads the
 * list, and GoSendFinishCommand checks each item's price and posts them all as one quote. A
 * successful send closes every popup and opens the finish page with the server's reply. Closing
 * through ClosePopup also broadcasts QuotedPriceCartClosed, and IsBusy keeps two sends from
 * overlapping.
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
using System.Collections.Specialized;
using Command = MvvmHelpers.Commands.Command;

namespace Brarinex.App.ViewModels
{
    /// <summary>
    /// 查詢報價商品 VM
    /// </summary>
    public class SendPricePopupViewModel : ViewModelBase
    {
        private Customer selectedCustomer;
        /// <summary>
        /// 客戶資料
        /// </summary>
        public Customer SelectedCustomer
        {
            get { return selectedCustomer; }
            set { SetProperty(ref selectedCustomer, value); }
        }

        /// <summary>
        /// 商品清單
        /// </summary>
        public ObservableRangeCollection<QuoteProduct> Products { get; set; }

        /// <summary>
        /// 確認&送出 Command
        /// </summary>
        public Command GoSendFinishCommand { get; set; }
        /// <summary>
        /// 確認訂單&關閉Popup畫面
        /// </summary>
        public Command SendMsgAndPopupCloseCommand { get; set; }

        private string cartMessage;
        /// <summary>
        /// 訊息
        /// </summary>
        public string CartMessage
        {
            get { return cartMessage; }
            set { SetProperty(ref cartMessage, value); }
        }
        
        /// <summary>
        /// 刪除購物車品項
        /// </summary>
        public AsyncCommand<QuoteProduct> RemoveFromCartCommand { get; set; }

        private int itemCount;
        /// <summary>
        /// 購物車件數
        /// </summary>
        public int ItemCount
        {
            get { return itemCount; }
            set { SetProperty(ref itemCount, value); }
        }



        /// <summary>
        /// Holds text such as 共 3 品項 for a non-empty cart and is empty when the cart has nothing.
        /// </summary>
        private string displayItemCount;
        /// <summary>
        /// 購物車項目數的顯示內容
        /// </summary>
        public string DisplayItemCount
        {
            get { return displayItemCount; }
            set { SetProperty(ref displayItemCount, value); }
        }

        public SendPricePopupViewModel(Customer customer)
        {

            GoSendFinishCommand = new Command(GoSendFinish);
            SendMsgAndPopupCloseCommand = new Command(ClosePopup);

            #region 購物車相關comment

            RemoveFromCartCommand = new AsyncCommand<QuoteProduct>(RemoveItemFromCart);

            #endregion

            Products = new ObservableRangeCollection<QuoteProduct>();
            SelectedCustomer = customer;
        }

        /// <summary>
        /// 空集合時(購物車內無品項時)，需要呼叫的Function
        /// </summary>
        private void SetEmptyMessage()
        {
            CartMessage = "報價清單目前是空的。請加入所需的品項。";
            DisplayItemCount = string.Empty;
        }

        /// <summary>
        /// 意外關閉Popup&送出訂單後關閉Popup
        /// </summary>
        private async void ClosePopup()
        {
            // Popups are popped only when one is open, but QuotedPriceCartClosed is sent either
            // way with the App as sender, so subscribers hear of every close.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAllAsync(true);
            }
            MessagingCenter.Send((App)Application.Current, "QuotedPriceCartClosed");
        }

        /// <summary>
        /// 按下送出&確認按鈕
        /// </summary>
        private async void GoSendFinish()
        {
            // An empty cart stops here with a reminder, before any loading indicator or request.
            if(Products == null || (Products != null && Products.Count < 1))
            {
                await Application.Current.MainPage.DisplayAlert("提醒", "請先加入商品", "確定");
                return;
            }
            // SendPrice returns the server reply on success and an empty string on any failure.
            // Only a successful send closes the popups and opens SendFinishPage, which receives
            // the whole reply text.
            string quotationNo = await SendPrice();
            if (!string.IsNullOrEmpty(quotationNo))
            {
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await PopupNavigation.Instance.PopAllAsync(true);
                }
                await Application.Current.MainPage.Navigation.PushAsync(new SendFinishPage(quotationNo));
            }
        }

        #region 購物車Function

        /// <summary>
        /// 刪除購物車品項
        /// </summary>
        /// <returns>Task</returns>
        private async Task RemoveItemFromCart(QuoteProduct product)
        {
            // A removal needs an existing cart header. After the detail is deleted, the list is
            // reloaded so that Products, ItemCount and the messages match the local cart.
            if (product != null)
            {
                var db = await GetLocalDB();
                if(db != null)
                {
                    var cartService = new QuoteCartDetailService();
                    await cartService.RemoveDetail(product);
                    await GetListFromLocalDB();
                }
            }
        }

        /// <summary>
        /// 初始化購物車
        /// </summary>
        /// <returns>Task</returns>
        public async Task GetListFromLocalDB()
        {
            // Without a cart header nothing changes, not even Products. Otherwise the list is
            // rebuilt from the cart details; for example, 3 details give 請確認品項與數量 and 共 3 品項.
            var db = await GetLocalDB();
            if (db != null)
            {
                Products.Clear();
                var cartService = new QuoteCartDetailService();
                var ord = await cartService.GetAllDetail();
                if (ord != null)
                {
                    ItemCount = ord.Count;
                    if (ItemCount > 0)
                    {
                        CartMessage = "請確認品項與數量";
                        DisplayItemCount = $"共 {ItemCount} 品項";
                        // AddRange with the Add action raises a single collection-changed event
                        // for the whole batch.
                        Products.AddRange(ord, NotifyCollectionChangedAction.Add);
                    }
                    else
                    {
                        SetEmptyMessage();
                    }
                }
                else
                {
                    SetEmptyMessage();
                }
            }
        }

        /// <summary>
        /// 取聯次Local Quote DB 資料庫
        /// </summary>
        /// <returns>QuoteCart</returns>
        private async Task<QuoteCart> GetLocalDB()
        {
            var db = new QuoteCartMainService();
            return await db.GetQuoteCartMain();
        }
        #endregion

        #region Send Price
        /// <summary>
        /// 送出報價
        /// </summary>
        /// <returns>Task</returns>
        private async Task<string> SendPrice()
        {
            // The indicator stays up through validation and the post. HideLoading still runs,
            // because SendQuoteProductOrder returns instead of throwing.
            await ShowLoading();
            var result = await SendQuoteProductOrder();
            await HideLoading();
            return result;
        }

        /// <summary>
        /// 報價
        /// </summary>
        /// <returns></returns>
        private async Task<string> SendQuoteProductOrder()
        {
            // A second send while one is running returns empty at once. The finally block clears
            // IsBusy on every exit, including the early returns inside the loop.
            if (IsBusy) { return string.Empty; }

            IsBusy = true;
            try
            {
                var listRequest = new List<SendQuoteRequest>();

                foreach (var item in Products)
                {
                    
                    try
                    {
                        // Both the quoted price and HeadUPCost, used as the minimum sale price,
                        // must parse as numbers. With HeadUPCost "120", a SendPrice of "100" shows
                        // the below-minimum alert, while "120" is accepted because only a strictly
                        // lower price is refused. One failing item cancels the whole send. A
                        // SendPrice that does not parse, such as the empty string EditPrice starts
                        // with, cancels it with no alert.
                        var itemSendPrice = 0.0;
                        var isSendPriceParseSuccess = double.TryParse(item.SendPrice, out itemSendPrice);
                        var minSalePrice = 0.0;
                        var isMinSalePriceParseSuccess = double.TryParse(item.HeadUPCost, out minSalePrice);
                        if(isSendPriceParseSuccess && isMinSalePriceParseSuccess)
                        {
                            if (itemSendPrice < minSalePrice)
                            {
                                await Application.Current.MainPage.DisplayAlert("提醒", item.ProductName + " 報價低於最低售價", "確定");
                                return string.Empty;
                            }
                        }else
                        {
                            return string.Empty;
                        }
                        
                        // One request row is built per item, each with the same user and customer
                        // keys. UPCX_AMT carries the SendPrice text as typed, not the parsed
                        // number.
                        var request = new SendQuoteRequest()
                        {
                            USER_GUID = CurrentUser?.USER_GUID,
                            CUST_ID = SelectedCustomer?.CUST_ID,
                            STOR_CDX = SelectedCustomer?.STOR_CDX,
                            DOCX_TYP = SelectedCustomer?.DOCX_TYP,
                            DOCX_NOX = SelectedCustomer?.DOCX_NOX,
                            PART_NOX = item.ProductNo,
                            PRODUCT_NAME = item.ProductName,
                            UPCX_AMT = item.SendPrice
                        };
                        listRequest.Add(request);
                    }
                    catch (Exception)
                    {
                        return string.Empty;
                    }
                    
                }

                // All rows go out in one post. A reply containing 報價成功 is passed back unchanged,
                // any other reply is shown to the user, and a null reply fails with no message.
                var result = await ApiService.PostApiAsyncObjectResponse<string>("api/Quote/postQuoteProductOrder", listRequest);

                if (result != null)
                {
                    if (result.Contains("報價成功"))
                    {
                        return result;
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("報價失敗", result ?? "", "確定");
                        return string.Empty;
                    }
                }
                else
                {
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("錯誤", ex.Message ?? "", "關閉");
                return string.Empty;
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion
    }
}
