/*
 * Login credentials plus device identity: System, UUID and FCM_TOKEN, all carried as plain
 * strings.
 */
namespace Brarinex.App.Model
{
    public class LoginModel
    {
        public string Account { get; set; }
        public string Password { get; set; }
        public string System { get; set; }
        public string UUID { get; set; }
        public string FCM_TOKEN { get; set; }
    }
}
