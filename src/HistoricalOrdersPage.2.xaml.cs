namespace Brarinex.App
{
    [global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    [global::Xamarin.Forms.Xaml.XamlFilePath("HistoricalOrdersPage.xaml")]
    public partial class HistoricalOrdersPage : global::Xamarin.Forms.ContentPage
    {
        /// <summary>
        /// The field is assigned only in __InitComponentRuntime. Until that method has run, it is
        /// null.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Picker picker;

        /// <summary>
        /// LoadFromXaml must run first. Named elements exist in the page's name scope only after
        /// the markup has been loaded, so FindByName called earlier would find nothing.
        /// </summary>
        private void __InitComponentRuntime()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(HistoricalOrdersPage));
            // The string must match the x:Name given in HistoricalOrdersPage.xaml. If it does not,
            // picker is left without an element and later use of it fails.
            picker = this.FindByName<global::Xamarin.Forms.Picker>("picker");
        }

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

        private sealed partial class BindingScope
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
    }
}
