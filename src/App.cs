using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]

namespace Brarinex.App
{
    /// <summary>
    /// The application: it starts on the sign-in page inside a NavigationPage, as Logout returns to it.
    /// </summary>
    public class App : Application
    {
        // XamlC resolves the XAML xct: prefix only in assemblies that this one references from code.
        static readonly System.Type ToolkitViews = typeof(Xamarin.CommunityToolkit.UI.Views.TabView);

        public App()
        {
            MainPage = new NavigationPage(new LoginPage())
            {
                BarBackgroundColor = Color.FromHex("#e50013"),
            };
        }
    }
}
