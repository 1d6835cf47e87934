/*
 * Shows the locally stored shopping cart and lets the user change quantities, remove items, close
 * the cart popup or go on to order entry. GetLocalShoppingCart must run first to fill the view. It
 * checks for a cart main record through ShoppingCartMainService, then GetShoppingCartDetail
 * reloads Products, ItemCount, the messages and IsCanSave. The quantity commands change
 * Product.Count in place and save each change through ShoppingCartDetailService. Removal deletes
 * the item, updates the cart count and reloads the list. Closing and saving both write every count
 * back and pop all popups first.
 */
using Brarinex.App.Model;
using Brarinex.App.Service;
using MvvmHelpers;
using MvvmHelpers.Commands;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Brarinex.App.ViewModels
{
    public class CartViewModel : ViewModelBase
    {
        /// <summary>
        /// Rebuilt by GetShoppingCartDetail, which clears it and then adds the loaded rows; the
        /// quantity commands edit these same Product instances.
        /// </summary>
        public ObservableRangeCollection<Product> Products { get; set; }
        public MvvmHelpers.Commands.Command PopupCloasCommand { get; set; }
        public AsyncCommand SaveCartCommand { get; set; }
        public MvvmHelpers.Commands.Command<Product> IncreaseCommand { get; set; }
        public MvvmHelpers.Commands.Command<Product> ReduceCommand { get; set; }
        public MvvmHelpers.Commands.Command<Product> RemoveFromCartCommand { get; set; }

        CustomerService customerService;

        /// <summary>
        /// Set true only when GetShoppingCartDetail loads at least one item, and SaveCart reads it
        /// to decide between proceeding and alerting.
        /// </summary>
        private bool isCanSave;

        public CartViewModel()
        {
            PopupCloasCommand = new MvvmHelpers.Commands.Command(ClosePopup);
            SaveCartCommand = new AsyncCommand(SaveCart);
            IncreaseCommand = new MvvmHelpers.Commands.Command<Product>(IncreaseProductCount);
            ReduceCommand = new MvvmHelpers.Commands.Command<Product>(ReduceProductCount);
            RemoveFromCartCommand = new MvvmHelpers.Commands.Command<Product>(RemoveItemFromCart);

            this.Products = new ObservableRangeCollection<Product>();
        }

        public bool IsCanSave
        {
            get
            {
                return isCanSave;

            }
            set
            {
                SetProperty(ref isCanSave, value);
            }

        }

        private string cartMessage;
        public string CartMessage
        {
            get
            {
                return cartMessage;
            }
            set
            {
                SetProperty(ref cartMessage, value);
            }
        }

        /// <summary>
        /// Number of detail rows loaded, not the sum of their quantities.
        /// </summary>
        int itemCount;
        public int ItemCount
        {
            get
            {
                return itemCount;
            }
            set 
            {
                SetProperty(ref itemCount, value);
            }
        }

        string displayItemCount;
        public string DisplayItemCount
        {
            get
            {
                return displayItemCount;
            }
            set
            {
                SetProperty(ref displayItemCount, value);
            }
        }

        private string userName;

        public string UserName
        {
            get { return userName; }
            set { SetProperty(ref userName, value); }
        }

        /// <summary>
        /// Writes every shown product's count back before closing, so edits are kept even without
        /// confirming.
        /// </summary>
        private async void ClosePopup()
        {
            if (Products != null)
            {
                var cartDetailSrv = new ShoppingCartDetailService();
                foreach (var item in Products)
                {
                    await cartDetailSrv.UpdateDetail(item);

                }
            }

            // Guards PopAllAsync so it is only called when a popup is actually open.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAllAsync();

            }

            // Broadcast on the App instance after popups are dismissed, so subscribers react once
            // the cart is gone.
            MessagingCenter.Send<App>((App)Application.Current, "ShoppingCartClosed");
        }

        /// <summary>
        /// When IsCanSave is false, because the cart is empty or not yet loaded, only an alert is
        /// shown; otherwise counts are saved, popups closed, and OrderInfoPage pushed.
        /// </summary>
        private async Task SaveCart()
        {
            if (IsCanSave)
            {
                if (Products != null)
                {
                    var cartDetailSrv = new ShoppingCartDetailService();
                    foreach (var item in Products)
                    {
                        await cartDetailSrv.UpdateDetail(item);

                    }
                }

                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await PopupNavigation.Instance.PopAllAsync();

                }

                // Pushed after the popups are popped, so the order page lands on the main page's
                // navigation stack.
                await Application.Current.MainPage.Navigation.PushAsync(new OrderInfoPage());
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("提醒", "請先加入商品", "確定");

            }
        }


        /// <summary>
        /// Keeps Count within 1 to 999; at 999 it returns without saving, e.g. 998 becomes 999 and
        /// is saved, 999 stays unchanged.
        /// </summary>
        private async void IncreaseProductCount(Product product)
        {
            if (product == null || product.Count == 999)
            {
                return;
            }

            product.Count++;

            // Covers a Count that was already above 999, e.g. 1000 becomes 1001 and is clamped
            // back to 999.
            if (product.Count > 999)
            {
                product.Count = 999;
            }

            //存入db更新數量
            var shoppingCartSrv = new ShoppingCartDetailService();
            await shoppingCartSrv.UpdateDetail(product);
        }

        /// <summary>
        /// At exactly 1 nothing is saved; a Count already below 1, e.g. 0, becomes -1 and is
        /// clamped up to 1 before saving.
        /// </summary>
        private async void ReduceProductCount(Product product)
        {
            if (product == null || product.Count == 1)
            {
                return;
            }

            product.Count--;

            // 使用者介面，1 ~ 999
            if (product.Count < 1)
            {
                product.Count = 1;
            }

            //存入db更新數量
            var shoppingCartSrv = new ShoppingCartDetailService();
            await shoppingCartSrv.UpdateDetail(product);
        }

        /// <summary>
        /// After deleting the row, the list is reloaded so Products, ItemCount, messages and
        /// IsCanSave match storage; removing the last item turns IsCanSave false.
        /// </summary>
        private async void RemoveItemFromCart(Product product)
        {
            if (product == null )
            {
                return;
            }

            var shoppingCartSrv = new ShoppingCartDetailService();
                       
            await shoppingCartSrv.RemoveDetail(product);

            await UpdateShoppingCartCount();

            await RefreshList();
        }


        Product selectedProduct;
        public Product SelectedProduct
        {
            get => selectedProduct;
            set => SetProperty(ref selectedProduct, value);
        }
        public AsyncCommand<Product> SelectedCommand { get; }


        async Task Selected(Product product)
        {
            if (product == null)
                return;

            await App.Current.MainPage.DisplayAlert("已選擇", product.ProductName, "確定");

        }

        /// <summary>
        /// If no cart main record exists, only the empty messages are set; Products, ItemCount and
        /// IsCanSave keep their previous values.
        /// </summary>
        public async Task GetLocalShoppingCart()
        {
            ShoppingCartMainService cmsvc = new ShoppingCartMainService();
            var cartMain = await cmsvc.GetShoppingCartMain();

            if (cartMain == null)
            { SetEmptyMessage(); }
            else
            {
                await GetShoppingCartDetail();
            }
        }

        public async Task GetShoppingCartDetail()
        {
            ShoppingCartDetailService dmsvc = new ShoppingCartDetailService();

            var items = await dmsvc.GetAllDetail();

            ItemCount = items.Count;

            // Cleared before the count check so rows from an earlier load do not remain when the
            // cart is now empty.
            Products.Clear();

            if (ItemCount > 0)
            {
                IsCanSave = true;
                CartMessage = "請確認品項與數量";
                DisplayItemCount = "共 " + ItemCount.ToString() + " 品項";

                Products.AddRange(items);
            }
            else
            {
                IsCanSave = false;
                SetEmptyMessage();
            }
        }

        void SetEmptyMessage()
        {
            CartMessage = "購物車目前是空的。請於[常購商品]、[商品列表]加入所需的品項。";
            // Emptied so no item count is displayed beside the empty-cart message.
            DisplayItemCount = string.Empty;
        }

        async Task RefreshList()
        {
            await GetShoppingCartDetail();
        }

        #region 顯示新增購物車人員
        /// <summary>
        /// UserName becomes empty when there is no logged-in customer or the customer has no user
        /// name.
        /// </summary>
        public async Task ShowCurrentUser()
        {
            customerService = new CustomerService();
            var customerInfo = await customerService.GetCurrentLoginCustomer();

            if (customerInfo == null || string.IsNullOrEmpty(customerInfo.UserName))
            {
                UserName = string.Empty;
            }
            else
            {
                UserName = customerInfo.UserName;
            }
        }
        #endregion 顯示新增購物車人員
    }
}
