/*
 * Local SQLite tables for a quote cart: a header row keyed by store number holding customer and
 * account, and auto-numbered detail rows with part number and sale price. QuoteProduct adds a
 * price text to Product. RglCateModel is a category record with active flag and sort.
 */
using SQLite;

namespace Brarinex.App.Model
{
    public class QuoteCart
    {
        [PrimaryKey]
        public string StoreNo { get; set; }
        public string CustomerNo { get; set; }
        public string Account { get; set; }
    }

    public class QuoteCartDetail
    {
        /// <summary>
        /// Item is assigned by SQLite on insert, and detail rows carry no store number linking them
        /// to a header.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Item { get; set; }
        public string PartNo { get; set; }
        public double SalePrice { get; set; }
    }

    public class QuoteProduct:Product
    {
        public string SendPrice { get;set; }
    }

    public class RglCateModel
    {
        public string CATEGORY_ID { set; get; }
        public string CATEGORY_NAME { set; get; }
        public string CUST_ID { set; get; }
        public bool IS_ACTIVE { set; get; }
        public int SORT { set; get; }
    }


}
