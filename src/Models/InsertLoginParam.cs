/*
 * Pairs an account with the device id and FCM token strings.
 */
namespace Brarinex.App.Models
{
    public class InsertLoginParam
    {
        public string ACCOUNT { get; set; }
        public string DEVICE_ID { get; set; }
        public string FCM_TOKEN { get; set; }
    }
}
