/*
 * Backs the popup that shows a single message. The constructor copies the message's title, body
 * and parsed date into bindable properties. Closing clears every popup and then sends
 * UpdateMsgListAndCount from the App through MessagingCenter. SetMsgRead wraps UpdateMessageStatus
 * in show and hide loading: it posts the message id and marks the local message READ when the
 * reply contains "success".
 */
using Brarinex.App.Model;
using MvvmHelpers.Commands;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Brarinex.App.ViewModels
{
    public class MessageDetailViewModel : ViewModelBase
    {
        public MvvmHelpers.Commands.Command ClosePopupCommand { get; set; }

        private Model.Message currentMessage { get; set; }

        /// <summary>
        /// The close command is created first so it exists even on the null path. A null message
        /// closes the popups at once and leaves every property at its default. UP_DATE goes through
        /// DateTime.Parse, so text that does not parse as a date throws out of the constructor.
        /// </summary>
        public MessageDetailViewModel(Model.Message msg)
        {
            this.ClosePopupCommand = new MvvmHelpers.Commands.Command(ClosePopup);

            if (msg == null)
            {
                ClosePopup();
                return;
            }

            currentMessage = msg;

            displayDate = DateTime.Parse(currentMessage.UP_DATE);
            MessageTitle = currentMessage.MSG_TITLE;
            MessageContent = currentMessage.MSG_BODY;
        }

        private async void ClosePopup()
        {
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAllAsync(true);
            }

            // Sent every time the popup closes, whether or not the message was marked read.
            MessagingCenter.Send(Application.Current as App, "UpdateMsgListAndCount");
        }

        DateTime displayDate;
        public DateTime DisplayDate
        {
            get { return displayDate; }
            set { SetProperty(ref displayDate, value); }
        }

        string messageTitle;
        public string MessageTitle
        {
            get { return messageTitle; }
            set { SetProperty(ref messageTitle, value); }
        }

        string messageContent;
        public string MessageContent
        {
            get { return messageContent; }
            set { SetProperty(ref messageContent, value); }
        }

        #region API
        /// <summary>
        /// The endpoint takes a list of ids; here the list holds only this message's id. The
        /// lower-case check also accepts "Success" or "SUCCESS". Only the local object's READ is
        /// changed. IsBusy is reset in finally, so a failed call does not leave it set.
        /// </summary>
        private async Task UpdateMessageStatus()
        {
            IsBusy = true;

            try
            {
                var paramList = new List<UpdateMessageStatusParam>();

                paramList.Add(new UpdateMessageStatusParam()
                {
                    MessageId = currentMessage.MSG_ID
                });

                var response = await Service.ApiService.PostApiAsyncObjectResponse<string>("api/Message/updateMessageStatus", paramList);

                if (response != null && !string.IsNullOrEmpty(response))
                {

                    if (response != null && response.ToLower().Contains("success"))
                    {
                        currentMessage.READ = "true";
                    }

                }

            }
            catch (Exception ex)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("錯誤", ex.Message ?? "", "關閉");
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion

        public async Task SetMsgRead()
        {
            await ShowLoading();
            await UpdateMessageStatus();
            await HideLoading();
        }
    }
}
