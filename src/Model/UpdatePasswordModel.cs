/*
 * A request body that sets a new password for an account without the old one.
 */
namespace Brarinex.App.Model
{
    public class UpdatePasswordModel
    {
        public string Account { set; get; }
        public string NewPassword { set; get; }
    }
}
