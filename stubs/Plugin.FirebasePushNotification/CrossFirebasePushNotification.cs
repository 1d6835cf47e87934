// Stand-in for the Plugin.FirebasePushNotification package (not served here): there is no push
// service on a console run, so CrossFirebasePushNotification.Current.Token is empty.
namespace Plugin.FirebasePushNotification
{
    public static class CrossFirebasePushNotification
    {
        public static FirebasePushNotificationManager Current { get; } = new FirebasePushNotificationManager();
    }

    public class FirebasePushNotificationManager
    {
        public string Token => string.Empty;
    }
}
