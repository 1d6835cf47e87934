/*
 * Backs a popup that moves one product into one of the customer's active categories or out of all
 * of them. The constructor builds the list from the active categories plus a trailing entry with
 * an empty id, and marks the product's current category as selected. On close,
 * UpdateProductCategory reads the selected entry, posts it, and closes all popups. If the category
 * differs from the starting one, it then sends "CategoryChanged" through MessagingCenter. Two
 * further methods post the product to, or remove it from, the customer's usual products; both are
 * guarded by IsBusy.
 */
using Brarinex.App.Model;
using Brarinex.App.Service;
using MvvmHelpers;
using MvvmHelpers.Commands;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;


namespace Brarinex.App.ViewModels
{
    public class CategoryPopupViewModel : ViewModelBase
    {
        private Product selectedProduct;
        public ObservableRangeCollection<ProductCategory> CategoryList { set; get; }
        public MvvmHelpers.Commands.Command<ProductCategory> SetCategoryCommand { set; get; }
        public AsyncCommand PopupClosedCommand { set; get; }
        public Product SelectedProduct
        {
            get { return selectedProduct; }
            set { SetProperty(ref selectedProduct, value); }
        }

        /// <summary>
        /// This is the id of the product's category when the popup opened, found only among active
        /// categories; it stays null if none matched.
        /// </summary>
        private string InitCategory;
        /// <summary>
        /// This flag is set only after a successful post that changed the category, and it is
        /// cleared again once the message has been sent.
        /// </summary>
        private bool IsCategoryChanged;

        private string FromPage = null;

        public CategoryPopupViewModel(Product product, ObservableRangeCollection<ProductCategory> ProductCategoryList, string DataPageName)
        {
            this.Init();
            FromPage = DataPageName;
            // With a null product, SelectedProduct stays null, so no entry is marked selected and
            // closing skips the post.
            if (product != null)
            {
                SelectedProduct = product;
            }
            if (ProductCategoryList != null)
            {
                // The caller's instances are added as they are, so the IsCategorySelected values
                // set here also show in the caller's list.
                foreach (ProductCategory c in ProductCategoryList)
                {
                    // Only active categories are listed, but every category passed in gets its
                    // selected flag reset below.
                    if (c.IsActive == true)
                    {
                        this.CategoryList.Add(c);
                    }
               
                    // For example, if the product has category "A03" and "A03" is active, that
                    // entry is selected and InitCategory becomes "A03"; if "A03" is inactive,
                    // nothing is selected and InitCategory stays null.
                    if (!string.IsNullOrEmpty(SelectedProduct?.Category) && SelectedProduct.Category.Equals(c.CategoryId) && c.IsActive)
                    {
                        //選中的分類    
                        c.IsCategorySelected = true;
                        //紀錄初始類別
                        InitCategory = c.CategoryId;
                    }
                    else
                    {
                        c.IsCategorySelected = false;
                    }
                }
            }
            // The trailing entry's empty CategoryId means no category, so choosing it clears the
            // product's category on close.
            this.CategoryList.Add(new ProductCategory
            {
                CategoryId = "",
                CategoryName = "移出常購分類",
                CustomerId = "",
                IsActive = false,
                Sort = 999,
            });
        }

        private void Init()
        {
            CategoryList = new ObservableRangeCollection<ProductCategory>();
            
            SetCategoryCommand = new MvvmHelpers.Commands.Command<ProductCategory>(SetCategoryToProduct);
            PopupClosedCommand = new AsyncCommand(UpdateProductCategory);
        }

        

        private void SetCategoryToProduct(ProductCategory category)
        {
            if (SelectedProduct == null) return;
            // This changes the product at once and without a server call; on close the value is
            // overwritten from whichever entry has IsCategorySelected.
            SelectedProduct.Category = category.CategoryId;
        }

