/*
 * Lists products for quoting to the selected customer, fetched page by page from the quote API and
 * narrowed by keyword. KeywordSearchAction and LoadMoreProducts both run GetProducts, which shows
 * the loading indicator, calls GetQuoteProduct and maps the reply into Products through
 * UpdateProductList. PageIndex, LastKeyword and IsNoDataToLoad are the paging state these methods
 * share. EditPrice opens a price popup for one product, ShowPricePopup opens the quote cart, and
 * UpdateCartCount refreshes the cart button label from the local cart services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Brarinex.App.Model;
using Brarinex.App.Service;
using MvvmHelpers;
using MvvmHelpers.Commands;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Command = MvvmHelpers.Commands.Command;

namespace Brarinex.App.ViewModels
{
    /// <summary>
    /// 查詢報價商品 VM
    /// </summary>
    public class QuotedPriceProductViewModel : ViewModelBase
    {
        private Customer selectedCustomer;
        public Customer SelectedCustomer
        {
            get { return selectedCustomer; }
            set { SetProperty(ref selectedCustomer, value); }
        }
        /// <summary>
        /// Keyword sent to the API. It changes only when a non-empty search runs, so
        /// LoadMoreProducts keeps using the last searched term even if the KeywordSearch text is
        /// edited afterwards.
        /// </summary>
        private string LastKeyword = string.Empty;
        /// <summary>
        /// Set when a page comes back null or empty, and LoadMoreProducts does nothing while it is
        /// true. Only the constructor and KeywordSearchAction set it back to false.
        /// </summary>
        private bool IsNoDataToLoad;

        /// <summary>
        /// 商品清單
        /// </summary>
        public ObservableRangeCollection<Product> Products { get; set; }

        /// <summary>
        /// 修改報價command
        /// </summary>
        public AsyncCommand<Product> EditPriceCommand { get; set; }

        /// <summary>
        /// 展示購物車command
        /// </summary>
        public Command ShowPricePopupCommand { get; set; }

        /// <summary>
        /// 查看圖片Command
        /// </summary>
        public Command ShowImageCommand { get; set; }

        /// <summary>
        /// 瀏覽更多商品
        /// </summary>
        public AsyncCommand LoadMoreProductCommand { get; set; }

        /// <summary>
        /// 關鍵字搜尋
        /// </summary>
        public AsyncCommand KeywordSearchCommand { get; set; }

        /// <summary>
        /// Zero-based page number sent as PAGEINDEX. At 0 the list is rebuilt; any higher value
        /// appends to it.
        /// </summary>
        private int pageIndex;
        /// <summary>
        /// Page Index
        /// </summary>
        public int PageIndex
        {
            get { return pageIndex; }
            set { SetProperty(ref pageIndex, value); }
        }
        private string keywordSearch;
        /// <summary>
        /// 搜尋的關鍵字
        /// </summary>
        public string KeywordSearch
        {
            get { return keywordSearch; }
            set { SetProperty(ref keywordSearch, value); }
        }

        private string sendPriceCartItemCount;
        /// <summary>
        /// 購物車顯示
        /// </summary>
        public string SendPriceCartItemCount
        {
            get { return sendPriceCartItemCount; }
            set { SetProperty(ref sendPriceCartItemCount, value); }
        }

        public QuotedPriceProductViewModel (Customer customer)
        {
            SelectedCustomer = customer;
            EditPriceCommand = new AsyncCommand<Product>(EditPrice);
            ShowPricePopupCommand = new Command(ShowPricePopup);
            ShowImageCommand = new Command(ShowImage);
            LoadMoreProductCommand = new AsyncCommand(LoadMoreProducts);
            KeywordSearchCommand = new AsyncCommand(KeywordSearchAction);
            // The cart label starts without a count, and UpdateCartCount later replaces it with
            // the bracketed count.
            SendPriceCartItemCount = "送出報價";

            Products = new ObservableRangeCollection<Product>();
            IsNoDataToLoad = false;
            PageIndex = 0;
        }

        /// <summary>
        /// 關鍵字搜尋
        /// </summary>
        /// <returns></returns>
        private async Task KeywordSearchAction()
        {
            // An empty or null keyword leaves the list, LastKeyword and paging untouched.
            if (!string.IsNullOrEmpty(KeywordSearch))
            {
                if (!LastKeyword.Equals(KeywordSearch)) { LastKeyword = KeywordSearch; }
                // A new search restarts paging by clearing the end-of-data flag and going back to
                // page 0. IsBusy stays set during the fetch, so LoadMoreProducts returns at once
                // instead of starting a second request.
                IsNoDataToLoad = false;
                IsBusy = true;
                PageIndex = 0;
                Products.Clear();
                await GetProducts();
                IsBusy = false;
            }
        }

        /// <summary>
        /// 修改報價
        /// </summary>
        /// <param name="product"></param>
        /// <returns>Task</returns>
        private async Task EditPrice(Product product)
        {
            if (product != null)
            {
                // Copies the list item into a QuoteProduct for the price popup. SendPrice starts
                // as an empty string, and SendPricePopupViewModel stops a send when any cart
                // item's SendPrice does not parse as a number.
                var quoteProduct = new QuoteProduct
                {
                    ProductNo = product.ProductNo,
                    ProductName = product.ProductName,
                    ProductUnit = product.ProductUnit,
                    Unit = product.Unit,
                    Description = product.Description,
                    KnowName = product.KnowName,
                    ApprCost = product.ApprCost,
                    StorUPCost = product.StorUPCost,
                    HeadUPCost = product.HeadUPCost,
                    SortNo = product.SortNo,
                    Image = product.Image,
                    Count = product.Count,
                    IsFavorite = product.IsFavorite,
                    IsAddToShoppingCart = product.IsAddToShoppingCart,
                    Category = product.Category,
                    IsShowPic = product.IsShowPic,
                    SendPrice = ""
                };
                await PopupNavigation.Instance.PushAsync(new PricePopupPage(SelectedCustomer, quoteProduct));
            }
        }

        /// <summary>
        /// 開啟購物車
        /// </summary>
        private async void ShowPricePopup()
        {
            await PopupNavigation.Instance.PushAsync(new SendPricePopupPage(SelectedCustomer));
        }

        /// <summary>
        /// 查看圖片
        /// </summary>
        private async void ShowImage()
        {
            await PopupNavigation.Instance.PushAsync(new ImagePopupPage());
        }

        /// <summary>
        /// 更新購物車
        /// </summary>
        /// <returns></returns>
        public async Task UpdateCartCount()
        {
            // Cart details are counted only when a cart header exists. For example, a header with
            // 3 details gives 送出報價(3); with no header the label is 送出報價(0) and the details are not
            // read.
            var db = new QuoteCartMainService();
            var cartMain = await db.GetQuoteCartMain();
            if (cartMain == null) { SendPriceCartItemCount = "送出報價(0)"; return; }
            var cartService = new QuoteCartDetailService();
            var products = await cartService.GetAllDetail();
            if (products != null)
            {
                SendPriceCartItemCount = "送出報價(" + products.Count.ToString() + ")";
            } else
            {
                SendPriceCartItemCount = "送出報價(0)";
            }

        }

        #region Get Quote Products
        /// <summary>
        /// 取得客戶報價商品
        /// </summary>
        /// <returns>Detail</returns>
        private async Task<IEnumerable<ProductListInfo>> GetQuoteProduct()
        {
            // Without a customer there are no store, document or customer keys to query with, so
            // the user is told to go back and null is returned.
            if (SelectedCustomer == null)
            {
                await Application.Current.MainPage.DisplayAlert("發生錯誤", "請返回重新選取!", "關閉");
                return null;
            }
            try
            {
                // The request is keyed by the customer's document fields, LastKeyword (empty when
                // no search has run) and the page number as text.
                var apiRequest = new GetProductModelRequest()
                {
                    STOR_CDX = SelectedCustomer.STOR_CDX,
                    DOCX_TYP = SelectedCustomer.DOCX_TYP,
                    CUST_NOX = SelectedCustomer.CUST_NOX,
                    DOCX_NOX = SelectedCustomer.DOCX_NOX,
                    KEYWORD = string.IsNullOrEmpty(LastKeyword) ? "" : LastKeyword,
                    PAGEINDEX = PageIndex.ToString()
                };

                // Page 0 starts a fresh list, so old rows do not stay on screen while the new
                // result loads.
                if (PageIndex == 0) { Products.Clear(); }

                var result = await  ApiService.PostApiAsyncObjectResponse<IEnumerable<ProductListInfo>>("api/Quote/postQuoteProduct", apiRequest);

                // A non-empty result is returned as a page; null or an empty list ends paging.
                if (result != null && result.Any())
                {
                    return result;
                }
                else
                {
                    // No further rows mark the end of the data, so LoadMoreProducts stops asking
                    // for further pages.
                    IsNoDataToLoad = true;
                    return null;
                }

            }
            catch (Exception ex)
            {
                // A failed call shows the exception message and returns null. IsNoDataToLoad is
                // left as it was, so a later LoadMoreProducts asks for the next page.
                await Application.Current.MainPage.DisplayAlert("錯誤", ex.Message ?? "", "關閉");
                return null;
            }
        }


        /// <summary>
        /// 將api回傳資料存到List裏
        /// </summary>
        /// <param name="response"></param>
        private void UpdateProductList(IEnumerable<ProductListInfo> response)
        {
            // Page 0 replaces the list and any other page appends to it. A null response leaves an
            // appended list unchanged.
            if (PageIndex == 0)
            {
                Products.Clear();
            }

            if (response == null) { return; }

            foreach (var item in response)
            {
                // Both unit fields come from UNIT_NAME and Description repeats the product name. A
                // missing IMG_URL falls back to FoodNoPic.jpg, and any CATEGORY_ID marks the
                // product as a favorite.
                Products.Add(new Product
                {
                    ProductNo = item.PART_NOX,
                    ProductName = item.PRODUCT_NAME,
                    ProductUnit = item.UNIT_NAME,
                    Unit = item.UNIT_NAME,
                    Description = item.PRODUCT_NAME,
                    ApprCost = item.APPR_CST,
                    StorUPCost = item.STOR_UPC,
                    HeadUPCost = item.HEAD_UPC,
                    SortNo = item.SORT_NO,
                    Image = string.IsNullOrEmpty(item.IMG_URL) ? "FoodNoPic.jpg" : item.IMG_URL,
                    Count = item.SALE_QTY,
                    IsFavorite = !string.IsNullOrEmpty(item.CATEGORY_ID),
                    IsAddToShoppingCart =  false,
                    IsShowPic = item.SHOW_PIC,
                    Category = item.CATEGORY_ID
                });
            }
        }
        #endregion

        /// <summary>
        /// 瀏覽更多商品
        /// </summary>
        private async Task LoadMoreProducts()
        {
            // For example, after pages 0 to 2 load, this call makes PageIndex 3. If page 3 returns
            // nothing, IsNoDataToLoad is set and later calls stop here until a new search resets
            // it.
            if (IsNoDataToLoad || IsBusy) { return; }

            IsBusy = true;

            PageIndex++;
            await GetProducts();

            IsBusy = false;
        }
        /// <summary>
        /// 取得商品清單
        /// </summary>
        /// <returns>Task</returns>
        public async Task GetProducts()
        {
            // The indicator covers both the fetch and the list update. GetQuoteProduct catches its
            // own errors, so HideLoading is reached on those paths.
            await ShowLoading();

            var result = await GetQuoteProduct();

            UpdateProductList(result);

            await HideLoading();
        }
    }
}
