using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Brarinex.App.ViewModels;
using Brarinex.App.Model;

namespace Brarinex.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoricalOrdersPage : ContentPage
    {
        public HistoricalOrdersPage()
        {
            InitializeComponent();
            var viewModel = new HistoricalOrdersViewModel();

            // The view model is handed this page's Navigation so its commands can push the
            // order-details page.
            viewModel.Navigation = this.Navigation;
            BindingContext = viewModel;

            HistoricalOrdersListView.ItemSelected += this.ItemSelected;
            // Both list views share one handler, so the sender decides which list's selection is
            // read and cleared.
            HistoricalOrdersListViewMonth.ItemSelected += this.ItemSelected;

        }

        void ItemSelected(System.Object sender, SelectedItemChangedEventArgs e)
        {
            var viewModel = BindingContext as HistoricalOrdersViewModel;
            var listView = sender as ListView;
            var order = listView.SelectedItem as HistoryOrderItem;
            if (order != null)
            {

                // Selection is cleared only when the command refuses, so an order that cannot be
                // opened never stays highlighted.
                bool? result = viewModel.OrderDetailCommand.CanExecute(e.SelectedItem);
                if (result == true)
                {
                    viewModel.OrderDetailCommand.Execute(order);
                    viewModel.OrderDetailCommand.Cancel();
                }
                else if (viewModel.OrderDetailCommand.CanExecute(e.SelectedItem) == false)
                {
                    listView.SelectedItem = null;
                }
            }
        }



        async void HandleScrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            if (e != null)
            {
                var viewModel = this.BindingContext as HistoricalOrdersViewModel;
                // Loads more only on a downward scroll that reaches the last item; upward scrolls
                // and partial scrolls do nothing.
                if (e.VerticalDelta > 0 && (e.LastVisibleItemIndex + 1) >= e.ItemsCount && viewModel != null)
                {
                    viewModel.LoadMoreCommand.Execute(null);
                }
            }
        }


    }
}
