/*
 * Request bodies: CategoryData puts one part into a customer's category, as the category popup
 * posts it, and SendQuoteRequest carries one quote line with its amount as text.
 */
namespace Brarinex.App.Model
{
    public class CategoryData
    {
        public string CUST_ID { set; get; }
        public string PART_NOX { set; get; }
        public string CATEGORY_ID { set; get; }
    }
    public class SendQuoteRequest
    {
        public string USER_GUID { set; get; }
        public string CUST_ID { set; get; }
        public string STOR_CDX { set; get; }
        public string DOCX_TYP { set; get; }
        public string DOCX_NOX { set; get; }
        public string ITEM_XXX { set; get; }
        public string PART_NOX { set; get; }
        public string PRODUCT_NAME { set; get; }
        public string UPCX_AMT { set; get; }
    }

}
