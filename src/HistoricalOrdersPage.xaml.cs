using Brarinex.App.Models;
using Brarinex.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarinex.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoricalOrdersPage : ContentPage
    {
        HistoricalOrderViewModel viewModel;

        public HistoricalOrdersPage()
        {
            InitializeComponent();

            viewModel = new HistoricalOrderViewModel();

            BindingContext = viewModel;

            viewModel.ShowCurrentUser();
        }

        private void OrderEditPopupClosed()
        {
            // The callbacks may arrive off the UI thread, so view-model work that touches bound
            // data is marshalled to the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await viewModel.GetHistoryOrderTotal();
                await viewModel.CancelEditMode();
            });
        }

        private void UpdateOrderList()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The total is awaited before the list is reset and reloaded, so the total is
                // refreshed first.
                await viewModel.GetHistoryOrderTotal();
                viewModel.ResetList();
                await viewModel.InitHistoryOrderPageData();
            });
        }

        /// <summary>
        /// async void: exceptions from GetCurrentCustomer are not observed by the caller.
        /// </summary>
        override protected async void OnAppearing()
        {
            base.OnAppearing();

            // Subscribed while the page is shown, with the page as subscriber, so a page left
            // behind is neither kept alive nor reloaded by later messages.
            MessagingCenter.Subscribe<App>(this, "UpdateHistoryOrderList", (App sender) =>
            {
                UpdateOrderList();
            });

            MessagingCenter.Subscribe<App>(this, "ShoppingCartClosed", (App sender) =>
            {
                UpdateCartCount();
            });


            MessagingCenter.Subscribe<App>(this, "OrderEditPopupClosed", (App sender) =>
            {
                OrderEditPopupClosed();
            });

            await viewModel.GetCurrentCustomer();

            UpdateOrderList();
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<App>(this, "UpdateHistoryOrderList");
            MessagingCenter.Unsubscribe<App>(this, "ShoppingCartClosed");
            MessagingCenter.Unsubscribe<App>(this, "OrderEditPopupClosed");

            base.OnDisappearing();
        }

        private async void UpdateCartCount()
        {
            await viewModel.UpdateShoppingCartCount();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true reports the back press as handled, so the hardware back button never
            // pops this page, whatever the base call does.
            base.OnBackButtonPressed();
            return true;
        }

        /// <summary>
        /// The field is assigned in InitializeComponent. Until that method has run, it is null.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Picker picker;

        /// <summary>
        /// The flag tells a missing view model apart from a real value. With a null source this
        /// returns (null, false) instead of (Command, true). A bound value that happens to be null
        /// or zero still reports true.
        /// </summary>
        static (global::MvvmHelpers.Commands.Command ReturnCommand, bool set) GetReturnCommand(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source) { var viewModel = source; if ((object)viewModel != null) { return (viewModel.ReturnCommand, true); } else { return default; } }
        /// <summary>
        /// When the source is null the assignment is dropped silently and no exception is raised.
        /// This applies to every setter in this list.
        /// </summary>
        static void SetReturnCommand(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source, global::MvvmHelpers.Commands.Command value) { var viewModel = source; if ((object)viewModel != null) { viewModel.ReturnCommand = value; return; } else { return; } }
        /// <summary>
        /// This returns the object whose property-change notifications should refresh the binding.
        /// Here that object is the view model itself, since every path is one level deep.
        /// </summary>
        static object ReturnCommandSource(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source) => source;
        static (global::MvvmHelpers.Commands.Command ShoppingCartCommand, bool set) GetShoppingCartCommand(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source) { var viewModel = source; if ((object)viewModel != null) { return (viewModel.ShoppingCartCommand, true); } else { return default; } }
        static void SetShoppingCartCommand(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source, global::MvvmHelpers.Commands.Command value) { var viewModel = source; if ((object)viewModel != null) { viewModel.ShoppingCartCommand = value; return; } else { return; } }
        static object ShoppingCartCommandSource(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source) => source;
        /// <summary>
        /// For an int the default pair is (0, false). Without the flag, a null view model could not
        /// be told apart from a cart holding zero items.
        /// </summary>
        static (int CartCount, bool set) GetCartCount(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source) { var viewModel = source; if ((object)viewModel != null) { return (viewModel.CartCount, true); } else { return default; } }
        static void SetCartCount(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source, int value) { var viewModel = source; if ((object)viewModel != null) { viewModel.CartCount = value; return; } else { return; } }
        static object CartCountSource(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source) => source;
        static (string UserName, bool set) GetUserName(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source) { var viewModel = source; if ((object)viewModel != null) { return (viewModel.UserName, true); } else { return default; } }
        static void SetUserName(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source, string value) { var viewModel = source; if ((object)viewModel != null) { viewModel.UserName = value; return; } else { return; } }
        static object UserNameSource(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source) => source;
        static (int OrderTotal, bool set) GetOrderTotal(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source) { var viewModel = source; if ((object)viewModel != null) { return (viewModel.OrderTotal, true); } else { return default; } }
        static void SetOrderTotal(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source, int value) { var viewModel = source; if ((object)viewModel != null) { viewModel.OrderTotal = value; return; } else { return; } }
        static object OrderTotalSource(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source) => source;
        static (int AddTotal, bool set) GetAddTotal(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source) { var viewModel = source; if ((object)viewModel != null) { return (viewModel.AddTotal, true); } else { return default; } }
        static void SetAddTotal(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source, int value) { var viewModel = source; if ((object)viewModel != null) { viewModel.AddTotal = value; return; } else { return; } }
        static object AddTotalSource(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source) => source;
        static (int CancelTotal, bool set) GetCancelTotal(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source) { var viewModel = source; if ((object)viewModel != null) { return (viewModel.CancelTotal, true); } else { return default; } }
        static void SetCancelTotal(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source, int value) { var viewModel = source; if ((object)viewModel != null) { viewModel.CancelTotal = value; return; } else { return; } }
        static object CancelTotalSource(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source) => source;
        static (string QueryProductName, bool set) GetQueryProductName(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source) { var viewModel = source; if ((object)viewModel != null) { return (viewModel.QueryProductName, true); } else { return default; } }
        static void SetQueryProductName(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source, string value) { var viewModel = source; if ((object)viewModel != null) { viewModel.QueryProductName = value; return; } else { return; } }
        static object QueryProductNameSource(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source) => source;
        /// <summary>
        /// DateTime is a value type, so a null source yields (default(DateTime), false). The flag,
        /// not the date, says whether a value was read.
        /// </summary>
        static (System.DateTime QueryStartDateTime, bool set) GetQueryStartDateTime(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source) { var viewModel = source; if ((object)viewModel != null) { return (viewModel.QueryStartDateTime, true); } else { return default; } }
        static void SetQueryStartDateTime(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source, System.DateTime value) { var viewModel = source; if ((object)viewModel != null) { viewModel.QueryStartDateTime = value; return; } else { return; } }
        static object QueryStartDateTimeSource(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source) => source;
        /// <summary>
        /// Nothing here checks that the end date comes after the start date. Each date is read and
        /// written on its own.
        /// </summary>
        static (System.DateTime QueryEndDateTime, bool set) GetQueryEndDateTime(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source) { var viewModel = source; if ((object)viewModel != null) { return (viewModel.QueryEndDateTime, true); } else { return default; } }
        static void SetQueryEndDateTime(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source, System.DateTime value) { var viewModel = source; if ((object)viewModel != null) { viewModel.QueryEndDateTime = value; return; } else { return; } }
        static object QueryEndDateTimeSource(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source) => source;
        /// <summary>
        /// This reads and replaces the whole collection reference. Adding or removing items inside
        /// the collection never goes through this setter.
        /// </summary>
        static (System.Collections.ObjectModel.ObservableCollection<global::Brarinex.App.Model.OrderStatus> OrderStatusList, bool set) GetOrderStatusList(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source) { var viewModel = source; if ((object)viewModel != null) { return (viewModel.OrderStatusList, true); } else { return default; } }
        static void SetOrderStatusList(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source, System.Collections.ObjectModel.ObservableCollection<global::Brarinex.App.Model.OrderStatus> value) { var viewModel = source; if ((object)viewModel != null) { viewModel.OrderStatusList = value; return; } else { return; } }
        static object OrderStatusListSource(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source) => source;
        /// <summary>
        /// SelectedOrderStatus is read and written separately from OrderStatusList. Nothing here
        /// requires the selected value to be one of the list's items.
        /// </summary>
        static (global::Brarinex.App.Model.OrderStatus SelectedOrderStatus, bool set) GetSelectedOrderStatus(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source) { var viewModel = source; if ((object)viewModel != null) { return (viewModel.SelectedOrderStatus, true); } else { return default; } }
        static void SetSelectedOrderStatus(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source, global::Brarinex.App.Model.OrderStatus value) { var viewModel = source; if ((object)viewModel != null) { viewModel.SelectedOrderStatus = value; return; } else { return; } }
        static object SelectedOrderStatusSource(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source) => source;
        /// <summary>
        /// Command properties use the same get and set path as data properties. Setting one to null
        /// through a null source does nothing.
        /// </summary>
        static (global::MvvmHelpers.Commands.AsyncCommand FilterCommand, bool set) GetFilterCommand(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source) { var viewModel = source; if ((object)viewModel != null) { return (viewModel.FilterCommand, true); } else { return default; } }
        static void SetFilterCommand(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source, global::MvvmHelpers.Commands.AsyncCommand value) { var viewModel = source; if ((object)viewModel != null) { viewModel.FilterCommand = value; return; } else { return; } }
        static object FilterCommandSource(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source) => source;
        /// <summary>
        /// Replacing HistoryOrderList swaps the collection the list view is bound to. Adding a
        /// range to the existing instance keeps the same reference and goes through its own change
        /// events instead.
        /// </summary>
        static (global::MvvmHelpers.ObservableRangeCollection<global::Brarinex.App.Model.HistoryOrderItem> HistoryOrderList, bool set) GetHistoryOrderList(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source) { var viewModel = source; if ((object)viewModel != null) { return (viewModel.HistoryOrderList, true); } else { return default; } }
        static void SetHistoryOrderList(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source, global::MvvmHelpers.ObservableRangeCollection<global::Brarinex.App.Model.HistoryOrderItem> value) { var viewModel = source; if ((object)viewModel != null) { viewModel.HistoryOrderList = value; return; } else { return; } }
        static object HistoryOrderListSource(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source) => source;
        static (global::MvvmHelpers.Commands.AsyncCommand LoadMoreCommand, bool set) GetLoadMoreCommand(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source) { var viewModel = source; if ((object)viewModel != null) { return (viewModel.LoadMoreCommand, true); } else { return default; } }
        static void SetLoadMoreCommand(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source, global::MvvmHelpers.Commands.AsyncCommand value) { var viewModel = source; if ((object)viewModel != null) { viewModel.LoadMoreCommand = value; return; } else { return; } }
        static object LoadMoreCommandSource(global::Brarinex.App.ViewModels.HistoricalOrderViewModel source) => source;

        private sealed partial class HistoryOrderItemTemplate
        {
            /// <summary>
            /// This holds the values resolved by enclosing binding scopes so nested bindings can
            /// reach them. The array is empty when there is no outer scope.
            /// </summary>
            internal object[] parentValues;
            /// <summary>
            /// This is a back-reference to the page that owns the scope. It lets bindings reach
            /// named elements such as picker.
            /// </summary>
            internal HistoricalOrdersPage root;
        }


        private sealed partial class HistoryOrderItemTemplate {

            /// <summary>
            /// Builds one history row in code: a card holding a 2-row by 4-column grid with icon,
            /// order number and date, status badge and copy button. The returned StackLayout is the
            /// template root, so the visual state group is attached to it.
            /// </summary>
            internal object LoadDataTemplate () {
                var layout = new StackLayout();

                // Overrides the Selected state so a selected row keeps a transparent background
                // instead of the platform's selection highlight.
                var commonStates = new VisualStateGroup { Name = "CommonStates" };
                var selected = new VisualState { Name = "Selected" };
                selected.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
                commonStates.States.Add(selected);
                VisualStateManager.GetVisualStateGroups(layout).Add(commonStates);

                var card = new Frame {
                    Margin = new Thickness(0, 0, 0, 10),
                    Padding = new Thickness(10),
                    HasShadow = false
                };

                var tap = new TapGestureRecognizer();
                // The row's binding context is the order item, so the command is looked up on the
                // nearest ancestor whose context is a HistoricalOrderViewModel; the item itself is
                // sent as the parameter.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("OrderDetailCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(HistoricalOrderViewModel))));
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                card.GestureRecognizers.Add(tap);

                var grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
                // Fixed widths of 50, 50 and 80 frame an auto-sized text column, so long order
                // numbers widen only column 1.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });

                var icon = new Image {
                    WidthRequest = 50,
                    Source = ImageSource.FromFile("index_menu_m3.png"),
                    Margin = new Thickness(0, 0, 5, 0)
                };
                Grid.SetRow(icon, 0);
                Grid.SetColumn(icon, 0);
                Grid.SetRowSpan(icon, 2);
                grid.Children.Add(icon);

                var orderNumber = new Label {
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold,
                    VerticalOptions = LayoutOptions.End
                };
                Grid.SetRow(orderNumber, 0);
                Grid.SetColumn(orderNumber, 1);
                orderNumber.SetBinding(Label.TextProperty, new Binding("DOCX_NOX"));
                grid.Children.Add(orderNumber);

                var orderDate = new Label { FontSize = 12 };
                Grid.SetRow(orderDate, 1);
                Grid.SetColumn(orderDate, 1);
                orderDate.SetBinding(Label.TextProperty, new Binding("DOCX_DTE"));
                grid.Children.Add(orderDate);

                // A 50x50 frame with corner radius 25 (half its size) renders as a circle; zero
                // padding keeps the label centred inside it.
                var statusBadge = new Frame {
                    WidthRequest = 50,
                    HeightRequest = 50,
                    CornerRadius = 25f,
                    Padding = new Thickness(0),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    HasShadow = false
                };
                Grid.SetRow(statusBadge, 0);
                Grid.SetColumn(statusBadge, 2);
                Grid.SetRowSpan(statusBadge, 2);
                // If the converter resource is not found, the cast yields null and the binding
                // applies OrderStatus without conversion.
                statusBadge.SetBinding(VisualElement.BackgroundColorProperty, new Binding("OrderStatus",
                    converter: FindResource("orderStatusBgColorConverter") as IValueConverter));

                var statusText = new Label {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    FontSize = 14
                };
                statusText.SetBinding(Label.TextProperty, new Binding("OrderStatus"));
                statusText.SetBinding(Label.TextColorProperty, new Binding("OrderStatus",
                    converter: FindResource("orderStatusTextColorConverter") as IValueConverter));
                statusBadge.Content = statusText;
                grid.Children.Add(statusBadge);

                // The background is given as RGBA fractions between 0 and 1, not 0 to 255 bytes.
                var copyButton = new Button {
                    Text = "複製訂單",
                    BackgroundColor = new Color(0.8980392217636108, 0, 0.07450980693101883, 1),
                    TextColor = new Color(1, 1, 1, 1),
                    VerticalOptions = LayoutOptions.Center,
                    CornerRadius = 20,
                    Padding = new Thickness(10, 0),
                    HorizontalOptions = LayoutOptions.End,
                    FontSize = 13
                };
                Grid.SetRow(copyButton, 0);
                Grid.SetColumn(copyButton, 3);
                Grid.SetRowSpan(copyButton, 2);
                // Uses the same ancestor lookup as the card tap, so a tap on the button goes to
                // CopyOrderCommand with the same order item.
                copyButton.SetBinding(Button.CommandProperty, new Binding("CopyOrderCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(HistoricalOrderViewModel))));
                copyButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                grid.Children.Add(copyButton);

                card.Content = grid;
                layout.Children.Add(card);
                return layout;
            }

            /// <summary>
            /// Searches parentValues in order and returns the first VisualElement resource match,
            /// then falls back to application resources; returns null when neither has the key.
            /// </summary>
            private object FindResource (string key) {
                if (parentValues != null) {
                    foreach (var parent in parentValues) {
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                            return value;
                    }
                }
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue;
                return null;
            }
        }
    }
}
