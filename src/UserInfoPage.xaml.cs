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
        private UserInfoViewModel viewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserInfoPage"/> class.
        /// </summary>
        public UserInfoPage()
        {
            InitializeComponent();

            this.viewModel = new UserInfoViewModel();
            this.BindingContext = this.viewModel;

            // The subscription is never removed, so this page keeps receiving cart-closed messages
            // while App holds it.
            MessagingCenter.Subscribe<App>((App)Application.Current, "ShoppingCartClosed", (App sender) =>
            {
                this.UpdateCartCount();
            });
        }

        /// <summary>
        /// Method for updaing the cart count
        /// </summary>
        private async void UpdateCartCount()
        {
            await this.viewModel.UpdateShoppingCartCount();
        }

        /// <summary>
        /// Override for on appearing page
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Awaited first so InitUserInfo reads the freshly loaded customer on every appearance,
            // not a stale one.
            await this.viewModel.GetCurrentCustomer();

            this.viewModel.InitUserInfo();
        }


        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();

            // Returning true marks the back press as handled, so the platform never pops this
            // page; the base call only runs its default logic and its result is discarded.
            return true;
        }
    }
}
