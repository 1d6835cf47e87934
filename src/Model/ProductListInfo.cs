namespace Brarinex.App.Model
{
    /// <summary>
    /// Product row as the server returns it. Price and sort key are strings and quantity is an int,
    /// so ordering by SORT_NO is textual: "10" comes before "9".
    /// </summary>
    public class ProductListInfo
    {
        /// <summary>
        /// 料號
        /// </summary>
        public string PART_NOX { get; set; }

        /// <summary>
        /// 產品名
        /// </summary>
        public string PART_NAM { get; set; }
        /// <summary>
        /// A second name field, kept beside PART_NAM.
        /// </summary>
        public string PRODUCT_NAME { get; set; }

        /// <summary>
        /// 單位
        /// </summary>
        public string UNIT_NAME { get; set; }

        /// <summary>
        /// 別名
        /// </summary>
        public string KNOWN_NAME { get; set; }

        /// <summary>
        /// 訂購數量
        /// </summary>
        public int SALE_QTY { get; set; }

        /// <summary>
        /// 圖示
        /// </summary>
        public string IMG_URL { get; set; }

        /// <summary>
        /// 售價
        /// </summary>
        public string APPR_CST { get; set; }

        /// <summary>
        /// 商店條碼
        /// </summary>
        public string STOR_UPC { get; set; }

        /// <summary>
        /// 櫃位條碼
        /// </summary>
        public string HEAD_UPC { get; set; }

        /// <summary>
        /// 是否顯示商品圖片(1.3.0)
        /// </summary>
        public bool SHOW_PIC { get; set; }

        /// <summary>
        /// 排序(日本意思)
        /// </summary>
        public string SORT_NO { get; set; }

        /// <summary>
        /// 分類
        /// </summary>
        public string CATEGORY_ID { get; set; }

    }
}
