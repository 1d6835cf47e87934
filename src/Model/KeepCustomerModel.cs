/*
 * Pairs a sales account and customer id with a boolean IsCommon flag.
 */
namespace Brarinex.App.Model
{
    public class KeepCustomerModel
    {
        public string SaleAccount { get; set; }
        public string CustomerId { get; set; }
        public bool IsCommon { get; set; }
    }


}
