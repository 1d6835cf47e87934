using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

using Brarinex.App.Converter;

namespace Brarinex.App
{
	public partial class HistoricalOrdersPage : ContentPage
	{
		/// <summary>
		/// Builds the whole page in code in this order: resources, title bar, user bar, three
		/// summary counters, query form, and an order list whose rows come from a separate template
		/// loader. No BindingContext is set here, so every binding path below resolves against
		/// whatever object the page later receives as its BindingContext.
		/// </summary>
		private void InitializeComponent ()
		{
			// Both colors are built here once and shared, so the title-bar badge, user bar,
			// summary block and query button all use the same accent color.
			var accentColor = new Color(0.8980392217636108d, 0d, 0.07450980693101883d, 1d);
			var pageBackgroundColor = new Color(0.9176470637321472d, 0.9176470637321472d, 0.9176470637321472d, 1d);

			// The two converters are registered by key before any content is created, so resource
			// lookups from this page or its descendants can find them.
			var resources = new ResourceDictionary ();
			resources.Add("orderStatusBgColorConverter", new OrderStatusBgColorConverter ());
			resources.Add("orderStatusTextColorConverter", new OrderStatusTextColorConverter ());
			Resources = resources;
			// The system back button is hidden, and the return image bound to ReturnCommand takes
			// its place in the custom title view.
			NavigationPage.SetHasBackButton(this, false);

			// Title bar
			var returnTap = new TapGestureRecognizer ();
			returnTap.SetBinding(TapGestureRecognizer.CommandProperty, "ReturnCommand");
			var returnImage = new Image { Source = "return_btn.png", HeightRequest = 30d };
			returnImage.GestureRecognizers.Add(returnTap);

			var titleLabel = new Label
			{
				Text = "歷史訂單",
				FontSize = 18d,
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = Color.White
			};
			// With grow 1, the title is the only title-bar item that takes the free space, so its
			// centered text sits between the return image and the cart.
			FlexLayout.SetGrow(titleLabel, 1f);

			var cartShoppingView = new AbsoluteLayout
			{
				HeightRequest = 40d,
				WidthRequest = 40d,
				Margin = new Thickness(0, 0, 5, 0)
			};
			var cartTap = new TapGestureRecognizer ();
			cartTap.SetBinding(TapGestureRecognizer.CommandProperty, "ShoppingCartCommand");
			cartShoppingView.GestureRecognizers.Add(cartTap);
			cartShoppingView.Children.Add(new Image { Source = "cart.png", HeightRequest = 40d });

			var cartCountLabel = new Label
			{
				FontSize = 12d,
				TextColor = Color.White,
				Padding = new Thickness(0),
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			cartCountLabel.SetBinding(Label.TextProperty, "CartCount");
			var cartCountFrame = new Frame
			{
				BackgroundColor = accentColor,
				Padding = new Thickness(0),
				HasShadow = false,
				CornerRadius = PlatformCornerRadius(7f, 7f),
				Content = cartCountLabel
			};
			AbsoluteLayout.SetLayoutFlags(cartCountFrame, AbsoluteLayoutFlags.PositionProportional);
			// With PositionProportional, only x and y are proportions, while the 16 by 16 size
			// stays absolute. In the 40 by 40 cart view, the badge lands at x = (40 − 16) × 0.8 =
			// 19.2 and y = (40 − 16) × 0.2 = 4.8, which puts it near the top-right of the cart
			// image.
			AbsoluteLayout.SetLayoutBounds(cartCountFrame, new Rectangle(0.8d, 0.2d, 16d, 16d));
			cartShoppingView.Children.Add(cartCountFrame);

			var headerLayout = new FlexLayout
			{
				Padding = new Thickness(0),
				AlignItems = FlexAlignItems.Center
			};
			headerLayout.Children.Add(returnImage);
			headerLayout.Children.Add(titleLabel);
			headerLayout.Children.Add(cartShoppingView);
			NavigationPage.SetTitleView(this, headerLayout);

			// User bar
			var userIconImage = new Image
			{
				Source = new FontImageSource
				{
					FontFamily = "fa-icon-solid",
					Glyph = "\uF007",
					Color = Color.White,
					Size = 14d
				}
			};
			var userNameLabel = new Label { FontSize = 14d, TextColor = Color.White };
			userNameLabel.SetBinding(Label.TextProperty, "UserName");

			var userFlexLayout = new FlexLayout { JustifyContent = FlexJustify.End };
			userFlexLayout.Children.Add(userIconImage);
			userFlexLayout.Children.Add(userNameLabel);

			var userBarLayout = new StackLayout
			{
				BackgroundColor = accentColor,
				Padding = new Thickness(2),
				Spacing = 0d
			};
			userBarLayout.Children.Add(userFlexLayout);

			// Order totals
			var orderTotalLayout = new StackLayout ();
			// Each of the three counter stacks starts from the same 1-unit basis and grows by the
			// same factor 1, so the leftover width is split evenly and the columns stay equal
			// whatever their numbers contain.
			FlexLayout.SetBasis(orderTotalLayout, new FlexBasis(1));
			FlexLayout.SetGrow(orderTotalLayout, 1f);
			orderTotalLayout.Children.Add(new Label
			{
				Text = "訂單總量",
				FontSize = 14d,
				TextColor = Color.White,
				HorizontalOptions = LayoutOptions.Center
			});
			var orderTotalLabel = new Label
			{
				FontSize = 30d,
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.White,
				HorizontalOptions = LayoutOptions.Center
			};
			orderTotalLabel.SetBinding(Label.TextProperty, "OrderTotal");
			orderTotalLayout.Children.Add(orderTotalLabel);

			var addTotalLayout = new StackLayout ();
			FlexLayout.SetBasis(addTotalLayout, new FlexBasis(1));
			FlexLayout.SetGrow(addTotalLayout, 1f);
			addTotalLayout.Children.Add(new Label
			{
				Text = "新建",
				FontSize = 14d,
				TextColor = Color.White,
				HorizontalOptions = LayoutOptions.Center
			});
			var addTotalLabel = new Label
			{
				FontSize = 30d,
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.White,
				HorizontalOptions = LayoutOptions.Center
			};
			addTotalLabel.SetBinding(Label.TextProperty, "AddTotal");
			addTotalLayout.Children.Add(addTotalLabel);

			var cancelTotalLayout = new StackLayout ();
			FlexLayout.SetBasis(cancelTotalLayout, new FlexBasis(1));
			FlexLayout.SetGrow(cancelTotalLayout, 1f);
			cancelTotalLayout.Children.Add(new Label
			{
				Text = "取消",
				FontSize = 14d,
				TextColor = Color.White,
				HorizontalOptions = LayoutOptions.Center
			});
			var cancelTotalLabel = new Label
			{
				FontSize = 30d,
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.White,
				HorizontalOptions = LayoutOptions.Center
			};
			cancelTotalLabel.SetBinding(Label.TextProperty, "CancelTotal");
			cancelTotalLayout.Children.Add(cancelTotalLabel);

			var summaryFlexLayout = new FlexLayout ();
			summaryFlexLayout.Children.Add(orderTotalLayout);
			summaryFlexLayout.Children.Add(addTotalLayout);
			summaryFlexLayout.Children.Add(cancelTotalLayout);

			var summaryLayout = new StackLayout
			{
				BackgroundColor = accentColor,
				Padding = new Thickness(20),
				Spacing = 0d
			};
			summaryLayout.Children.Add(summaryFlexLayout);

			// Query form
			var orderGridView = new Grid ();
			// There are four rows sized to their content, one for each labeled field: product
			// name, start date, end date and status.
			orderGridView.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			orderGridView.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			orderGridView.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			orderGridView.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			// The first column is fixed at 70 units for the captions. The second column uses the
			// default star width and takes the rest of the row. In the Children.Add calls below,
			// the arguments are column then row.
			orderGridView.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70) });
			orderGridView.ColumnDefinitions.Add(new ColumnDefinition ());

