/*
 * Sends the running AppVersion and receives whether a newer version exists, with Google Play and
 * App Store links.
 */
namespace Brarinex.App.Model
{
    public class CheckAppVersionRequest
    {
        public string AppVersion { get; set; }
    }

    public class CheckAppVersionResponse
    {
        public bool HasNewVersion { get; set; }
        public string GooglePlayUrl { get; set; }
        public string AppStoreUrl { get; set; }
    }
}
