/*
 * Edits a customer's product categories and saves them when the page is left. The constructor
 * keeps only categories that carry a customer id, and the clear and confirm commands each change
 * one category. Every exit goes through BackStack, which posts the whole list with SetCategories
 * and then pops the page. SetCategories works out each category's active flag from its name just
 * before sending.
 */
using Brarinex.App.Model;
using Brarinex.App.Service;
using MvvmHelpers;
using MvvmHelpers.Commands;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Brarinex.App.ViewModels
{
    /// <summary>
    /// 設定客戶商品分類資訊 VM
    /// </summary>
    public class SetProductCategoryViewModel : ViewModelBase
    {
        /// <summary>
        /// 分類清單
        /// </summary>
        public ObservableRangeCollection<ProductCategory> CategoryList { get; set; }

        /// <summary>
        /// Holds every category passed in, including those without a customer id that are left out
        /// of CategoryList.
        /// </summary>
        private List<ProductCategory> PassCategoryList;

        /// <summary>
        /// 清除商品分類Command
        /// </summary>
        public AsyncCommand<ProductCategory> ClearCategoryCommand { get; set; }

        /// <summary>
        /// 確定商品分類Command
        /// </summary>
        public AsyncCommand<ProductCategory> UpdateCategoryCommand { get; set; }

        /// <summary>
        /// 回上一頁Command
        /// </summary>
        public AsyncCommand BackStackCommand { get; set; }

        /// <summary>
        /// 設定客戶商品分類的建構子
        /// </summary>
        public SetProductCategoryViewModel()
        {
            InitViewModel();

        }

        /// <summary>
        /// 設定客戶商品分類的建構子
        /// </summary>
        public SetProductCategoryViewModel(IEnumerable<ProductCategory> ProductCategoryList)
        {
            // InitViewModel must run first because it creates CategoryList, which the loop below
            // fills.
            InitViewModel();
            PassCategoryList = new List<ProductCategory>();
            if (ProductCategoryList != null) { PassCategoryList.AddRange(ProductCategoryList); }
            if (ProductCategoryList != null)
            {
                foreach (var item in ProductCategoryList)
                {
                    // Only categories with a non-empty CustomerId are shown and saved.
                    if (!string.IsNullOrEmpty(item.CustomerId))
                    {
                        CategoryList.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// 初始化UI & Command綁定
        /// </summary>
        private void InitViewModel()
        {
            CategoryList = new ObservableRangeCollection<ProductCategory>();
            ClearCategoryCommand = new AsyncCommand<ProductCategory>(ClearCategory);
            UpdateCategoryCommand = new AsyncCommand<ProductCategory>(UpdateCategory);
            BackStackCommand = new AsyncCommand(BackStack);
        }

        /// <summary>
        /// 回上一頁
        /// </summary>
        public async Task BackStack()
        {
            // The page is popped even when saving fails or is skipped because another save is
            // running. A failure only shows an alert.
            await ShowLoading();
            await SetCategories();
            await HideLoading();
            await Application.Current.MainPage.Navigation.PopAsync();
        }

        /// <summary>
        /// 清除商品分類
        /// </summary>
        /// <param name="category"></param>
        /// <returns></returns>
        private async Task ClearCategory(ProductCategory category)
        {
            if (category == null) return;
            // Clearing blanks the name, which SetCategories then turns into 新類別 marked inactive.
            // The change is saved at once, because the command leaves the page.
            category.CategoryName = "";
            category.IsActive = false;
            await BackStack();
        }

        /// <summary>
        /// 確定商品分類
        /// </summary>
        /// <param name="category"></param>
        /// <returns></returns>
        private async Task UpdateCategory(ProductCategory category)
        {
            if (category == null) return;
            // SetCategories recomputes this flag from the name, so a category still named 新類別 is
            // saved as inactive anyway.
            category.IsActive = true;
            await BackStack();
        }

        /// <summary>
        /// 設定商品分類
        /// </summary>
        /// <returns>Task</returns>
        public async Task SetCategories()
        {
            if (IsBusy) { return; }

            IsBusy = true;

            try
            {
                // Normalizes names before sending: an empty name becomes the placeholder 新類別, and
                // a category is active exactly when its name is neither empty nor that
                // placeholder. For example, 飲料 is saved as active, while a blank name is saved as
                // 新類別 and inactive.
                for (var i = 0; i < CategoryList.Count; i++)
                {
                    if (string.IsNullOrEmpty(CategoryList[i].CategoryName) || CategoryList[i].CategoryName.Equals("新類別"))
                    {
                        CategoryList[i].CategoryName = "新類別";
                        CategoryList[i].IsActive = false;
                    }
                    else
                    {
                        CategoryList[i].IsActive = true;
                    }
                }

                var requestList = new List<RglCateModel>();
                foreach (var item in CategoryList)
                {
                    requestList.Add(new RglCateModel
                    {
                        CATEGORY_ID = item.CategoryId,
                        CATEGORY_NAME = item.CategoryName,
                        CUST_ID = item.CustomerId,
                        IS_ACTIVE = item.IsActive,
                        SORT = item.Sort
                    });
                }

                // Any non-null reply counts as success, and its content is not read back into
                // CategoryList.
                var result = await ApiService.PostApiAsyncObjectResponse<IEnumerable<RglCateModel>>("api/Product/postSetCategories", requestList);

                if (result == null)
                {
                    await Application.Current.MainPage.DisplayAlert("錯誤", "設定失敗", "關閉");
                    return;
                }

            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("錯誤", ex.Message ?? "", "關閉");
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
