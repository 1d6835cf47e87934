// Stand-in for Xamarin.Essentials' FileSystem (the served package's netstandard build only
// throws): the app data folder of a console run.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        /// <summary>
        /// The folder named by BRARINEX_DATA_DIR, else ~/.brarinex; read on every call, so a test
        /// can point a run at its own folder. The folder is created when missing.
        /// </summary>
        public static string AppDataDirectory
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("BRARINEX_DATA_DIR");
                if (string.IsNullOrWhiteSpace(dir))
                {
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".brarinex");
                }
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }
}