			orderGridView.Children.Add(new Label
			{
				Text = "商品名稱",
				FontSize = 13d,
				FontAttributes = FontAttributes.Bold,
				VerticalOptions = LayoutOptions.Center
			}, 0, 0);

			var productNameEntry = new Entry
			{
				Placeholder = "商品名稱",
				FontSize = 13d,
				TextColor = Color.Black
			};
			// Entry text, both dates and the picker selection use two-way bindings by default, so
			// user input is written back to the Query* and SelectedOrderStatus properties that
			// FilterCommand can read.
			productNameEntry.SetBinding(Entry.TextProperty, "QueryProductName");
			orderGridView.Children.Add(productNameEntry, 1, 0);

			orderGridView.Children.Add(new Label
			{
				Text = "下單起始日",
				FontSize = 13d,
				FontAttributes = FontAttributes.Bold,
				VerticalOptions = LayoutOptions.Center
			}, 0, 1);

			var startDatePicker = new DatePicker { FontSize = 13d };
			startDatePicker.SetBinding(DatePicker.DateProperty, "QueryStartDateTime");
			orderGridView.Children.Add(startDatePicker, 1, 1);

			orderGridView.Children.Add(new Label
			{
				Text = "下單結束日",
				FontSize = 13d,
				FontAttributes = FontAttributes.Bold,
				VerticalOptions = LayoutOptions.Center
			}, 0, 2);

