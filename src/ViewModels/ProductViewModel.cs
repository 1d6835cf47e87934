/*
 * Drives a paged product list loaded from an HTTP API and keeps it in step with a local shopping
 * cart. GetProducts fetches the categories, then one page of products for CurrentPageIndex and
 * LastKeyword, maps them into Products, and copies cart state onto them through
 * CheckProductStatus. Init must run before a fresh load: it sets the page index to 0, which makes
 * the product request clear Products, and it resets both category lists. Load-more advances the
 * page index until a null or empty page sets IsNoDataToLoad. Many commands share the IsBusy flag,
 * so while one runs the others return at once.
 */
using Brarinex.App.Model;
using Brarinex.App.Models;
using Brarinex.App.Service;
using MvvmHelpers;
using MvvmHelpers.Commands;
using Plugin.FirebasePushNotification;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;

namespace Brarinex.App.ViewModels
{
    public class ProductViewModel : ViewModelBase
    {
        /// <summary>
        /// Created anew on each ShowCurrentUser call and used nowhere else in this class.
        /// </summary>
        private CustomerService customerService;
        public ObservableRangeCollection<Product> Products { get; set; }
        /// <summary>
        /// Holds the leading 全部 entry plus only the categories the API marks active.
        /// </summary>
        public ObservableRangeCollection<ProductCategory> DisplayProductCategoryList { get; set; }
        /// <summary>
        /// Holds the leading 全部 entry plus every category from the API, active or not; this full
        /// list is what the favorite popup receives.
        /// </summary>
        public ObservableRangeCollection<ProductCategory> KeepProductCategoryList { get; set; }

        public AsyncCommand<Product> ShowImageCommand { get; set; }
        public AsyncCommand<Product> AddToFavoriteCommand { get; set; }
        public AsyncCommand<Product> AddToShoppingCartCommand { get; set; }
        public Command<Product> IncreaseCommand { get; set; }
        public Command<Product> ReduceCommand { get; set; }
        public AsyncCommand LoadMoreProductCommand { get; set; }
        public AsyncCommand<Product> SelectedCommand { get; }

        /// <summary>
        /// Once set, load-more does nothing until Init or a refresh clears it.
        /// </summary>
        private bool IsNoDataToLoad;
        /// <summary>
        /// Handed to CategoryPopupPage together with the product; the constructor sets it to the
        /// class name.
        /// </summary>
        protected string PageName;

        public AsyncCommand KeywordSearchCommand { get; set; }
        public AsyncCommand RefreshProductCommand { get; set; }
        public AsyncCommand<Product> LongPressCommand { get; set; }
        public Command ListStyleChangeToWithImgCommand { get; set; }
        public Command ListStyleChangeNormalCommand { get; set; }

        private bool isStyleWithImgSelected;
        private bool isStyleNormalSelected;
        private int currentPageIndex;

        /// <summary>
        /// Sent with every product page request, but only KeywordSearchAction changes it, so paging
        /// and refresh keep the last searched keyword.
        /// </summary>
        private string LastKeyword = string.Empty;

        public ProductViewModel()
        {
            Products = new ObservableRangeCollection<Product>();
            DisplayProductCategoryList = new ObservableRangeCollection<ProductCategory>();
            KeepProductCategoryList = new ObservableRangeCollection<ProductCategory>();

            ShowImageCommand = new AsyncCommand<Product>(ShowProductImagePopup);
            AddToFavoriteCommand = new AsyncCommand<Product>(AddProductToFavorite);
            AddToShoppingCartCommand = new AsyncCommand<Product>(AddProductToShoppingCart);
            IncreaseCommand = new Command<Product>(IncreaseProductCount);
            ReduceCommand = new Command<Product>(ReduceProductCount);
            LoadMoreProductCommand = new AsyncCommand(LoadMoreProducts);
            KeywordSearchCommand = new AsyncCommand(KeywordSearchAction);
            RefreshProductCommand = new AsyncCommand(RefreshProducts);
            LongPressCommand = new AsyncCommand<Product>(LongPressed);
            ListStyleChangeToWithImgCommand = new Command(ChangeListWithImgStyle);
            ListStyleChangeNormalCommand = new Command(ChangeListNormalStyle);

            // The list starts in the plain style; the two style flags are always set as an
            // opposite pair.
            IsStyleWithImgSelected = false;
            IsStyleNormalSelected = true;

            PageName = "ProductViewModel";

            // Only resets paging state and seeds the category lists; no data is fetched here.
            Init();
        }

