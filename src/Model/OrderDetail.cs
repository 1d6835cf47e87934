using SQLite;

namespace Brarinex.App.Model
{
    /// <summary>
    /// Keyed by DOCX_NOX and ITEM_XXX together, so SQLite keeps one row per line of a document.
    /// </summary>
    public class OrderDetail
    {
        [Unique(Name = "DOCX_ITEM", Order = 1)]
        public string DOCX_NOX { get; set; }
        [Unique(Name = "DOCX_ITEM", Order = 2)]
        public int ITEM_XXX { get; set; }
        public string PART_NOX { get; set; }
        /// <summary>
        /// Quantity is a double here, while HistoryOrderDetailItem uses an int clamped to 1..999.
        /// </summary>
        public double SALE_QTY { get; set; }
        public int MERGE_ITEM_XXX { get; set; }
        public string MERGE_DOCX_NOX { get; set; }
    }

    /// <summary>
    /// Line of an order reply, with the quantity as a double.
    /// </summary>
    public class OrderDetailItem
    {
        public int Item { get; set; }
        public string PartNo { get; set; }
        public double SaleQty { get; set; }
    }
}
