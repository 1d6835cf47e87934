using System;
using System.Globalization;
using Xamarin.Forms;

namespace Brarinex.App.Converter
{
    /// <summary>
    /// Badge colour of a history order by its status label (HistoryOrderItem.OrderStatus).
    /// </summary>
    public class OrderStatusBgColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value as string)
            {
                case "新建": return Color.FromHex("#EBF2D8");
                case "修改中": return Color.FromHex("#FFC107");
                case "取消": return Color.FromHex("#CCC");
                default: return Color.FromHex("#EDEDED");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }

    /// <summary>
    /// Text colour of a history order's status label: cancelled orders are greyed out.
    /// </summary>
    public class OrderStatusTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => (value as string) == "取消" ? Color.White : Color.Black;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }

    /// <summary>
    /// Star of a customer: marked when Customer.IS_COMMON is "1" (a favourite).
    /// </summary>
    public class KeepCustomerMarkColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => (value as string) == "1" ? Color.FromHex("#FFC166") : Color.FromHex("#CCC");

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }

    /// <summary>
    /// Star of a product: marked when Product.Category is set (a usual product).
    /// </summary>
    public class FavoriteProductColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => string.IsNullOrEmpty(value as string) ? Color.FromHex("#CCC") : Color.FromHex("#FFC166");

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }

    /// <summary>
    /// Cart mark of a product: marked when Product.IsAddToShoppingCart is true.
    /// </summary>
    public class ShoppingCartMarkColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is bool added && added ? Color.FromHex("#E50013") : Color.FromHex("#CCC");

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }

    /// <summary>
    /// Row colour of a product list entry from a bool.
    /// </summary>
    public class ProductListStyleColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is bool marked && marked ? Color.FromHex("#E50013") : Color.FromHex("#CCC");

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
