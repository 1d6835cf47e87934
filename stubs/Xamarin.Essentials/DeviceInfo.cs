// Stand-in for Xamarin.Essentials' DeviceInfo.Platform (the served package's netstandard build
// only throws): a console run is on no known phone platform, so it reports Unknown.
namespace Xamarin.Essentials
{
    public readonly struct DevicePlatform
    {
        readonly string name;

        DevicePlatform(string name)
        {
            this.name = name;
        }

        public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");

        public override string ToString() => name ?? "Unknown";
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Unknown;
    }
}
