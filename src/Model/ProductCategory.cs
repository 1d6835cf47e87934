/*
 * A customer's product category that raises PropertyChanged when its name, sort order, active flag
 * or selected flag is set, so bound lists refresh. Its CategoryId and CustomerId do not notify.
 * ToString yields the name. The two small classes carry the request by customer id and the
 * returned list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Brarinex.App.Model
{
    public class ProductCategory : INotifyPropertyChanged
    {
        private string categoryName;
        private int sort;
        private bool isActive;
        private bool isCategorySelected;

        public string CustomerId { get; set; }
        public string CategoryId { get; set; }
        public string CategoryName 
        {
            get { return categoryName; }
            set { 
                categoryName = value;
                // CallerMemberName fills in "CategoryName", so listeners learn which property
                // changed without a string literal.
                OnPropertyChanged();
            }
        }
        public int Sort
        {
            get { return sort; }
            set { 
                sort = value;
                OnPropertyChanged();
            }
        }
        public bool IsActive
        {
            get { return isActive; }
            set { 
                isActive = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// This returns the name as is, so an unnamed category displays as null.
        /// </summary>
        public override string ToString()
        { return this.CategoryName; }

        public bool IsCategorySelected
        {
            get { return isCategorySelected; }
            set 
            { 
                isCategorySelected = value; 
                // The event is raised on every set, even when the new value equals the old one.
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] String propertyName = "")
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public class ProductCategoryParam
    {
        public string CustomerId { get; set; }
    }

    public class ProductCategoryResponse
    {
        public IEnumerable<ProductCategory> ProductCategoryList { get; set; }
    }
}
