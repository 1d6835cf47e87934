// Stand-in for the Plugin.DeviceInfo package (not served here): CrossDeviceInfo.Current.Id, an id
// made once and kept in device-id.txt in the app data folder (Xamarin.Essentials' FileSystem).
using System;
using System.IO;
using Xamarin.Essentials;

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static DeviceInfoImplementation Current { get; } = new DeviceInfoImplementation();
    }

    public class DeviceInfoImplementation
    {
        static readonly object gate = new object();

        /// <summary>
        /// Read from the app data folder; the first call there writes a new GUID.
        /// </summary>
        public string Id
        {
            get
            {
                lock (gate)
                {
                    var path = Path.Combine(FileSystem.AppDataDirectory, "device-id.txt");
                    if (File.Exists(path))
                    {
                        var id = File.ReadAllText(path).Trim();
                        if (id.Length > 0)
                        {
                            return id;
                        }
                    }
                    var newId = Guid.NewGuid().ToString();
                    File.WriteAllText(path, newId);
                    return newId;
                }
            }
        }
    }
}
