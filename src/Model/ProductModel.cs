using MvvmHelpers;
using SQLite;
using System.Collections.Generic;

namespace Brarinex.App.Model
{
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
