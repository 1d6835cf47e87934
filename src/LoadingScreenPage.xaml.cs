/*
 * A full-screen popup page used as a loading screen; it stays open when the user taps its
 * background.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarinex.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingScreenPage : PopupPage
    {
        public LoadingScreenPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returning false tells Rg.Plugins.Popup not to close this page when the area outside its
        /// content is tapped.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            // 擋掉背景點擊事件
            return false;
        }
    }
}
