/*
 * Flat string request holding ACCOUNT plus the same nine fields as HistoryOrderInfo; dates such as
 * DOCX_DTE and SALE_DTE are passed as text, not DateTime.
 */
namespace Brarinex.App.Model
{
    public class GetUndevdaysRequest
    {
        public string ACCOUNT { get; set; }
        public string DOCX_NOX { get; set; }
        public string DOCX_DTE { get; set; }
        public string STOR_CDX { get; set; }
        public string ORDX_SRC { get; set; }
        public string ORDX_CST { get; set; }
        public string CUST_NOX { get; set; }
        public string DOCX_STS { get; set; }
        public string DOCX_RMK { get; set; }
        public string SALE_DTE { get; set; }
    }
}
