using Brarinex.App.Data;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Brarinex.App.ViewModels;
using FFImageLoading.Forms;
using MvvmHelpers.Commands;

namespace Brarinex.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserInfoPage : ContentPage
    {
        /// <summary>
        /// Binding context is never set here; the x:DataType bindings need a UserInfoViewModel
        /// assigned elsewhere.
        /// </summary>
        public UserInfoPage()
        {
            InitializeComponent();
        }
    }
}