			var endDatePicker = new DatePicker { FontSize = 13d };
			endDatePicker.SetBinding(DatePicker.DateProperty, "QueryEndDateTime");
			orderGridView.Children.Add(endDatePicker, 1, 2);

			orderGridView.Children.Add(new Label
			{
				Text = "訂單狀態",
				FontSize = 13d,
				FontAttributes = FontAttributes.Bold,
				VerticalOptions = LayoutOptions.Center
			}, 0, 3);

			// The picker is kept in a field rather than a local, so other members of the partial
			// class can reach it after construction.
			picker = new Picker
			{
				StyleId = "picker",
				Title = "訂單狀態",
				FontSize = 13d
			};
			picker.SetBinding(Picker.ItemsSourceProperty, "OrderStatusList");
			picker.SetBinding(Picker.SelectedItemProperty, "SelectedOrderStatus");
			// Each item in OrderStatusList is shown by its Status property, while SelectedItem
			// holds the whole item object.
			picker.ItemDisplayBinding = new Binding("Status");
			orderGridView.Children.Add(picker, 1, 3);

			var queryLabel = new Label
			{
				Text = "查詢",
				TextColor = Color.White,
				FontSize = 13d,
				HorizontalTextAlignment = TextAlignment.Center
			};
			var queryTap = new TapGestureRecognizer ();
			// The query "button" is a Frame holding a label, not a Button, so the tap gesture is
			// the only thing that runs FilterCommand.
			queryTap.SetBinding(TapGestureRecognizer.CommandProperty, "FilterCommand");
			var queryBgView = new Frame
			{
				BackgroundColor = accentColor,
				Padding = new Thickness(15, 5),
				HorizontalOptions = LayoutOptions.Center,
				HasShadow = false,
				Margin = new Thickness(0, 15, 0, 20),
				CornerRadius = PlatformCornerRadius(13f, 20f),
				Content = queryLabel
			};
			queryBgView.GestureRecognizers.Add(queryTap);

			// Order list
			var historyOrderView = new CollectionView
			{
				ItemsLayout = LinearItemsLayout.Vertical,
				RemainingItemsThreshold = 1,
				ItemsUpdatingScrollMode = ItemsUpdatingScrollMode.KeepScrollOffset,
				VerticalScrollBarVisibility = ScrollBarVisibility.Never
			};
			historyOrderView.SetBinding(ItemsView.ItemsSourceProperty, "HistoryOrderList");
			historyOrderView.SetBinding(ItemsView.RemainingItemsThresholdReachedCommandProperty, "LoadMoreCommand");

			var listLayout = new StackLayout
			{
				Padding = new Thickness(20),
				Spacing = 0d
			};

			var scrollContent = new StackLayout
			{
				Spacing = 0d,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = pageBackgroundColor
			};

			var scrollView = new ScrollView ();

			var rootLayout = new StackLayout
			{
				Spacing = 0d,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = pageBackgroundColor
			};

			// The loader gets the page as root, plus the chain of containers from the template up
			// to the page, listed innermost first: template, collection view, list stack, scroll
			// content, scroll view, root stack, page. That list must match the nesting built
			// below.
			var historyOrderTemplate = new DataTemplate ();
			var templateLoader = new HistoryOrderItemTemplate
			{
				root = this,
				parentValues = new object[] { historyOrderTemplate, historyOrderView, listLayout, scrollContent, scrollView, rootLayout, this }
			};
			((IDataTemplate)historyOrderTemplate).LoadTemplate = templateLoader.LoadDataTemplate;
			// The template's loader is set before the collection view is placed in the tree, so
			// every item the view realizes is created by LoadDataTemplate.
			historyOrderView.ItemTemplate = historyOrderTemplate;

			// Containers are filled innermost-first: the form, the button and the list go into the
			// padded stack, which sits under the summary inside the scroll view. The user bar
			// stays outside the scroll view, so it stays fixed at the top.
			listLayout.Children.Add(orderGridView);
			listLayout.Children.Add(queryBgView);
			listLayout.Children.Add(historyOrderView);

			scrollContent.Children.Add(summaryLayout);
			scrollContent.Children.Add(listLayout);
			scrollView.Content = scrollContent;

			rootLayout.Children.Add(userBarLayout);
			rootLayout.Children.Add(scrollView);
			Content = rootLayout;
		}

		private static float PlatformCornerRadius (float iOS, float android)
		{
			// Device.RuntimePlatform is compared against the iOS and Android constants. Any other
			// platform falls to the default case and gets a corner radius of 0, which means square
			// corners.
			switch (Device.RuntimePlatform)
			{
				case Device.iOS:
					return iOS;
				case Device.Android:
					return android;
				default:
					return 0f;
			}
		}
	}
}
