/*
 * Shows a popup for editing a history order and keeps it open until the code closes it. The
 * constructor builds a view model from the order and its detail lines, binds it and shows the
 * current user. Each time the page appears, it loads the current customer. When the page
 * disappears without a saved update, it sends a message through the app.
 */
using Brarinex.App.Model;
using Brarinex.App.ViewModels;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarinex.App
{
    /// <summary>
    /// 歷史訂單彈出修改頁面
    /// https://xamarin.github.io/XamarinCommunityToolkit/version/1.0.1/Popups/EnterpriseExample/
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderEditPopupPage
    {
        /// <summary>
        /// Created once in the constructor; both lifecycle hooks use it and assume it is set.
        /// </summary>
        private OrderEditViewModel viewModel;

        public OrderEditPopupPage(HistoryOrderItem orderItem, List<HistoryOrderDetailInfo> details)
        {
            //點擊PopUp外不關閉彈窗
            CloseWhenBackgroundIsClicked = false;
            InitializeComponent();

            viewModel = new OrderEditViewModel(orderItem, details);
            BindingContext = viewModel;
            viewModel.ShowCurrentUser();
        }

        //畫面出現HOOK
        protected override async void OnAppearing()
        {
            // Runs on every appearance, so the customer is reloaded each time the popup shows.
            await viewModel.GetCurrentCustomer();
        }

        //畫面離開HOOK
        protected override void OnDisappearing()
        {
            if (viewModel.IsOrderUpdate == false)
            {
                //沒有儲存訂單，回上一頁時發送訊息到該頁面
                //https://learn.microsoft.com/en-us/xamarin/xamarin-forms/app-fundamentals/messagingcenter?tabs=macos
                MessagingCenter.Send(Application.Current as App, "OrderEditPopupClosed");
            }

            base.OnDisappearing();
        }

        /// <summary>
        /// 當商品數量輸入框失去焦點，若尚未填寫數量則預設為1
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            var senderEntry = sender as Entry;

            if (senderEntry != null)
            {
                if (string.IsNullOrEmpty(senderEntry.Text))
                {
                    // A cleared field becomes "1", but whitespace such as " " is not empty, so it
                    // stays as typed.
                    senderEntry.Text = "1";
                }
            }
        }

        /// <summary>
        /// 實作禁止使用Android底部返回鍵
        /// </summary>
        /// <returns></returns>
        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();

            // Returning true marks the press as handled, so the popup stays open; the base result
            // is ignored.
            return true;
        }
    }
}
