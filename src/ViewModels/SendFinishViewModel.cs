/*
 * Backs the page shown after a quote is sent. It exposes the quotation text to display and a
 * command that returns to the root page.
 */
using System;
using System.Threading.Tasks;
using MvvmHelpers;
using MvvmHelpers.Commands;
using Xamarin.Forms;

namespace Brarinex.App.ViewModels
{
    public class SendFinishViewModel : ViewModelBase
    {
        /// <summary>
        /// 完成Command
        /// </summary>
        public AsyncCommand ActionCompletedCommand { get; set; }

        private string quotationNo;
        
        /// <summary>
        /// 報價單號
        /// </summary>
        public string QuotationNo
        {
            get { return quotationNo; }
            set { SetProperty(ref quotationNo, value); }
        }

        public SendFinishViewModel(string quotationNo)
        {
            ActionCompletedCommand = new AsyncCommand(BackToMainPage);

            // A null argument leaves QuotationNo unset.
            if(quotationNo != null)
            {
                QuotationNo = quotationNo;
            }
        }

        /// <summary>
        /// 返回最上層
        /// </summary>
        /// <returns></returns>
        private async Task BackToMainPage()
        {
            // Pops every page above the root of the main navigation stack.
            await Application.Current.MainPage.Navigation.PopToRootAsync();
        }
    }
}
