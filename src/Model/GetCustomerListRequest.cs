/*
 * Request for one page of customers; PAGEINDEX, like every field, is sent as a string.
 */
namespace Brarinex.App.Model
{
    public class GetCustomerListRequest
    {
        public string SALE_MAN { get; set; }
        public string CUST_ID { get; set; }
        public string PAGEINDEX { get; set; }
        public string KEYWORD { get; set; }
        public string PHONE { get; set; }
    }
}