        /// <summary>
        /// Adds one to the quantity, capped at 999, and writes it to the cart only when the product
        /// is already there. Example: 998 becomes 999; a count already at 999 returns early; 1200
        /// becomes 1201 and is clamped to 999. Being async void, a failed cart update cannot be
        /// awaited or caught by the caller.
        /// </summary>
        public async void EntryCommand(Product inputProduct)
        {
            if (inputProduct == null || inputProduct.Count == 999)
            {
                return;
            }
            inputProduct.Count += 1;
            if (inputProduct.Count > 999)
            {
                inputProduct.Count = 999;
            }
            if (inputProduct.IsAddToShoppingCart)
            {
                ShoppingCartDetailService service = new ShoppingCartDetailService();
                await service.UpdateDetail(inputProduct);
            }
        }

        /// <summary>
        /// Writes the quantity the user entered into the cart line of the product typed in. Nothing
        /// happens when the product is not in the cart.
        /// </summary>
        public async void ProductCountChanged(Product p)
        {
            if (p == null)
            {
                return;
            }
            if (p.IsAddToShoppingCart)
            {
                ShoppingCartDetailService service = new ShoppingCartDetailService();
                await service.UpdateDetail(p);
            }
        }

        /// <summary>
        /// Page index 0 makes the next product request clear Products first, and the category lists
        /// go back to the single 全部 entry.
        /// </summary>
        public void Init()
        {
            IsNoDataToLoad = false;
            CurrentPageIndex = 0;
            InitCategoryList();
        }

        /// <summary>
        /// Both lists get the same 全部 object, with an empty CategoryId and Sort 0, as their first
        /// item; clearing first keeps repeated calls from stacking it.
        /// </summary>
        private void InitCategoryList()
        {
            this.KeepProductCategoryList.Clear();
            this.DisplayProductCategoryList.Clear();

            ProductCategory p = new ProductCategory()
            {
                CategoryId = "",
                CategoryName = "全部",
                CustomerId = "",
                IsActive = false,
                Sort = 0
            };
            this.KeepProductCategoryList.Add(p);
            this.DisplayProductCategoryList.Add(p);
        }

        public bool IsStyleWithImgSelected
        {
            get { return isStyleWithImgSelected; }
            set { SetProperty(ref isStyleWithImgSelected, value); }
        }

        public bool IsStyleNormalSelected
        {
            get { return isStyleNormalSelected; }
            set { SetProperty(ref isStyleNormalSelected, value); }
        }

        /// <summary>
        /// Bound to the style commands; the parameter is ignored.
        /// </summary>
        protected void ChangeListWithImgStyle(object obj)
        {
            IsStyleWithImgSelected = true;
            IsStyleNormalSelected = false;
        }

        protected void ChangeListNormalStyle(object obj)
        {
            IsStyleWithImgSelected = false;
            IsStyleNormalSelected = true;
        }

