/*
 * Request carrying a customer's identifiers with day settings: WEEK_DAYS uses the same
 * comma-separated seven-slot form that Customer.DisplayWeekDays parses, and IF_NOTIFY_SALE_MAN,
 * like every field, is text rather than a bool.
 */
namespace Brarinex.App.Models
{
    public class CustomerSetWeekRequest
    {
        public string CUST_ID { get; set; }
        public string STOR_CDX { get; set; }
        public string CUST_NOX { get; set; }
        public string CUST_SNM { get; set; }
        public string EMLX_ADR { get; set; }
        public string DOCX_TYP { get; set; }
        public string DOCX_NOX { get; set; }
        public string WEBX_ORD { get; set; }
        public string PREX_DAY { get; set; }
        public string RESTDAY_SEND { get; set; }
        public string IF_NOTIFY_SALE_MAN { get; set; }
        public string WEEK_DAYS { get; set; }
        public string ACCOUNT { get; set; }
    }
}
