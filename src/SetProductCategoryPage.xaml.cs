/*
 * Shows a XAML page bound to a SetProductCategoryViewModel, built either empty or from a given
 * category list.
 */
using System.Collections.Generic;
using Brarinex.App.ViewModels;
using Brarinex.App.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarinex.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetProductCategoryPage : ContentPage
    {
        SetProductCategoryViewModel viewModel;
        public SetProductCategoryPage()
        {
            InitializeComponent();
            this.viewModel = new SetProductCategoryViewModel();
            BindingContext = this.viewModel;
        }

        public SetProductCategoryPage(IEnumerable<ProductCategory> ProductCategoryList)
        {
            InitializeComponent();
            // The caller's category list goes straight to the view model.
            this.viewModel = new SetProductCategoryViewModel(ProductCategoryList);
            BindingContext = this.viewModel;
        }

        /// <summary>
        /// Returning true marks the back press as handled, so it never pops this page; the base
        /// result is ignored.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            return true;
        }
    }
}
