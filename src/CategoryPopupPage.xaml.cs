/*
 * Shows a popup whose bindings come from a view model built from the given product, category list
 * and source page name. Tapping the bound gesture pushes the order info page, and back presses are
 * reported as handled.
 */
using Brarinex.App.Model;
using Brarinex.App.ViewModels;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarinex.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CategoryPopupPage : PopupPage
    {
        CategoryPopupViewModel viewModel;

        public CategoryPopupPage(Product product, MvvmHelpers.ObservableRangeCollection<ProductCategory> ProductCategoryList, string FromPage)
        {
            // Set before InitializeComponent so the flag is already in place when the page's XAML
            // is loaded.
            Device.SetFlags(new string[] { "RadioButton_Experimental" });
            InitializeComponent();
            viewModel = new CategoryPopupViewModel(product, ProductCategoryList, FromPage);
            BindingContext = viewModel;
        }

        async void TapGestureRecognizer_GoOrderInfoPage(System.Object sender, System.EventArgs e)
        {
            await this.Navigation.PushAsync(new OrderInfoPage());
        }

        private void RadioButton_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            string categoryName = (string)(sender as RadioButton).Content;
        }

        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            // Returning true tells Xamarin.Forms the back press was handled, after the base
            // handler has run.
            return true;
        }
    }
}
