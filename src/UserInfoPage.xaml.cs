/*
 * Shows the current customer's details by binding the page to a UserInfoViewModel created in the
 * constructor. Each time the page appears, it subscribes to "ShoppingCartClosed" messages sent by
 * App, then loads the current customer and initializes the displayed info. OnDisappearing removes
 * that subscription, so the messages are only handled while the page is shown. A received message
 * refreshes the shopping cart count through the view model. The hardware back button is treated as
 * handled, so it does not navigate away from this page.
 */
using Brarinex.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarinex.App
{
    /// <summary>
    /// User Info Page Class
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserInfoPage : ContentPage
    {
        /// <summary>
        /// The single view model instance the constructor, the lifecycle methods and the cart-count
        /// handler all work on. It is also the binding context, so the page's bindings read the
        /// values those calls update.
        /// </summary>
        private UserInfoViewModel viewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserInfoPage"/> class.
        /// </summary>
        public UserInfoPage()
        {
            // Loads the compiled XAML layout; its bindings then resolve against the view model
            // assigned just below.
            InitializeComponent();

            this.viewModel = new UserInfoViewModel();
            this.BindingContext = this.viewModel;
        }

        /// <summary>
        /// Method for updaing the cart count
        /// </summary>
        private async void UpdateCartCount()
        {
            // Awaiting here lets the non-async messaging callback start the view model's cart
            // count refresh.
            await this.viewModel.UpdateShoppingCartCount();
        }

        /// <summary>
        /// Override for on appearing page
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Receives cart-closed messages while shown; OnDisappearing removes the subscription.
            MessagingCenter.Subscribe<App>(this, "ShoppingCartClosed", (App sender) =>
            {
                this.UpdateCartCount();
            });

            // The subscription is made before this await, so cart-closed messages that arrive
            // while the customer is still loading are already handled. The await keeps
            // InitUserInfo from running until the fetch has finished.
            await this.viewModel.GetCurrentCustomer();

            this.viewModel.InitUserInfo();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The sender type and message name must match the Subscribe call in OnAppearing
            // exactly, or the handler stays registered after the page is hidden.
            MessagingCenter.Unsubscribe<App>(this, "ShoppingCartClosed");
        }


        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();

            // Returning true reports the back press as handled, so the platform's default back
            // navigation does not run, whatever the base call returned.
            return true;
        }

        private void BuildLayout()
        {
            var returnButton = new Button();
            returnButton.SetBinding(Button.CommandProperty, nameof(UserInfoViewModel.ReturnCommand));

            var shoppingCartButton = new Button();
            shoppingCartButton.SetBinding(Button.CommandProperty, nameof(UserInfoViewModel.ShoppingCartCommand));

            var cartCountLabel = new Label();
            cartCountLabel.SetBinding(Label.TextProperty, nameof(UserInfoViewModel.CartCount));

            var header = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            header.Children.Add(returnButton, 0, 0);
            header.Children.Add(shoppingCartButton, 2, 0);
            header.Children.Add(cartCountLabel, 3, 0);

            var details = new StackLayout();

            details.Children.Add(CreateOptionalRow(
                nameof(UserInfoViewModel.IsNeedShowCompName),
                nameof(UserInfoViewModel.CompName)));

            var contactPersonLabel = new Label();
            contactPersonLabel.SetBinding(Label.TextProperty, nameof(UserInfoViewModel.ContactPerson));
            details.Children.Add(contactPersonLabel);

            details.Children.Add(CreateOptionalRow(
                nameof(UserInfoViewModel.IsNeedShowOptioN2),
                nameof(UserInfoViewModel.Phone1)));

            details.Children.Add(CreateOptionalRow(
                nameof(UserInfoViewModel.IsNeedShowOptioN3),
                nameof(UserInfoViewModel.Phone2)));

            details.Children.Add(CreateOptionalRow(
                nameof(UserInfoViewModel.IsNeedShowWeekDay),
                nameof(UserInfoViewModel.WeekDay)));

            details.Children.Add(CreateOptionalRow(
                nameof(UserInfoViewModel.IsNeedShowEmail),
                nameof(UserInfoViewModel.Email)));

            details.Children.Add(CreateOptionalRow(
                nameof(UserInfoViewModel.IsNeedShowPreWeekDay),
                nameof(UserInfoViewModel.PreWeekDay)));

            details.Children.Add(CreateOptionalRow(
                nameof(UserInfoViewModel.IsNeedShowRestDaySend),
                nameof(UserInfoViewModel.CanOrderOnHoliday)));

            details.Children.Add(CreateOptionalRow(
                nameof(UserInfoViewModel.IsNeedShowARXX_DDX),
                nameof(UserInfoViewModel.ARXX_DDX)));

            Content = new StackLayout
            {
                Children =
                {
                    header,
                    new ScrollView { Content = details }
                }
            };
        }

        private static View CreateOptionalRow(string visibilityPath, string textPath)
        {
            var row = new StackLayout();
            row.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);

            var valueLabel = new Label();
            valueLabel.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
            valueLabel.SetBinding(Label.TextProperty, textPath);
            row.Children.Add(valueLabel);

            return row;
        }
    }
}
