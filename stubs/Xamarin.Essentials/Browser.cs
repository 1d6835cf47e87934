// Stand-in for Xamarin.Essentials' Browser (the served package's netstandard build only
// throws): a console run has no browser, so it prints the address it would open.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            Console.WriteLine("Browser: " + uri);
            return Task.CompletedTask;
        }

        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            return OpenAsync(uri.AbsoluteUri, launchMode);
        }
    }
}
