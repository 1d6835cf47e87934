/*
 * Code-behind for a product list page: its handlers pop back, open the cart and image popups
 * through the shared PopupNavigation instance, toggle the colour of star and cart frames, and push
 * product pages onto the navigation stack.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarinex.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductListPage : ContentPage
    {
        public ProductListPage()
        {
            InitializeComponent();
        }

        async void Return_Page(System.Object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void TapGestureRecognizer_Cart(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PushAsync(new CartPopupPage());
        }

        async void TapGestureRecognizer_ImagePop  (object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PushAsync(new ImagePopupPage());
        }
        private void TapGestureRecognizer_Star_State(object sender, EventArgs e)
        {
            //關注
            var Star = sender as Frame;
            // Only an exact #CCC background counts as off; any other colour, including one set in
            // markup, turns grey on the first tap. The sender must be a Frame.
            if (Star.BackgroundColor == Color.FromHex("#CCC"))
            {
                Star.BackgroundColor = Color.FromHex("#FFC166");
            }
            else
            {
                Star.BackgroundColor = Color.FromHex("#CCC");
            }
        }

        private void TapGestureRecognizer_Cart_State(object sender, EventArgs e)
        {
            //購物車
            var cart = sender as Frame;
            // Same two-state toggle as the star, with red as the on colour.
            if (cart.BackgroundColor == Color.FromHex("#CCC"))
            {
                cart.BackgroundColor = Color.FromHex("#E50013");
            }
            else
            {
                cart.BackgroundColor = Color.FromHex("#CCC");
            }
        }
        //列表圖示轉換
        async void TapGestureRecognizer_GoProductListPage(object sender,EventArgs e)
        {
            // Each tap pushes a fresh instance, so repeated taps stack pages rather than reuse
            // this one.
            await Navigation.PushAsync(new ProductListPage());
        }
        async void TapGestureRecognizer_GoProductPage   (object sender,EventArgs e)
        {
           await Navigation.PushAsync(new ProductPage());
        }
    }
}