        public async Task UpdateProductCategory()
        {
            // The value starts empty, so if no entry is selected the product ends up with no
            // category, the same as picking the trailing entry; if several are selected, the last
            // one in list order wins.
            string tmpCategory = string.Empty;
            foreach (ProductCategory e in this.CategoryList)
            {
                if (e.IsCategorySelected)
                {
                    tmpCategory = e.CategoryId;
                }
            }

            //有選取其他分類
            if (tmpCategory != null && SelectedProduct != null)
            {
                if (tmpCategory.Equals(string.Empty))
                {
                    SelectedProduct.Category = string.Empty;
                }
                else
                {
                    SelectedProduct.Category = tmpCategory;
                }
                // The post is made even when the chosen category equals the starting one.
                await UpdateProduct();
            }
            
            // PopAllAsync closes every popup on the stack, not only this one, and the count check
            // skips it when the stack is already empty.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
                await PopupNavigation.Instance.PopAllAsync(true);

            // The message goes out after the popups are closed, and it is sent only for a change
            // confirmed by SetCategoryByProCus.
            if (IsCategoryChanged)
            {
                IsCategoryChanged = false;
                MessagingCenter.Send((App)Application.Current, "CategoryChanged");                
            }
            
        }
        

        public async Task UpdateProduct()
        {
            // SetCategoryByProCus catches its own exceptions, so HideLoading is reached even when
            // the post fails.
            await ShowLoading();
            await SetCategoryByProCus();
            await HideLoading();
        }

        private async Task SetCategoryByProCus()
        {
            try
            {
                // SelectedProduct must be non-null here because CATEGORY_ID dereferences it
                // directly; the call from UpdateProductCategory checks this first.
                CategoryData tmpCategoryData = new CategoryData
                {
                    CUST_ID = CurrentCustomer?.CustomerId,
                    PART_NOX = SelectedProduct?.ProductNo,
                    CATEGORY_ID = SelectedProduct.Category
                };

                // The returned list is not read; only whether the call throws decides what
                // follows.
                var result = await ApiService.PostApiAsyncObjectResponse<IEnumerable<RglCateModel>>("api/Product/postsetCategoryByProCus", tmpCategoryData);

                //類別有更動到
                if (!(InitCategory ?? string.Empty).Equals(SelectedProduct.Category ?? string.Empty))
                {
                    IsCategoryChanged = true;
                }
            }
            catch (Exception ex)
            {
                // On failure the message is shown in an alert and IsCategoryChanged is left as it
                // was.
                await Application.Current.MainPage.DisplayAlert("錯誤", ex.Message ?? "", "關閉");
            }
        }

        public async Task SetUsualProd()
        {
            // A second call made while one is still running returns at once without posting.
            if (base.IsBusy)
                return;
            base.IsBusy = true;
            try
            {
                GetProductModelRequest request = new GetProductModelRequest
                {
                    CUST_ID = this.CurrentCustomer?.CustomerId,
                    STOR_CDX = this.CurrentCustomer?.StoreNo,
                    CUST_NOX = this.CurrentCustomer?.CustomerNo,
                    DOCX_TYP = this.CurrentCustomer?.DOCX_TYP,
                    DOCX_NOX = this.CurrentCustomer?.DOCX_NOX
                };
                // The part number is set after the initializer; a null SelectedProduct throws
                // here, and the catch below turns that into an alert.
                request.PART_NOX = SelectedProduct.ProductNo;
                var result = await ApiService.PostApiAsyncObjectResponse<string>("api/Product/postsetUsualProd", request);
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("錯誤", ex.Message ?? "", "關閉");
            }
            finally
            {
                // IsBusy is cleared in finally so later calls still work after a failure.
                base.IsBusy = false;
            }
        }

        /// <summary>
        /// This mirrors SetUsualProd, including the IsBusy guard and the alert on failure, but
        /// posts to the removal endpoint.
        /// </summary>
        public async Task UnsetUsualProd()
        {
            if (base.IsBusy)
                return;
            base.IsBusy = true;
            try
            {
                GetProductModelRequest request = new GetProductModelRequest
                {
                    CUST_ID = this.CurrentCustomer?.CustomerId,
                    STOR_CDX = this.CurrentCustomer?.StoreNo,
                    CUST_NOX = this.CurrentCustomer?.CustomerNo,
                    DOCX_TYP = this.CurrentCustomer?.DOCX_TYP,
                    DOCX_NOX = this.CurrentCustomer?.DOCX_NOX
                };
                request.PART_NOX = SelectedProduct.ProductNo;
                // The response string is not used; only an exception changes the outcome.
                var result = await ApiService.PostApiAsyncObjectResponse<string>("api/Product/postUnsetUsualProd", request);
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("錯誤", ex.Message ?? "", "關閉");
            }
            finally
            {
                base.IsBusy = false;
            }
        }
    }
}
