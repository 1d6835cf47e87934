/*
 * Holds a product for an image popup. When GetImageUrl is called, it exposes that product's Image
 * as an ImageSource through ImageUrl.
 */
using Brarinex.App.Models;
using Brarinex.App.Service;
using MvvmHelpers;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Brarinex.App.Model;

namespace Brarinex.App.ViewModels
{
    public class ImagePopupViewModel : ViewModelBase
    {
        ImageSource imageUrl;
        Product selectedProduct;

        public ImagePopupViewModel()
        {
        }

        /// <summary>
        /// A null product leaves SelectedProduct unset, so GetImageUrl then returns without
        /// changing ImageUrl.
        /// </summary>
        public ImagePopupViewModel(Product product)
        {
            if (product != null)
            {
                SelectedProduct = product;
            }
        }

        public ImageSource ImageUrl
        {
            get => imageUrl;
            set
            {
                SetProperty(ref imageUrl, value);
            }
        }
        public Product SelectedProduct
        {
            get => selectedProduct;
            set
            {
                SetProperty(ref selectedProduct, value);
            }
        }
        /// <summary>
        /// Casts the product's Image to ImageSource. If the cast or any other step throws, the
        /// message is shown in an alert and ImageUrl keeps its previous value.
        /// </summary>
        public async Task GetImageUrl()
        {
            try
            {
                if (SelectedProduct == null)
                    return;

                ImageUrl = (ImageSource)SelectedProduct.Image;

            }
            catch (Exception ex)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("錯誤", ex.Message ?? "", "關閉");
            }
        }


    }
}
