/*
 * Holds three string constants naming user types: Admin, Sale and Customer.
 */
namespace Brarinex.App.Models
{
    public class LoginType
    {
        public const string Admin = "Admin";
        public const string Sale = "Sale";
        public const string Customer = "Customer";
    }
}