        /// <summary>
        /// Reloads page 0 with the current LastKeyword and reapplies cart state. Unlike GetProducts
        /// it does not request categories and shows no loading indicator; errors end it quietly,
        /// and finally always releases IsBusy.
        /// </summary>
        private async Task RefreshProducts()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            IsNoDataToLoad = false;
            try
            {
                Init();
                var getProducts = await GetProductListByStorCdxAndCustNox();
                UpdateProductList(getProducts);
                await CheckProductStatus();
            }
            catch (Exception ex)
            {
                return;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// A null keyword does nothing, while an empty one searches with no keyword. The keyword is
        /// stored before the busy check, so one entered during another load is still sent by the
        /// next page request.
        /// </summary>
        private async Task KeywordSearchAction()
        {
            if (KeywordSearch != null)
            {
                if (!LastKeyword.Equals(KeywordSearch))
                {
                    LastKeyword = KeywordSearch;
                }
                if (IsBusy)
                {
                    return;
                }
                IsBusy = true;
                try
                {
                    // Back to page 0 and the bare category list before the first page of results
                    // is loaded.
                    Init();
                    this.Products.Clear();
                    await GetProducts();
                }
                catch (Exception ex)
                {
                    return;
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        public int CurrentPageIndex
        {
            get { return currentPageIndex; }
            set { SetProperty(ref currentPageIndex, value); }
        }

        private Product selectedProduct;
        public Product SelectedProduct
        {
            get { return selectedProduct; }
            set { SetProperty(ref selectedProduct, value); }
        }

        private async Task Selected(Product product)
        {
            if (product == null)
            {
                return;
            }

            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("已選擇", product.ProductName, "確定");
        }

        private string keywordSearch;

        public string KeywordSearch
        {
            get { return keywordSearch; }
            set { SetProperty(ref keywordSearch, value); }
        }

        #region dataResult

        private string userName;
        public string UserName
        {
            get { return userName; }
            set { SetProperty(ref userName, value); }
        }

        #endregion dataResult

        #region popup

        /// <summary>
        /// Pushes only when no popup is open, so repeated taps do not stack image popups.
        /// </summary>
        private async Task ShowProductImagePopup(Product product)
        {
            if (PopupNavigation.Instance.PopupStack.Count == 0)
            {
                await PopupNavigation.Instance.PushAsync(new ImagePopupPage(product));
            }
        }

        private async Task AddProductToFavorite(Product product)
        {
            if (product == null)
            {
                return;
            }

            if (PopupNavigation.Instance.PopupStack.Count == 0)
            {
                // The popup gets the full category list, inactive categories included.
                await PopupNavigation.Instance.PushAsync(new CategoryPopupPage(product, KeepProductCategoryList, PageName));
            }
        }

        /// <summary>
        /// Toggles the product in the local cart: it makes sure a cart header exists for the
        /// current customer, then adds the detail line if none is found or removes it if one is.
        /// IsAddToShoppingCart follows the outcome and the cart count is refreshed. Errors show an
        /// alert, and the loading indicator is hidden afterwards in both cases.
        /// </summary>
        private async Task AddProductToShoppingCart(Product product)
        {
            if (IsBusy)
            {
                return;
            }
            if (product == null)
            {
                return;
            }
            IsBusy = true;
            await ShowLoading();
            try
            {
                string agent = "0";
                if (CurrentUser != null)
                {
                    agent = "1";
                }
                // The null-conditional reads pass null fields instead of throwing when no customer
                // is loaded.
                ShoppingCart cart = new ShoppingCart()
                {
                    StoreNo = CurrentCustomer?.StoreNo,
                    CustomerNo = CurrentCustomer?.CustomerNo,
                    Account = CurrentCustomer?.Account,
                    Agent = agent,
                };
                ShoppingCartMainService addMainCartService = new ShoppingCartMainService();
                await addMainCartService.AddShoppingCart(cart);

                ShoppingCartDetailService shoppingCartDetailService = new ShoppingCartDetailService();
                var queryResult = await shoppingCartDetailService.GetDetail(product);
                if (queryResult == null)
                {
                    await shoppingCartDetailService.AddDetail(product);
                    product.IsAddToShoppingCart = true;
                }
                else
                {
                    await shoppingCartDetailService.RemoveDetail(product);
                    product.IsAddToShoppingCart = false;
                }
                await UpdateShoppingCartCount();
            }
            catch (Exception ex)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("錯誤", ex.Message ?? "", "關閉");
            }
            finally
            {
                IsBusy = false;
            }
            await HideLoading();
        }

        #endregion popup

        /// <summary>
        /// Asks the API for the customer's categories; ACCOUNT is sent only when CurrentUser is
        /// null. Any exception or null response gives null, which UpdateCategoryList treats as no
        /// change.
        /// </summary>
        public async Task<IEnumerable<RglCateModel>> GetRglCate()
        {
            try
            {
                GetProductModelRequest getProductRequest = new GetProductModelRequest()
                {
                    STOR_CDX = CurrentCustomer?.StoreNo,
                    CUST_NOX = CurrentCustomer?.CustomerNo,
                    CUST_ID = CurrentCustomer?.CustomerId,
                };
                if (CurrentUser == null)
                {
                    getProductRequest.ACCOUNT = CurrentCustomer?.Account;
                }
                var apiResult = await ApiService.PostApiAsyncObjectResponse<IEnumerable<RglCateModel>>("api/Product/postgetRglCate", getProductRequest);
                if (apiResult != null)
                {
                    return apiResult;
                }
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Rebuilds both lists from scratch on each call. Example: for three categories of which
        /// one is inactive, KeepProductCategoryList ends with 4 items and
        /// DisplayProductCategoryList with 3, each led by the 全部 entry. A null result leaves the
        /// lists as they were.
        /// </summary>
        protected void UpdateCategoryList(IEnumerable<RglCateModel> result)
        {
            if (result == null)
            {
                return;
            }

            InitCategoryList();

            foreach (var resultItem in result as List<RglCateModel>)
            {
                ProductCategory category = new ProductCategory()
                {
                    CategoryId = resultItem.CATEGORY_ID,
                    CategoryName = resultItem.CATEGORY_NAME,
                    CustomerId = resultItem.CUST_ID,
                    IsActive = resultItem.IS_ACTIVE,
                    Sort = resultItem.SORT,
                };
                this.KeepProductCategoryList.Add(category);

                if (resultItem.IS_ACTIVE)
                {
                    this.DisplayProductCategoryList.Add(category);
                }
            }
        }

        /// <summary>
        /// The count is saved first so a failed cart update can restore it. The early return at 999
        /// and the clamp keep the value at most 999. IsBusy is set before the first await, so taps
        /// that arrive while the update runs are turned away.
        /// </summary>
        private async void IncreaseProductCount(Product product)
        {
            if (IsBusy)
            {
                return;
            }
            if (product == null || product.Count == 999)
            {
                return;
            }
            IsBusy = true;
            int count = product.Count;

            try
            {
                product.Count += 1;
                if (product.Count > 999)
                {
                    product.Count = 999;
                }
                if (product.IsAddToShoppingCart)
                {
                    ShoppingCartDetailService service = new ShoppingCartDetailService();
                    await service.UpdateDetail(product);
                }
            }
            catch (Exception ex)
            {
                product.Count = count;
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("錯誤", ex.Message ?? "", "關閉");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Works like IncreaseProductCount with a floor of 1: at 1 it returns, and below 1 it
        /// clamps. Example: 2 becomes 1; a count of 0 becomes -1 and is clamped to 1.
        /// </summary>
        private async void ReduceProductCount(Product product)
        {
            if (IsBusy)
            {
                return;
            }
            if (product == null || product.Count == 1)
            {
                return;
            }
            IsBusy = true;
            int count = product.Count;
            try
            {
                product.Count -= 1;
                if (product.Count < 1)
                {
                    product.Count = 1;
                }
                if (product.IsAddToShoppingCart)
                {
                    ShoppingCartDetailService service = new ShoppingCartDetailService();
                    await service.UpdateDetail(product);
                }
            }
            catch (Exception ex)
            {
                product.Count = count;
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("錯誤", ex.Message ?? "", "關閉");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Syncs each loaded product with the local cart. A product found in the cart takes the
        /// stored count and is marked as added. A product no longer in the cart is reset to count
        /// 1 and unmarked; any other keeps its count.
        /// </summary>
        public async Task CheckProductStatus()
        {
            // Any failure stops the loop and is swallowed, so products after the failing one keep
            // their previous state.
            try
            {
                if (this.Products != null && this.Products.Count > 0)
                {
                    ShoppingCartDetailService service = new ShoppingCartDetailService();
                    // Each product is looked up on its own, so N products mean N sequential cart
                    // queries.
                    foreach (var item in this.Products)
                    {
                        var queryResult = await service.GetDetail(item);
                        if (queryResult != null)
                        {
                            if (item.Count != queryResult.Count)
                            {
                                item.Count = queryResult.Count;
                            }
                            item.IsAddToShoppingCart = true;
                        }
                        else
                        {
                            if (item.IsAddToShoppingCart)
                            {
                                item.Count = 1;
                            }
                            item.IsAddToShoppingCart = false;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds the request from the current customer, LastKeyword and CurrentPageIndex. On page
        /// 0 Products is cleared before the call, so a first page replaces the list and later pages
        /// append to it.
        /// </summary>
        public async Task<IEnumerable<ProductListInfo>> GetProductListByStorCdxAndCustNox()
        {
            try
            {
                GetProductModelRequest getProductRequest = new GetProductModelRequest()
                {
                    STOR_CDX = CurrentCustomer?.StoreNo,
                    CUST_NOX = CurrentCustomer?.CustomerNo,
                    KEYWORD = string.IsNullOrEmpty(LastKeyword) ? "" : LastKeyword,
                    PAGEINDEX = CurrentPageIndex.ToString(),
                };

                if (CurrentPageIndex == 0)
                {
                    this.Products.Clear();
                }

                var apiResult = await ApiService.PostApiAsyncObjectResponse<IEnumerable<ProductListInfo>>("api/Product/postProductListByStorCdxAndCustNox", getProductRequest);
                if (apiResult != null && apiResult.Any())
                {
                    return apiResult;
                }
                // A null or empty response marks the end of paging. A thrown exception does not
                // set this flag, so load-more will try again.
                IsNoDataToLoad = true;
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Appends one Product per API row. Count starts from SALE_QTY, IsFavorite is true when the
        /// row has a CATEGORY_ID, a missing IMG_URL falls back to FoodNoPic.jpg, and
        /// IsAddToShoppingCart stays false until CheckProductStatus sets it. A null result adds
        /// nothing.
        /// </summary>
        private void UpdateProductList(IEnumerable<ProductListInfo> result)
        {
            if (result == null)
            {
                return;
            }
            foreach (var resultItem in result as List<ProductListInfo>)
            {
                var product = new Product
                {
                    ProductNo = resultItem.PART_NOX,
                    ProductName = resultItem.PART_NAM,
                    ProductUnit = resultItem.UNIT_NAME,
                    Unit = resultItem.UNIT_NAME,
                    Description = resultItem.PRODUCT_NAME,
                    ApprCost = resultItem.APPR_CST,
                    StorUPCost = resultItem.STOR_UPC,
                    HeadUPCost = resultItem.HEAD_UPC,
                    SortNo = resultItem.SORT_NO,
                    Image = string.IsNullOrEmpty(resultItem.IMG_URL) ? "FoodNoPic.jpg" : resultItem.IMG_URL,
                    Count = resultItem.SALE_QTY,
                    IsFavorite = !string.IsNullOrEmpty(resultItem.CATEGORY_ID),
                    IsAddToShoppingCart = false,
                    IsShowPic = resultItem.SHOW_PIC,
                    Category = resultItem.CATEGORY_ID
                };
                this.Products.Add(product);
            }
        }

        /// <summary>
        /// Moves to the next page index before asking for it, then appends that page through
        /// GetProducts, which also reloads the categories. Example: after page 0 is shown, the
        /// first load-more requests page 1.
        /// </summary>
        private async Task LoadMoreProducts()
        {
            if (IsNoDataToLoad || IsBusy)
            {
                return;
            }
            IsBusy = true;
            try
            {
                CurrentPageIndex++;
                await GetProducts();
            }
            catch (Exception ex)
            {
                return;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Order matters here: categories first, then products for the current page and keyword,
        /// then a cart sync over the whole Products list before the indicator is hidden. Callers
        /// set CurrentPageIndex beforehand.
        /// </summary>
        public async Task GetProducts()
        {
            await ShowLoading();

            var getCategory = await GetRglCate();
            UpdateCategoryList(getCategory);

            var getProducts = await GetProductListByStorCdxAndCustNox();
            UpdateProductList(getProducts);

            await CheckProductStatus();
            await HideLoading();
        }

        /// <summary>
        /// UserName ends up as an empty string, never null, when no customer is logged in or the
        /// customer has no name.
        /// </summary>
        public async Task ShowCurrentUser()
        {
            customerService = new CustomerService();
            var customer = await customerService.GetCurrentLoginCustomer();

            if (customer == null)
            {
                UserName = string.Empty;
            }
            else
            {
                if (string.IsNullOrEmpty(customer.UserName))
                {
                    UserName = string.Empty;
                }
                else
                {
                    UserName = customer.UserName;
                }
            }
        }

        /// <summary>
        /// Only holds IsBusy. On platforms other than Android it waits 900 ms, and busy-gated
        /// commands such as add-to-cart return at once during that time; on Android it releases the
        /// flag straight away.
        /// </summary>
        private async Task LongPressed(Product productLongPressed)
        {
            if (productLongPressed == null)
            {
                return;
            }
            if (this.IsBusy)
            {
                return;
            }
            IsBusy = true;
            try
            {
                if (Xamarin.Forms.Device.RuntimePlatform != Xamarin.Forms.Device.Android)
                {
                    await Task.Delay(900);
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
