/*
 * Backs a form that resets a customer's password by SMS. The constructor fills account, name and
 * phone from the given customer, and ResetCustomerPWCommand checks the phone and posts the reset
 * request. Results and errors are reported through alerts posted to the UI thread.
 */
using System;
using System.Threading.Tasks;
using Brarinex.App.Model;
using Brarinex.App.Service;
using MvvmHelpers;
using MvvmHelpers.Commands;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Brarinex.App.ViewModels
{
    public class ResetCustomerPWViewModel : ViewModelBase
    {
        /// <summary>
        /// 重設密碼Command
        /// </summary>
        public AsyncCommand ResetCustomerPWCommand { get; set; }

        private Customer selectedCustomer;
        public Customer SelectedCustomer
        {
            get { return selectedCustomer; }
            set { SetProperty(ref selectedCustomer, value); }
        }

        private string userAcc;
        /// <summary>
        /// 客戶帳號欄位
        /// </summary>
        public string UserAcc
        {
            get { return userAcc; }
            set { SetProperty(ref userAcc, value); }
        }
        private string userName;
        /// <summary>
        /// 客戶名稱欄位
        /// </summary>
        public string UserName
        {
            get { return userName; }
            set { SetProperty(ref userName, value); }
        }
        private string userPhone;
        /// <summary>
        /// 客戶手機號碼欄位
        /// </summary>
        public string UserPhone
        {
            get { return userPhone; }
            set { SetProperty(ref userPhone, value); }
        }

        public ResetCustomerPWViewModel(Customer customer)
        {
            ResetCustomerPWCommand = new AsyncCommand(SendSMSToResetCustomerPW);

            SelectedCustomer = customer;

            if (SelectedCustomer != null)
            {
                UserName = SelectedCustomer.CUST_SNM;
                // The account is the store code and customer number joined with no separator:
                // STOR_CDX "A1" and CUST_NOX "023" give "A1023". It is shown again in the success
                // message.
                UserAcc = SelectedCustomer.STOR_CDX + SelectedCustomer.CUST_NOX;
                UserPhone = SelectedCustomer.MOBI_PHE;
            }
        }

        /// <summary>
        /// 傳送重設密碼簡訊
        /// </summary>
        /// <returns>Task</returns>
        private async Task SendSMSToResetCustomerPW()
        {
            try
            {
                // Only a 10-character number starting with 09 is accepted. "0912345678" passes,
                // while "912345678" or "09123456789" is rejected before any request is sent.
                if (string.IsNullOrEmpty(UserPhone))
                {
                    await Application.Current.MainPage.DisplayAlert("錯誤", "請重新確認客戶手機號碼", "關閉");
                    return;
                }
                else if (UserPhone.Length != 10 || !UserPhone.StartsWith("09"))
                {
                    await Application.Current.MainPage.DisplayAlert("錯誤", "請輸入正確的手機號碼格式", "關閉");
                    return;
                }
                var apiRequest = new ResetCustomerPWRequest()
                {
                    PHONE = UserPhone,
                    CUST_ID = SelectedCustomer.CUST_ID
                };
                // ConfigureAwait(false) lets the rest of this method continue off the UI thread,
                // which is why every alert below goes through Device.BeginInvokeOnMainThread.
                var contentResult = await ApiService.PostApiAsyncObjectResponse<string>("api/Customer/postResetPW", apiRequest).ConfigureAwait(false);
                if (contentResult != null)
                {
                    // The reply is compared with "success" regardless of case. Any other text, or
                    // no reply at all, is reported as a failed send.
                    if (contentResult.ToLower().Equals("success"))
                    {
                        // On success the popup is closed first, and then a confirmation naming the
                        // account and customer is shown.
                        ClosePopup();
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Application.Current.MainPage.DisplayAlert("", UserAcc + "-" + UserName + ":密碼已重設 !", "確定");
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Application.Current.MainPage.DisplayAlert("錯誤", "發送重設密碼訊息失敗", "關閉");
                        });
                    }
                    
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Application.Current.MainPage.DisplayAlert("錯誤", "發送重設密碼訊息失敗", "關閉");
                    });
                }
            }
            catch (Exception ex)
            {
                // Request and parsing errors end here, and their message is shown on the UI thread
                // like the other alerts.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert("錯誤", ex.Message ?? "", "關閉");
                });
            }
        }
    }
}
