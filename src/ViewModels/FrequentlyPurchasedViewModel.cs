/*
 * Loads a customer's frequently purchased products in pages and shows them in the inherited
 * Products list. The list can be filtered by keyword and category, refreshed, or extended one page
 * at a time. Every fetch goes through GetCommonProductListByStorCdxAndCustNox, which builds its
 * request from the current keyword, category and CurrentPageIndex, and clears the list when the
 * index is 0. UpdateCommonProductList then appends the rows, and CheckProductStatus runs after
 * that. The IsBusy flag keeps the command handlers from overlapping. InitPageData must run first,
 * because it loads the categories and ends the init phase in which category changes trigger no
 * query.
 */
using Brarinex.App.Model;
using Brarinex.App.Service;
using MvvmHelpers;
using MvvmHelpers.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;
using Command = MvvmHelpers.Commands.Command;

namespace Brarinex.App.ViewModels
{
    public class FrequentlyPurchasedViewModel : ProductViewModel
    {
        /// <summary>
        /// Starts true so that setting SelectedCategory before InitPageData has finished does not
        /// start a product query.
        /// </summary>
        private bool IsPageInit = true;
        /// <summary>
        /// Set once a fetch returns null. While true, load-more requests are ignored.
        /// </summary>
        private bool IsNoCommonDataToLoad = false;

        /// <summary>
        /// Holds the last keyword submitted by a search. It is sent with every later fetch,
        /// including refreshes and load-more pages, and stays empty until a search runs.
        /// </summary>
        private string LastCommonProductKeyword = string.Empty;

        private bool isOnAndroid;
        public bool IsOnAndroid { get => isOnAndroid; set => SetProperty(ref isOnAndroid, value); }

        /// <summary>
        /// Wires the commands, starts paging at page 0 and selects the normal (no image) list
        /// style.
        /// </summary>
        public FrequentlyPurchasedViewModel() : base()
        {
            IsOnAndroid = Device.RuntimePlatform == Device.Android;
            SetProductCategoryCommand = new AsyncCommand(ShowSetProductCategoryPopup);
            LoadMoreCommonProductCommand = new AsyncCommand(LoadMoreCommonProducts);
            KeywordSearchCommonCommand = new AsyncCommand(KeywordSearchCommonProduct);
            RefreshCommonProductCommand = new AsyncCommand(RefreshCommonProduct);
            ListStyleChangeToWithImgCommand = new Command(ChangeListWithImgStyle);
            ListStyleChangeNormalCommand = new Command(ChangeListNormalStyle);
            ProductLongPressCommand = new AsyncCommand<Product>(ProductLongPressed);

            CurrentPageIndex = 0;
            IsStyleWithImgSelected = false;
            IsStyleNormalSelected = true;

            PageName = nameof(FrequentlyPurchasedViewModel);
        }

