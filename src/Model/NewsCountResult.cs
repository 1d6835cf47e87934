/*
 * Request paged by CUST_NOX, STOR_CDX and PAGEINDEX; the reply gives total and unread counts as
 * strings.
 */
namespace Brarinex.App.Model
{
    public class NewsCountRequest
    {
        public string CUST_NOX { get; set; }
        public string STOR_CDX { get; set; }
        public string PAGEINDEX { get; set; }
    }
    public class NewsCountResult
    {
        public string TOTAL_COUNT { get; set; }
        public string UNREAD_COUNT { get; set; }
    }
}
