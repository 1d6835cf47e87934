/*
 * A local SQLite cart line: an auto-numbered Item key, a part number and an integer quantity.
 */
using SQLite;

namespace Brarinex.App.Model
{
    public class ShoppingCartDetail
    {
        [PrimaryKey, AutoIncrement]
        public int Item { get; set; }
        public string PartNo { get; set; }
        public int SaleQty { get; set; }
    }
}
