/*
 * Shows one pop-up news message and, when it is closed, records on the server that the customer
 * has read it. The constructor copies the message into bindable properties. ClosePopupCommand runs
 * ClosePopup, and so does the constructor when the message is null. ClosePopup pops every open
 * popup, then posts a read record keyed by the message's customer number and message ID.
 */
namespace Brarinex.App.ViewModels
{
    using MvvmHelpers;
    using MvvmHelpers.Commands;
    using System;
    using Brarinex.App.Model;
    using Brarinex.App.Service;
    using Xamarin.Forms;
    using Rg.Plugins.Popup.Services;
    using System.Threading.Tasks;
    using Brarinex.App.Cores;

    public class PopNewsViewModel : ViewModelBase
    {
        private Message currentMessage { get; set; }

        private DateTime displayDate;
        public DateTime DisplayDate
        {
            get => displayDate;
            set => SetProperty(ref displayDate, value);
        }

        private string messageTitle;
        public string MessageTitle
        {
            get => messageTitle;
            set => SetProperty(ref messageTitle, value);
        }

        private string messageContent;
        public string MessageContent
        {
            get => messageContent;
            set => SetProperty(ref messageContent, value);
        }

        public MvvmHelpers.Commands.Command ClosePopupCommand { get; set; }

        public PopNewsViewModel(Message msg)
        {
            ClosePopupCommand = new MvvmHelpers.Commands.Command(ClosePopup);

            if (msg == null)
            {
                ClosePopup();
                return;
            }

            currentMessage = msg;

            // DateTime.Parse uses the current culture and throws on text it cannot read. The value
            // goes into the backing field, so no change notification is raised for DisplayDate.
            displayDate = DateTime.Parse(currentMessage.UP_DATE);
            MessageTitle = currentMessage.MSG_TITLE;
            MessageContent = currentMessage.MSG_BODY;
        }

        /// <summary>
        /// Declared async void so it can be the command's action; the constructor's call to it is
        /// not awaited.
        /// </summary>
        private async void ClosePopup()
        {
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAllAsync();
            }
            await ShowLoading();
            //關閉時記錄客戶已讀此訊息
            await CreatePopNewsCustRead();
            await HideLoading();
        }

        private async Task CreatePopNewsCustRead()
        {
            // A second close while the post is running is dropped.
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            try
            {
                PopNewsCustRead CTB_APP_POPNEWS_CUSTREAD = new PopNewsCustRead
                {
                    CUST_ID = currentMessage.CUST_NOX,
                    POPNEWS_GUID = currentMessage.MSG_ID
                };

                string result = await ApiService.PostApiAsyncObjectResponse<string>("api/Login/postInsertPopNewsCustRead", CTB_APP_POPNEWS_CUSTREAD);
                // A non-null string reply is shown in an error alert; a null reply shows nothing.
                if (result != null)
                {
                    await Application.Current.MainPage.DisplayAlert("錯誤", result, "關閉");
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("錯誤", ex.Message ?? "", "關閉");
            }
            finally
            {
                IsBusy = false;
            }
        }

    }
}
