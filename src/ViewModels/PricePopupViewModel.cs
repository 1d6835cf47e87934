/*
 * Backs a popup where the user enters the price to quote one product for a customer. The
 * constructor copies the product's number, name, unit and two cost figures into display strings.
 * It then starts a lookup that fills SendPrice from the local quote cart. SavePrice accepts the
 * entered price only if it is at least LowestPrice, stores it on the product and calls
 * AddQuoteCart with the customer and account. It then adds or updates the product's cart detail,
 * closes all popups and sends the QuotedPriceCartClosed message.
 */
using MvvmHelpers;
using MvvmHelpers.Commands;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Brarinex.App.Model;
using Brarinex.App.Service;
using System;
using System.Threading.Tasks;

namespace Brarinex.App.ViewModels
{
    public class PricePopupViewModel : ViewModelBase
    {
        /// <summary>
        /// Supplies the store and customer numbers for the cart header written by SavePrice. When
        /// it is null, those fields are sent as null.
        /// </summary>
        Customer SelectedCustomer;

        private QuoteProduct selectedProduct;
        public AsyncCommand SavePriceCommand { get; set; }

        public PricePopupViewModel(Customer customer, QuoteProduct product)
        {
            SavePriceCommand = new AsyncCommand(SavePrice);

            SelectedCustomer = customer;

            // With no product the fields stay empty, and SavePrice does nothing because it checks
            // SelectedProduct.
            if (product == null)
            {
                return;
            }

            SelectedProduct = product;
            ProductNo = SelectedProduct.ProductNo;
            ProductName = SelectedProduct.ProductName;
            ProductUnit = SelectedProduct.ProductUnit;
            // HeadUPCost becomes LowestPrice, the floor that SavePrice enforces; StorUPCost
            // becomes SuggestedPrice.
            LowestPrice = SelectedProduct.HeadUPCost.ToString();
            SuggestedPrice = SelectedProduct.StorUPCost.ToString();

            //判斷是否購物車有商品，如果有就抓出來顯示在輸入框
            CheckLocalDB();
        }

        /// <summary>
        /// Started from the constructor without being awaited, so SendPrice may be filled after the
        /// popup appears, and the constructor does not observe any exception. The detail is looked
        /// up only when a cart header exists.
        /// </summary>
        async Task CheckLocalDB()
        {
            QuoteCartMainService _QuoteCartMainService = new QuoteCartMainService();
            var cartMain = await _QuoteCartMainService.GetQuoteCartMain();
            if (cartMain != null)
            {
                QuoteCartDetailService _QuoteCartDetailService = new QuoteCartDetailService();
                var cartDetail = await _QuoteCartDetailService.GetDetail(SelectedProduct);
                if(cartDetail != null)
                {
                    SendPrice = cartDetail.SendPrice.ToString();
                }
            }
        }

        #region -- UI 屬性宣告 --
        private string imageSource;

        public QuoteProduct SelectedProduct
        {
            get => selectedProduct;
            set => SetProperty(ref selectedProduct, value);
        }

        private string productName;

        public string ImageSource
        {
            get => imageSource;
            set => SetProperty(ref imageSource, value);
        }

        public string ProductName
        {
            get => productName;
            set => SetProperty(ref productName, value);
        }

        private string productUnit;

        public string ProductUnit
        {
            get => productUnit;
            set => SetProperty(ref productUnit, value);
        }

        private string productNo;

        public string ProductNo
        {
            get => productNo;
            set => SetProperty(ref productNo, value);
        }

        private string lowestPrice;

        public string LowestPrice
        {
            get => lowestPrice;
            set => SetProperty(ref lowestPrice, value);
        }

        private string suggestedPrice;

        public string SuggestedPrice
        {
            get => suggestedPrice;
            set => SetProperty(ref suggestedPrice, value);
        }

        private string sendPrice;

        public string SendPrice
        {
            get => sendPrice;
            set => SetProperty(ref sendPrice, value);
        }
        #endregion

        private async Task SavePrice()
        {
            bool isPriceSetCompleted = false;
            try
            {
                //更新選定的商品售價
                if (!string.IsNullOrEmpty(SendPrice) && SelectedProduct != null)
                {
                    // Both values are parsed with the current culture. If either fails, the method
                    // returns without a message and the popup stays open.
                    bool isSendParsed = Double.TryParse(SendPrice, out double send);
                    bool isLowestParsed = Double.TryParse(LowestPrice, out double lowest);

                    if (!isSendParsed || !isLowestParsed)
                    {
                        return;
                    }

                    // Example: with a lowest price of 100, entering 90 resets the entry to 100 and
                    // returns, so the user must save again. Entering 100 or more is accepted.
                    if (send >= lowest)
                    {
                        isPriceSetCompleted = true;
                        // Set before the cart is saved; a cart write that throws clears the flag
                        // again, so the popup stays open and no change event fires.
                        SelectedProduct.SendPrice = SendPrice;
                    }
                    else
                    {
                        SendPrice = LowestPrice;
                        return;
                    }

                    //報表查看有違反UNIQUE限制，所以抓AddQuoteCart的資料來填，畢竟這只是暫時存一下明細，而且Model又直接帶進CustomerInfo很爽
                    QuoteCart quoteCart = new QuoteCart()
                    {
                        StoreNo = SelectedCustomer?.SORT_NO,
                        CustomerNo = SelectedCustomer?.CUST_NOX,
                        Account = CurrentCustomer?.Account,
                    };

                    QuoteCartMainService _QuoteCartMainService = new QuoteCartMainService();
                    await _QuoteCartMainService.AddQuoteCart(quoteCart);

                    QuoteCartDetailService _QuoteCartDetailService = new QuoteCartDetailService();
                    // The existing-detail check means a product already in the cart is updated
                    // instead of added a second time.
                    var check = await _QuoteCartDetailService.GetDetail(SelectedProduct);
                    if (check == null)
                    {
                        await _QuoteCartDetailService.AddDetail(SelectedProduct);
                    }
                    else
                    {
                        await _QuoteCartDetailService.UpdateDetail(SelectedProduct);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                isPriceSetCompleted = false;
                await Application.Current.MainPage.DisplayAlert("錯誤", ex.Message ?? "", "關閉");
            }
            finally
            {
                // Only an accepted and stored price closes the popups. The message is sent with
                // the App instance as sender, so subscribers must register for App and this
                // message name.
                if (isPriceSetCompleted)
                {
                    if (PopupNavigation.Instance.PopupStack.Count > 0)
                    {
                        await PopupNavigation.Instance.PopAllAsync();
                    }

                    //Post一個事件過去訂閱的地方，通知QuoteProductCartViewModel更新Product資訊
                    MessagingCenter.Send<App>((App)Application.Current, "QuotedPriceCartClosed");
                }
            }
        }
    }
}