        /// <summary>
        /// After the server accepts a reorder, moves the pressed product to the top of the list.
        /// Errors are swallowed, and nothing changes on a null product or while busy.
        /// </summary>
        private async Task ProductLongPressed(Product productLongPressed)
        {
            if (productLongPressed == null)
            {
                return;
            }

            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            await ShowLoading();

            try
            {
                // ReorderProduct reads SelectedProduct, so it has to be set before the call.
                SelectedProduct = productLongPressed;
                if (await ReorderProduct())
                {
                    var removeCompleted = Products.Remove(productLongPressed);
                    // On platforms other than Android, a 900 ms pause separates the removal from
                    // the reinsertion.
                    if (!IsOnAndroid) await Task.Delay(900);

                    // The product is reinserted only if it was actually in the list. Otherwise the
                    // list is left unchanged.
                    if (removeCompleted)
                    {
                        Products.Insert(0, productLongPressed);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
            }

            // This runs after the finally block, so the loading indicator is hidden whether or not
            // the reorder succeeded.
            await HideLoading();
        }

        /// <summary>
        /// Reloads page 0 with the current keyword and category, without showing the loading
        /// indicator. A failure is shown in an alert.
        /// </summary>
        private async Task RefreshCommonProduct()
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            try
            {
                // With the index at 0, the fetch clears Products first, so the new rows replace
                // the old list rather than adding to it.
                CurrentPageIndex = 0;
                var results = await GetCommonProductListByStorCdxAndCustNox();
                UpdateCommonProductList(results);
                await CheckProductStatus();
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("錯誤", ex?.Message ?? "", "關閉");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The keyword is stored even when the view model is busy and the search returns early, so
        /// the next fetch still uses it.
        /// </summary>
        private async Task KeywordSearchCommonProduct()
        {
            if (KeywordSearch != null)
            {
                if (!LastCommonProductKeyword.Equals(KeywordSearch))
                {
                    LastCommonProductKeyword = KeywordSearch;
                }

                if (IsBusy)
                {
                    return;
                }

                IsBusy = true;
                try
                {
                    // Starts the search over from page 0 and allows load-more again.
                    CurrentPageIndex = 0;
                    IsNoCommonDataToLoad = false;
                    Products.Clear();
                    await GetCommonProducts();
                }
                catch (Exception)
                {

                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        private ProductCategory selectedCategory;
        public ProductCategory SelectedCategory 
        { 
            get => selectedCategory; 
            // Outside the init phase, each new selection starts a page-0 query for that category.
            // The query is not awaited.
            set 
            { 
                SetProperty(ref selectedCategory, value); 
                if (IsPageInit) return;
                QuerySelectedCategoryProducts(SelectedCategory);
            } 
        }

        /// <summary>
        /// Does nothing for a null category or while busy. There is no catch here, so exceptions go
        /// to the caller.
        /// </summary>
        private async Task QuerySelectedCategoryProducts(ProductCategory selectedItem)
        {
            if (selectedItem == null || IsBusy)
            {
                return;
            }

            IsBusy = true;

            try
            {
                CurrentPageIndex = 0;
                IsNoCommonDataToLoad = false;
                Products.Clear();
                await GetCommonProducts();
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task ShowSetProductCategoryPopup()
        {
            if (KeepProductCategoryList == null)
            {
                return;
            }

            // Pushes the category page only when it is not already on top of the stack, so
            // repeated taps do not stack copies of it.
            if (Application.Current.MainPage.Navigation.NavigationStack.Count == 0 || Application.Current.MainPage.Navigation.NavigationStack.Last().GetType() != typeof(SetProductCategoryPage))
            {
                await Application.Current.MainPage.Navigation.PushAsync(new SetProductCategoryPage(KeepProductCategoryList));
            }
        }

        public async Task<IEnumerable<ProductListInfo>> GetCommonProductListByStorCdxAndCustNox()
        {
            try
            {
                // Missing customer fields are sent as null. A missing keyword is sent as an empty
                // string, and a category without an id as an empty list.
                var request = new GetProductModelRequest()
                {
                    STOR_CDX = CurrentCustomer?.StoreNo,
                    CUST_NOX = CurrentCustomer?.CustomerNo,
                    ACCOUNT = CurrentCustomer?.Account,
                    KEYWORD = string.IsNullOrEmpty(LastCommonProductKeyword) ? "" : LastCommonProductKeyword,
                    CATEGORY = !string.IsNullOrEmpty(SelectedCategory?.CategoryId) ? new List<string>() { SelectedCategory?.CategoryId } : new List<string>(),
                    CUST_ID = CurrentCustomer?.CustomerId,
                    PAGEINDEX = CurrentPageIndex.ToString()
                };

                // Page 0 clears the list here, before the request, so every caller that resets
                // CurrentPageIndex to 0 starts from an empty list, with paging open again, even when
                // the request fails.
                if (CurrentPageIndex == 0)
                {
                    Products.Clear();
                    IsNoCommonDataToLoad = false;
                }
                // The request already carries the page index, so the list is cleared only after
                // the request was built.
                var result = await ApiService.PostApiAsyncObjectResponse<IEnumerable<ProductListInfo>>("api/Product/postCommonProductListByStorCdxAndCustNox", request);
                if (result != null)
                {
                    return result;
                }
                else
                {
                    // Only a null response sets this flag; after that LoadMoreCommonProducts does
                    // nothing until a fetch of page 0 resets it.
                    IsNoCommonDataToLoad = true;
                    return null;
                }
            }
            catch (Exception ex)
            {
                // A failed load-more page is asked for again by the next load-more.
                if (CurrentPageIndex > 0) CurrentPageIndex--;
                await Application.Current.MainPage.DisplayAlert("錯誤", ex?.Message ?? "", "關閉");
                return null;
            }
        }

        /// <summary>
        /// Appends one Product per row and leaves the existing items in place, which is how
        /// load-more extends the list. A null result adds nothing.
        /// </summary>
        private void UpdateCommonProductList(IEnumerable<ProductListInfo> result)
        {
            if (result == null)
            {
                return;
            }

            foreach (ProductListInfo item in result)
            {
                Products.Add(new Product()
                {
                    ProductNo = item.PART_NOX, //商品編號
                    ProductName = item.PART_NAM,//商品名稱
                    ProductUnit = item.UNIT_NAME,//商品單位
                    Unit = item.UNIT_NAME,
                    Description = item.PRODUCT_NAME,//商品描述
                    ApprCost = item.APPR_CST,//優惠成本
                    StorUPCost = item.STOR_UPC,//特價
                    HeadUPCost = item.HEAD_UPC,//促銷售價
                    SortNo = item.SORT_NO,
                    Image = string.IsNullOrEmpty(item.IMG_URL) ? "FoodNoPic.jpg" : item.IMG_URL,//圖檔路徑
                    Count = item.SALE_QTY,
                    IsFavorite = !string.IsNullOrEmpty(item.CATEGORY_ID),
                    IsAddToShoppingCart = false,
                    IsShowPic = item.SHOW_PIC, //圖示
                    Category = item.CATEGORY_ID //群組編號
                });
            }
        }

        /// <summary>
        /// Asks the server to reorder SelectedProduct for the current customer and document. The
        /// result is true only when the reply contains "success" in any letter case, so "Success"
        /// gives true and a null reply gives false.
        /// </summary>
        public async Task<bool> ReorderProduct()
        {
            bool result = false;
            try
            {
                var request = new GetProductModelRequest()
                {
                    CUST_ID = CurrentCustomer?.CustomerId,
                    STOR_CDX = CurrentCustomer?.StoreNo,
                    CUST_NOX = CurrentCustomer?.CustomerNo,
                    DOCX_TYP = CurrentCustomer?.DOCX_TYP, //單據類型
                    DOCX_NOX = CurrentCustomer?.DOCX_NOX, //單號
                    PART_NOX = SelectedProduct?.ProductNo 
                };

                var response = await ApiService.PostApiAsyncObjectResponse<string>("api/Product/postReorderUsualProd", request);
                if (response != null)
                {
                    if (response.ToLower().Contains("success"))
                        result = true;
                    else
                        result = false;
                }
                else
                {
                    result = false;
                }
            }
            catch (Exception ex)
            {
                // On an exception, the error is shown and false is returned.
                await Application.Current.MainPage.DisplayAlert("錯誤", ex?.Message ?? "", "關閉");
                return result;
            }

            return result;
        }

        /// <summary>
        /// Fetches the next page and appends it. It is skipped while busy or once a null response
        /// has marked the end of the data.
        /// </summary>
        private async Task LoadMoreCommonProducts()
        {
            if (IsNoCommonDataToLoad || IsBusy)
            {
                return;
            }

            IsBusy = true;
            try
            {
                // The index is raised before the fetch, so page 3 is requested after pages 0, 1
                // and 2 are loaded; a failed fetch lowers it again.
                CurrentPageIndex++;
                await GetCommonProducts();
            }
            catch (Exception)
            {

            }
            finally { IsBusy = false; }
        }

        #region Command

        /// <summary>
        /// Each command is assigned in the constructor.
        /// </summary>
        public AsyncCommand SetProductCategoryCommand { get; set; }
        public AsyncCommand LoadMoreCommonProductCommand { get; set; }
        public AsyncCommand KeywordSearchCommonCommand { get; set; }
        public AsyncCommand RefreshCommonProductCommand { get; set; }
        public AsyncCommand<Product> ProductLongPressCommand { get; set; }

        #endregion

        #region use in View

        /// <summary>
        /// Fetches the page at CurrentPageIndex, appends it and refreshes product status while the
        /// loading indicator is shown. It does not check IsBusy; callers set IsBusy themselves.
        /// </summary>
        public async Task GetCommonProducts()
        {
            await ShowLoading();
            try
            {
                var result = await GetCommonProductListByStorCdxAndCustNox();
                UpdateCommonProductList(result);
                await CheckProductStatus();
            }
            finally
            {
                // The indicator is hidden even when mapping or the status check throws. The
                // exception still reaches the caller.
                await HideLoading();
            }
        }

        #endregion

        #region Triggered from View

        /// <summary>
        /// Resets paging and the list, loads the categories and selects the first one while
        /// IsPageInit is true, so that selection starts no query. It then clears IsPageInit and
        /// loads page 0 directly.
        /// </summary>
        public async Task InitPageData()
        {
            IsPageInit = true;
            CurrentPageIndex = 0;
            IsNoCommonDataToLoad = false;
            await ShowLoading();
            Products.Clear();
            var categoryResult = await GetRglCate();
            UpdateCategoryList(categoryResult);
            // KeepProductCategoryList always starts with the "全部" entry, also when the request
            // fails or returns no categories, so index 0 is there.
            SelectedCategory = KeepProductCategoryList[0];
            // From here on, a change to SelectedCategory starts its own query.
            IsPageInit = false;
            var productResult = await GetCommonProductListByStorCdxAndCustNox();
            UpdateCommonProductList(productResult);
            await CheckProductStatus();
            await HideLoading();
        }

        #endregion
    }
}
