/*
 * Request bodies for passwords: one changes a password given the account and the old and new
 * values, and one asks for a reset by phone and customer id.
 */
namespace Brarinex.App.Model
{
    public class PasswdChangeModel
    {
        public string ACCOUNT { set; get; }
        public string OLDPASSWORD { set; get; }
        public string NEWPASSWORD { set; get; }
    }

    public class ResetCustomerPWRequest
    {
        public string PHONE { set; get; }
        public string CUST_ID { set; get; }
    }
}
