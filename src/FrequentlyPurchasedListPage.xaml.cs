/*
 * Code-behind for a page listing frequently purchased items: the constructor builds the XAML
 * layout and fills the Selecter control with six fixed category options. The remaining event
 * handlers either push pages onto the navigation stack, open popups through the popup service, or
 * toggle a tapped Frame's background between gray and a highlight color.
 */
using System;
using System.Collections.Generic;
using Rg.Plugins.Popup.Services;
using Brarinex.App.Model;
using Plugin.InputKit.Shared.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarinex.App
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FrequentlyPurchasedListPage : ContentPage
	{
		public FrequentlyPurchasedListPage()
		{
			// Must run before Selecter is touched, because it creates the named XAML elements.
			InitializeComponent();

			List<CategoryOption> cats = new List<CategoryOption>()
			{
				new CategoryOption()
				{
					Name = "內場"
				},
					new CategoryOption()
				{
					Name = "外場"
				},
					new CategoryOption()
				{
					Name = "吧檯"
				},
					new CategoryOption()
				{
					Name = "非食材"
				},
					new CategoryOption()
				{
					Name = "儲藏室"
				},
					new CategoryOption()
				{
					Name = "全部"
				}
			};
			// List order is the order the options appear in the control.
			Selecter.ItemsSource = cats;
		}
		private async void Return_Page(object sender, EventArgs e)
		{
			await Navigation.PopAsync();
		}
		private async void TapGestureRecognizer_Cart(object sender, EventArgs e)
		{
			await PopupNavigation.Instance.PushAsync(new CartPopupPage(), true);
		}
		private async void TapGestureRecognizer_SetProductCategoryPage(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new SetProductCategoryPage());
		}
		private async void TapGestureRecognizer_ImagePop(object sender, EventArgs e)
		{
			await PopupNavigation.Instance.PushAsync(new ImagePopupPage(), true);
		}
		private async void TapGestureRecognizer_Star_State(object sender, EventArgs e)
		{
			Frame butt = sender as Frame;
			// Only an exact #CCC match counts as off; any other color, including one set in XAML,
			// goes to gray on the first tap.
			if (butt.BackgroundColor == Color.FromHex("#CCC"))
			{
				/* 星星上色 */
				butt.BackgroundColor = Color.FromHex("#FFC166");
			}
			else
			{
				/* 星星退色 */
				butt.BackgroundColor = Color.FromHex("#CCC");
			}
		}
		private  void TapGestureRecognizer_Cart_State(object sender, EventArgs e)
		{
			Frame butt = sender as Frame;
			// Same toggle rule as the star handler, with red as the highlight.
			if (butt.BackgroundColor == Color.FromHex("#CCC"))
			{
				/* 紅色 */
				butt.BackgroundColor = Color.FromHex("#E50013");
			}
			else
			{
				/* 灰色 */
				butt.BackgroundColor = Color.FromHex("#CCC");
			}
		}
		/// <summary>
		/// Pushes a fresh instance of this same page, so each tap stacks another copy with its own
		/// category list.
		/// </summary>
		private async void TapGestureRecognizer_GoFrequentlyPurchasedListPage(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new FrequentlyPurchasedListPage());
		}
		private async void TapGestureRecognizer_GoFrequentlyPurchasedPage(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new FrequentlyPurchasedPage());
		}
	}
}
