/*
 * Edits one customer's delivery weekdays in a popup. The constructor turns the customer's
 * WEEK_DAYS text, seven comma-separated flags starting with Sunday, into seven bool properties. It
 * falls back to all days on when the customer or the text is missing or the flag count is wrong.
 * UpdateDelivery rebuilds the text in the same order, writes it back to the customer, posts it to
 * the server under a loading indicator and then closes every open popup.
 */
using Brarinex.App.Models;
using Brarinex.App.Service;
using MvvmHelpers;
using MvvmHelpers.Commands;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;

namespace Brarinex.App.ViewModels
{
    public class DeliveryPopupViewModel : ViewModelBase
    {
        public MvvmHelpers.Commands.Command UpdateDeliveryCommand { get; set; }
        public AsyncCommand ClosePopupCommand { get; set; }
        private Model.Customer selectedCustomer;
        public Model.Customer SelectedCustomer
        {
            get => selectedCustomer;
            set => SetProperty(ref selectedCustomer, value);
        }
        /// <summary>
        /// The commands are created before any early return, so the popup still works when the days
        /// fall back to their defaults.
        /// </summary>
        public DeliveryPopupViewModel(Model.Customer customer)
        {
            UpdateDeliveryCommand = new MvvmHelpers.Commands.Command(UpdateDelivery);
            ClosePopupCommand = new AsyncCommand(ClosePopup);
            // Without a customer every day is switched on and SelectedCustomer stays null.
            if (customer == null)
            {
                ResetDays();
                return;
            }

            SelectedCustomer = customer;
            string weekDays = customer.WEEK_DAYS;

            if (string.IsNullOrEmpty(weekDays))
            {
                ResetDays();
                return;
            }

            // Exactly seven parts are required. "1,0,1" or an eight-part string falls back to all
            // days on instead of being read.
            string[] weekDay = weekDays.Split(',');
            if (weekDay == null || weekDay.Length != 7)
            {
                ResetDays();
                return;
            }
            // Only the exact text "1" switches a day on. "0,1,1,1,1,1,0" enables Monday to Friday,
            // and a part such as " 1" or "Y" counts as off.
            IsSundayEnable = weekDay[0].Equals("1") ? true : false;
            IsMondayEnable = weekDay[1].Equals("1") ? true : false;
            IsTuesdayEnable = weekDay[2].Equals("1") ? true : false;
            IsWednesdayEnable = weekDay[3].Equals("1") ? true : false;
            IsThursdayEnable = weekDay[4].Equals("1") ? true : false;
            IsFridayEnable = weekDay[5].Equals("1") ? true : false;
            IsSaturdayEnable = weekDay[6].Equals("1") ? true : false;

        }

        /// <summary>
        /// The default for every missing or malformed input is all seven days on.
        /// </summary>
        private void ResetDays()
        {
            IsSundayEnable = true;
            IsMondayEnable = true;
            IsTuesdayEnable = true;
            IsWednesdayEnable = true;
            IsThursdayEnable = true;
            IsFridayEnable = true;
            IsSaturdayEnable = true;
        }

        /// <summary>
        /// Builds the flags Sunday first, matching the constructor's order, so Monday to Friday
        /// gives "0,1,1,1,1,1,0". It is async void because the synchronous Command calls it, so the
        /// command returns before the save finishes.
        /// </summary>
        private async void UpdateDelivery()
        {
            string weekOfDays = string.Empty;
            weekOfDays += IsSundayEnable ? "1" : "0";
            weekOfDays += "," + (IsMondayEnable ? "1" : "0");
            weekOfDays += "," + (IsTuesdayEnable ? "1" : "0");
            weekOfDays += "," + (IsWednesdayEnable ? "1" : "0");
            weekOfDays += "," + (IsThursdayEnable ? "1" : "0");
            weekOfDays += "," + (IsFridayEnable ? "1" : "0");
            weekOfDays += "," + (IsSaturdayEnable ? "1" : "0");

            // The customer is updated locally before the request, so the list shows the new days
            // even if saving fails. Without a customer there is nothing to update.
            if (SelectedCustomer != null)
            {
                SelectedCustomer.WEEK_DAYS = weekOfDays;
                SelectedCustomer.DisplayWeekDays = weekOfDays;
            }
            // The popup closes after the save attempt whether the request succeeded or failed; a
            // failure shows its alert first.
            await SaveCustomer();

            await ClosePopup();
        }

        private async Task SaveCustomer()
        {
            await ShowLoading();
            await SetWeekDay();
            await HideLoading();
        }

        /// <summary>
        /// Pops every popup on the stack, not just this one. The count check avoids calling
        /// PopAllAsync on an empty stack.
        /// </summary>
        private async Task ClosePopup()
        {
            if (PopupNavigation.Instance.PopupStack.Count > 0)
                await PopupNavigation.Instance.PopAllAsync();
        }

        private bool isSundayEnable;
        public bool IsSundayEnable
        {
            get => isSundayEnable;
            set => SetProperty(ref isSundayEnable, value);
        }

        private bool isMondayEnable;
        public bool IsMondayEnable
        {
            get => isMondayEnable;
            set => SetProperty(ref isMondayEnable, value);
        }

        private bool isTuesdayEnable;
        public bool IsTuesdayEnable
        {
            get => isTuesdayEnable;
            set => SetProperty(ref isTuesdayEnable, value);
        }

        private bool isWednesdayEnable;
        public bool IsWednesdayEnable
        {
            get => isWednesdayEnable;
            set => SetProperty(ref isWednesdayEnable, value);
        }

        private bool isThursdayEnable;
        public bool IsThursdayEnable
        {
            get => isThursdayEnable;
            set => SetProperty(ref isThursdayEnable, value);
        }

        private bool isFridayEnable;
        public bool IsFridayEnable
        {
            get => isFridayEnable;
            set => SetProperty(ref isFridayEnable, value);
        }

        private bool isSaturdayEnable;
        public bool IsSaturdayEnable
        {
            get => isSaturdayEnable;
            set => SetProperty(ref isSaturdayEnable, value);
        }

        /// <summary>
        /// The IsBusy check skips a save started while another is running, and the finally block
        /// clears the flag even when the request throws.
        /// </summary>
        private async Task SetWeekDay()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // Sends the string that UpdateDelivery has just written into the customer. With no
                // customer, both fields go out null.
                CustomerSetWeekRequest request = new CustomerSetWeekRequest()
                {
                    CUST_ID = SelectedCustomer?.CUST_ID,
                    WEEK_DAYS = SelectedCustomer?.WEEK_DAYS,
                };

                var response = await ApiService.PostApiAsyncObjectResponse<string>("api/Quote/postSetWeekDay", request);
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("錯誤", ex.Message + "", "關閉");
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
