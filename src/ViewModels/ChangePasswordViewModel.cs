/*
 * Checks a new password and its confirmation as they are typed, and on command sends the new
 * password to one of two login API endpoints. Each property setter runs its field check, so the
 * per-field messages update live. UpdatePassword runs both checks again before sending anything
 * and shows a loading indicator around the call. The constructor flag chooses between forced reset
 * and ordinary change. A forced reset clears the remembered-login preference at once and logs out
 * after the user confirms a successful reply.
 */
using Brarinex.App.Model;
using Brarinex.App.Service;
using MvvmHelpers;
using MvvmHelpers.Commands;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Brarinex.App.ViewModels
{
    public class ChangePasswordViewModel : ViewModelBase
    {
        public AsyncCommand UpdatePasswdCommand { get; set; }

        /// <summary>
        /// When isForceReset is true, the "IsRemember" preference is set to false immediately,
        /// before any password is sent.
        /// </summary>
        public ChangePasswordViewModel(bool isForceReset)
        {
            UpdatePasswdCommand = new AsyncCommand(UpdatePassword);
            // Both fields start empty, so both messages start as the required-field text.
            NewPasswdFormatCheck = "必填";
            CheckPasswdFormatCheck = "必填";
            IsForceReset = isForceReset;
            if (IsForceReset) Preferences.Set("IsRemember", false);
        }

        bool IsForceReset { get; }
        private string newPasswd;
        private string checkPasswd;

        public string NewPasswd
        {
            get { return newPasswd; }
            set
            {
                SetProperty(ref newPasswd, value);
                // The boolean result is discarded; the call is made to refresh
                // NewPasswdFormatCheck.
                IsNewPaswdInputValid();
            }
        }

        public string CheckPasswd
        {
            get { return checkPasswd; }
            set
            {
                SetProperty(ref checkPasswd, value);
                IsCheckPaswdInputValid();
            }
        }

        /// <summary>
        /// Invalid input sends nothing. ChangePW and ResetPW catch their own exceptions, so
        /// HideLoading is still reached after a failed request.
        /// </summary>
        private async Task UpdatePassword()
        {
            if (IsInputValid())
            {
                await ShowLoading();
                if (IsForceReset)
                {
                    await ResetPW();
                }
                else
                {
                    await ChangePW();
                }
                await HideLoading();
            }
        }

        public async Task ChangePW()
        {
            IsBusy = true;
            try
            {
                // The account comes from the customer or the user depending on IsCustomerLogin;
                // the old password is sent as an empty string.
                PasswdChangeModel passwdChangemodel = new PasswdChangeModel
                {
                    ACCOUNT = IsCustomerLogin? CurrentCustomer?.Account : CurrentUser?.ACCOUNT,
                    OLDPASSWORD = String.Empty,
                    NEWPASSWORD = NewPasswd

                };

                var result = await ApiService.PostApiAsyncObjectResponse<string>("api/Login/postChangePW", passwdChangemodel);


                // A null reply shows nothing; otherwise the server's text is shown and the button
                // choice is ignored.
                if (!(result is null))
                {
                    await Application.Current.MainPage.DisplayAlert("", result, "確定", "取消");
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

        public async Task ResetPW()
        {
            IsBusy = true;
            try
            {
                PasswdChangeModel passwdChangemodel = new PasswdChangeModel
                {                   
                    ACCOUNT = IsCustomerLogin ? CurrentCustomer?.Account : CurrentUser?.ACCOUNT,
                    OLDPASSWORD = String.Empty,
                    NEWPASSWORD = NewPasswd

                };


                var result = await ApiService.PostApiAsyncObjectResponse<string>("api/Login/postResetPW", passwdChangemodel);

                if (!(result is null))
                {
                    // Logout happens only when the user taps the confirm button and the reply is
                    // non-empty and does not contain 不存在.
                    if (await Application.Current.MainPage.DisplayAlert("", result, "確定", "取消"))
                    {
                        if (!string.IsNullOrEmpty(result) && !result.Contains("不存在"))
                        {
                            await Logout();
                        }
                    }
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

        private string newPasswdFormatCheck;
        public string NewPasswdFormatCheck
        {
            get { return newPasswdFormatCheck; }
            set { SetProperty(ref newPasswdFormatCheck, value); }
        }
        private string checkPasswdFormatCheck;
        public string CheckPasswdFormatCheck
        {
            get { return checkPasswdFormatCheck; }
            set { SetProperty(ref checkPasswdFormatCheck, value); }
        }

        /// <summary>
        /// Because &amp;&amp; short-circuits, the confirmation check and its message are skipped
        /// when the new password already fails.
        /// </summary>
        private bool IsInputValid()
        {
            if (IsNewPaswdInputValid() && IsCheckPaswdInputValid())
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private bool IsNewPaswdInputValid()
        {
            // Checked in order: empty, then shorter than 6 characters; e.g. "abc" gets the length
            // message and "abcdef" clears the message.
            if (string.IsNullOrEmpty(NewPasswd))
            {
                NewPasswdFormatCheck = "必填";
                return false;
            }
            else if (NewPasswd.Length < 6)
            {
                NewPasswdFormatCheck = "新密碼至少6個字元";
                return false;
            }
            else
            {
                NewPasswdFormatCheck = string.Empty;
                return true;
            }
        }

        private bool IsCheckPaswdInputValid()
        {
            if (string.IsNullOrEmpty(CheckPasswd))
            {
                CheckPasswdFormatCheck = "必填";
                return false;
            }
            else if (CheckPasswd.Length < 6)
            {
                CheckPasswdFormatCheck = "新密碼至少6個字元";
                return false;
            }
            else
            {
                CheckPasswdFormatCheck = string.Empty;
                // Compared only after the confirmation passes the empty and length checks, using
                // an ordinal, case-sensitive comparison. For example, "abcdef" against "abcdeg"
                // replaces the just-cleared message with the mismatch text and returns false.
                if (!string.Equals(NewPasswd, CheckPasswd))
                {
                    CheckPasswdFormatCheck = "新密碼與確認新密碼不相符";
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }
    }
}
