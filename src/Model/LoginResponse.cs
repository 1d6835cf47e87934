/*
 * Carries only the UserType string returned for a login.
 */
namespace Brarinex.App.Model
{
    public class LoginResponse
    {
        public string UserType { get; set; }
    }
}
