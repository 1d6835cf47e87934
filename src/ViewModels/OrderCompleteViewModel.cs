/*
 * Backs the order-complete screen. The constructor fills the order number and date from the
 * returned order info, picks the button text by whether an existing order was edited, and sets
 * IsFreeShipping from the first total-price entry. BackToMainCommand then goes back either to the
 * page that sits below the edit flow or to the navigation root.
 */
using Brarinex.App.Model;
using MvvmHelpers.Commands;
using System;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;

namespace Brarinex.App.ViewModels
{
    public class OrderCompleteViewModel : ViewModelBase
    {
        bool isNeedToShowCost;
        public bool IsNeedToShowCost
        {
            get { return isNeedToShowCost; }
            set { SetProperty(ref isNeedToShowCost, value); }
        }

        bool isEditMode;
        public bool IsEditMode
        {
            get { return isEditMode; }
            set { SetProperty(ref isEditMode, value); }
        }

        string btnText;
        public string BtnText
        {
            get { return btnText; }
            set { SetProperty(ref btnText, value); }
        }
        public AsyncCommand BackToMainCommand { get; set; }

        /// <summary>
        /// orderNo and its l_List_Total_Price are read directly and must not be null.
        /// IsFreeShipping is true only when the first entry's DIFFERENCE is above zero. A
        /// DIFFERENCE of 0, a negative value or an empty list all give false.
        /// </summary>
        public OrderCompleteViewModel(ReturnInfo orderNo, DateTime date, bool IsEdit)
        {
            HideLoading();
            BackToMainCommand = new AsyncCommand(BackToMain);

            OrderNo = orderNo.DOCX_NOX;
            Date = date;
            // Starts empty, and nothing in this class sets it otherwise.
            Cost = "";

            IsEditMode = IsEdit;

            if (IsEdit)
            {
                BtnText = "返回歷史訂單列表";
            }
            else
            {
                BtnText = "回首頁";
            }

            if (orderNo.l_List_Total_Price.Any() && orderNo.l_List_Total_Price[0].DIFFERENCE > 0)
            {
                IsFreeShipping = true;
            }
            else
            {
                IsFreeShipping = false;
            }

        }

        string orderNo;
        public string OrderNo
        {
            get { return orderNo; }
            set { SetProperty(ref orderNo, value); }
        }

        DateTime date;
        public DateTime Date
        {
            get { return date; }
            set { SetProperty(ref date, value); }
        }

        string cost;
        public string Cost
        {
            get { return cost; }
            set { SetProperty(ref cost, value); }
        }

        bool isFreeShipping;
        public bool IsFreeShipping
        {
            get { return isFreeShipping; }
            set { SetProperty(ref isFreeShipping, value); }
        }

        /// <summary>
        /// In edit mode the loop body runs once, for i = 1, and removes the page just below the
        /// top. PopAsync then removes the top. With a stack of A, B, C, this removes B, pops C and
        /// leaves A showing, so at least two pages must be on the stack. Otherwise PopToRootAsync
        /// returns straight to the first page.
        /// </summary>
        private async Task BackToMain()
        {            
            if (this.IsEditMode)
            {
                for (int i = 1; i < 2; i++)
                {
                    Application.Current.MainPage.Navigation.RemovePage(Application.Current.MainPage.Navigation.NavigationStack[Application.Current.MainPage.Navigation.NavigationStack.Count - 2]);
                }

                await Application.Current.MainPage.Navigation.PopAsync();
            }
            else
            {
                await Application.Current.MainPage.Navigation.PopToRootAsync();
            }

        } 
    }
}
