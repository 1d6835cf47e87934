/*
 * A product that serves both as a bindable object for the lists and as a SQLite row. The request
 * and response wrappers fetch products by store and customer. Only Count, IsAddToShoppingCart and
 * Category notify through SetProperty. Changes to any other property don't refresh bound views.
 */
using MvvmHelpers;
using SQLite;
using System.Collections.Generic;

namespace Brarinex.App.Model
{
    /// <summary>
    /// A product as the lists show it, and a row of the local shopping cart (keyed by ProductNo).
    /// </summary>
    public class Product : ObservableObject
    {
        int count;
        bool isAddToShoppingCart;
        string category;

        /// <summary>
        /// ProductNo is the table key, so a second row with the same number conflicts with the
        /// first instead of adding a line.
        /// </summary>
        [PrimaryKey]
        public string ProductNo { get; set; }
        public string ProductName { get; set; }
        public string ProductUnit { get; set; }
        public string Unit { get; set; }
        public string Description { get; set; }
        public string KnowName { get; set; }
        public string ApprCost { get; set; }
        public string StorUPCost { get; set; }
        public string HeadUPCost { get; set; }
        public string SortNo { get; set; }
        public string Image { get; set; }
        public bool IsFavorite { get; set; }
        public bool IsShowPic { get; set; }

        public int Count
        {
            get => count;
            // SetProperty stores the value and raises PropertyChanged only when it differs from
            // the current one.
            set => SetProperty(ref count, value);
        }

        public bool IsAddToShoppingCart
        {
            get => isAddToShoppingCart;
            set => SetProperty(ref isAddToShoppingCart, value);
        }

        public string Category
        {
            get => category;
            set => SetProperty(ref category, value);
        }
    }

    public class ProductParam
    {
        public string StoreNo { get; set; }
        public string CustomerNo { get; set; }
    }
   
    public class ProductResponse
    {
        public IEnumerable<Product> ProductList { get; set; }
    }
}
