/*
 * Shows a customer's past orders, handing data and commands to a HistoricalOrderViewModel that is
 * also the binding context. While the page is shown, it listens for three app-wide messages. One
 * reloads the order total and list, one refreshes the cart count, and one leaves edit mode after
 * an order-edit popup closes. Each list row is built in code by a nested template: an order card
 * whose tap and copy button bind to commands on the view model found up the visual tree, with
 * status colours from converters looked up in parent resources, then in app resources.
 */
using Brarinex.App.Models;
using Brarinex.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarinex.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoricalOrdersPage : ContentPage
    {
        /// <summary>
        /// Created once in the constructor, so every message handler and every row's ancestor
        /// command binding work on this same instance.
        /// </summary>
        HistoricalOrderViewModel viewModel;

        public HistoricalOrdersPage()
        {
            InitializeComponent();

            viewModel = new HistoricalOrderViewModel();

            BindingContext = viewModel;

            // Runs after BindingContext is assigned, so values it sets reach bindings that are
            // already attached.
            viewModel.ShowCurrentUser();
        }

        private void OrderEditPopupClosed()
        {
            // BeginInvokeOnMainThread only queues the lambda and returns, so the message callback
            // does not wait for it. The total is awaited before edit mode is cancelled.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await viewModel.GetHistoryOrderTotal();
                await viewModel.CancelEditMode();
            });
        }

        private void UpdateOrderList()
        {
            // ResetList runs between the two awaits: the list is cleared only after the total has
            // been fetched, and just before the page data is loaded again.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await viewModel.GetHistoryOrderTotal();
                viewModel.ResetList();
                await viewModel.InitHistoryOrderPageData();
            });
        }

        /// <summary>
        /// Being async void, this returns to the framework at the first await. The subscriptions
        /// are registered before that await, so messages that arrive while the customer is being
        /// fetched are already handled.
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

            // Awaited before UpdateOrderList, so the order list is loaded only after the current
            // customer has been fetched.
            await viewModel.GetCurrentCustomer();

            UpdateOrderList();
        }

        /// <summary>
        /// Removes the three subscriptions made in OnAppearing by the same names and subscriber, so
        /// that the next appearance registers them again.
        /// </summary>
        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<App>(this, "UpdateHistoryOrderList");
            MessagingCenter.Unsubscribe<App>(this, "ShoppingCartClosed");
            MessagingCenter.Unsubscribe<App>(this, "OrderEditPopupClosed");

            base.OnDisappearing();
        }

        /// <summary>
        /// Called from a message callback without being awaited. Control returns to the callback at
        /// the first await.
        /// </summary>
        private async void UpdateCartCount()
        {
            await viewModel.UpdateShoppingCartCount();
        }

        protected override bool OnBackButtonPressed()
        {
            // The base result is discarded, and returning true tells the platform the back press
            // was handled, so the hardware back button does not pop this page.
            base.OnBackButtonPressed();
            return true;
        }

        /// <summary>
        /// The field is assigned in InitializeComponent. Until that method has run, it is null.
        /// </summary>
        private Picker picker;

        private sealed partial class HistoryOrderItemTemplate
        {
            /// <summary>
            /// Objects searched by FindResource in array order. The first match wins.
            /// </summary>
            internal object[] parentValues;
            internal HistoricalOrdersPage root;
        }


        private sealed partial class HistoryOrderItemTemplate {

            /// <summary>
            /// Builds a new StackLayout on each call, so every row gets its own controls. Bindings
            /// without a source resolve against the row item through the inherited binding context.
            /// </summary>
            internal object LoadDataTemplate () {
                var layout = new StackLayout();

                var commonStates = new VisualStateGroup { Name = "CommonStates" };
                var selected = new VisualState { Name = "Selected" };
                // Making the Selected state transparent stops a selected row from showing a
                // highlight background.
                selected.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
                commonStates.States.Add(selected);
                VisualStateManager.GetVisualStateGroups(layout).Add(commonStates);

                var card = new Frame {
                    Margin = new Thickness(0, 0, 0, 10),
                    Padding = new Thickness(10),
                    HasShadow = false
                };

                var tap = new TapGestureRecognizer();
                // FindAncestorBindingContext walks up to the first ancestor whose BindingContext
                // is a HistoricalOrderViewModel, so the command is the page-level one, while the
                // parameter "." passes this row's item.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("OrderDetailCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(HistoricalOrderViewModel))));
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                card.GestureRecognizers.Add(tap);

                var grid = new Grid();
                // Two rows of 35 each. The columns are 50, Auto, 50 and 80: the icon fills column
                // 0, the number and date stack in column 1, and the badge and button span both
                // rows in columns 2 and 3.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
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

                // A CornerRadius of 25 is half of the 50 by 50 size, so the frame draws as a
                // circle.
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
                // If neither lookup finds the key, FindResource returns null, and the binding runs
                // with no converter.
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
                // Uses the same ancestor lookup as the tap, so copying also goes through the
                // page's view model with the row item as its parameter.
                copyButton.SetBinding(Button.CommandProperty, new Binding("CopyOrderCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(HistoricalOrderViewModel))));
                copyButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                grid.Children.Add(copyButton);

                card.Content = grid;
                layout.Children.Add(card);
                return layout;
            }

            /// <summary>
            /// Checks each VisualElement in parentValues for the key in its own Resources
            /// dictionary, then the application's resources. It returns null when neither has the
            /// key.
            /// </summary>
            private object FindResource (string key) {
                if (parentValues != null) {
                    foreach (var parent in parentValues) {
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                            return value;
                    }
                }
                // The null check covers the case where no Application instance is set.
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue;
                return null;
            }
        }
    }
}
