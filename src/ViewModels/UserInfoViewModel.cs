/*
 * Turns the current customer record into display values for a user info screen, each paired with a
 * flag saying whether it is non-empty. The base class loads CurrentCustomer when it is
 * constructed. InitUserInfo then copies the fields across, so it must run after that load has
 * finished or it leaves everything unset.
 */
using Brarinex.App.Service;
using Brarinex.App.Models;
using System;

namespace Brarinex.App.ViewModels
{
    public class UserInfoViewModel : ViewModelBase
    {
        #region 服務
        CustomerService customerService;
        #endregion

        #region 屬性
        /// <summary>
        /// Each IsNeedShow flag pairs with one display value below and is set to whether that value
        /// is non-empty, so a view can hide empty rows.
        /// </summary>
        private bool isNeedShowCompName;
        public bool IsNeedShowCompName
        {
            get { return isNeedShowCompName; }
            set { SetProperty(ref isNeedShowCompName, value); }
        }

        private bool isNeedShowOptioN1;
        public bool IsNeedShowOptioN1
        {
            get { return isNeedShowOptioN1; }
            set { SetProperty(ref isNeedShowOptioN1, value); }
        }

        private bool isNeedShowOptioN2;
        public bool IsNeedShowOptioN2
        {
            get { return isNeedShowOptioN2; }
            set { SetProperty(ref isNeedShowOptioN2, value); }
        }

        private bool isNeedShowOptioN3;
        public bool IsNeedShowOptioN3
        {
            get { return isNeedShowOptioN3; }
            set { SetProperty(ref isNeedShowOptioN3, value); }
        }

        private bool isNeedShowWeekDay;
        public bool IsNeedShowWeekDay
        {
            get { return isNeedShowWeekDay; }
            set { SetProperty(ref isNeedShowWeekDay, value); }
        }

        private bool isNeedShowEmail;
        public bool IsNeedShowEmail
        {
            get { return isNeedShowEmail; }
            set { SetProperty(ref isNeedShowEmail, value); }
        }

        private bool isNeedShowPreWeekDay;
        public bool IsNeedShowPreWeekDay
        {
            get { return isNeedShowPreWeekDay; }
            set { SetProperty(ref isNeedShowPreWeekDay, value); }
        }

        bool isNeedShowRestDaySend;
        public bool IsNeedShowRestDaySend
        {
            get { return isNeedShowRestDaySend; }
            set { SetProperty(ref isNeedShowRestDaySend, value); }
        }

        private bool isNeedShowARXX_DDX;
        public bool IsNeedShowARXX_DDX
        {
            get { return isNeedShowARXX_DDX; }
            set { SetProperty(ref isNeedShowARXX_DDX, value); }
        }

        /// <summary>
        /// These values are set only by InitUserInfo and stay null until it runs with a loaded
        /// customer.
        /// </summary>
        private string compName;
        public string CompName
        {
            get { return compName; }
            set { SetProperty(ref compName, value); }
        }

        private string contactPerson;
        public string ContactPerson
        {
            get { return contactPerson; }
            set { SetProperty(ref contactPerson, value); }
        }

        private string phone1;
        public string Phone1
        {
            get { return phone1; }
            set { SetProperty(ref phone1, value); }
        }

        private string phone2;
        public string Phone2
        {
            get { return phone2; }
            set { SetProperty(ref phone2, value); }
        }

        private string weekDay;
        public string WeekDay
        {
            get { return weekDay; }
            set { SetProperty(ref weekDay, value); }
        }

        private string email;
        public string Email
        {
            get { return email; }
            set { SetProperty(ref email, value); }
        }

        private string preWeekDay;
        public string PreWeekDay
        {
            get { return preWeekDay; }
            set { SetProperty(ref preWeekDay, value); }
        }

        /// <summary>
        /// Holds display text derived from RESTDAY_SEND, not the raw flag.
        /// </summary>
        private string canOrderOnHoliday;
        public string CanOrderOnHoliday
        {
            get { return canOrderOnHoliday; }
            set { SetProperty(ref canOrderOnHoliday, value); }
        }

        private int accountDay;
        public int AccountDay
        {
            get { return accountDay; }
            set { SetProperty(ref accountDay, value); }
        }

        private string arxx_ddx;
        public string ARXX_DDX
        {
            get { return arxx_ddx; }
            set { SetProperty(ref arxx_ddx, value); }
        }
        #endregion

        /// <summary>
        /// Constructing this also runs the base constructor, which starts loading the current
        /// customer without waiting for it.
        /// </summary>
        public UserInfoViewModel()
        {
            customerService = new CustomerService();
        }

        #region 方法
        /// <summary>
        /// 初始化客戶資訊
        /// </summary>
        public void InitUserInfo()
        {
            // CurrentCustomer is filled asynchronously by the base constructor and may still be
            // null here, in which case nothing is changed.
            if (CurrentCustomer != null)
            {
                // The short name wins, with CustomerName used when it is null or empty. For
                // example, CUST_SNM "" and CustomerName "X" give CompName "X" and make the name
                // visible.
                var compName = CurrentCustomer?.CUST_SNM;

                if (string.IsNullOrEmpty(compName))
                {
                    compName = CurrentCustomer?.CustomerName;
                }

                CompName = compName;
                IsNeedShowCompName = !string.IsNullOrEmpty(CompName);

                // ContactPerson, Phone1 and Phone2 come from optioN1, optioN2 and optioN3 in that
                // order.
                ContactPerson = CurrentCustomer?.optioN1;
                IsNeedShowOptioN1 = !string.IsNullOrEmpty(ContactPerson);

                Phone1 = CurrentCustomer?.optioN2;
                IsNeedShowOptioN2 = !string.IsNullOrEmpty(Phone1);

                Phone2 = CurrentCustomer?.optioN3;
                IsNeedShowOptioN3 = !string.IsNullOrEmpty(Phone2);

                WeekDay = CurrentCustomer?.DisplayWeekDays;
                IsNeedShowWeekDay = !string.IsNullOrEmpty(WeekDay);

                Email = CurrentCustomer?.Email;
                IsNeedShowEmail = !string.IsNullOrEmpty(Email);

                PreWeekDay = CurrentCustomer?.PREX_DAY;
                IsNeedShowPreWeekDay = !string.IsNullOrEmpty(PreWeekDay);

                // The row's visibility follows the raw value, while the yes/no text is always set.
                var restDaySend = CurrentCustomer?.RESTDAY_SEND;
                IsNeedShowRestDaySend = !string.IsNullOrEmpty(restDaySend);

                // Only an exact, case-sensitive "Y" gives "是" (yes). Any other value, including
                // "y", "N", empty or null, gives "否" (no).
                if (restDaySend != null && restDaySend.Equals("Y"))
                {
                    CanOrderOnHoliday = "是";
                }
                else
                {
                    CanOrderOnHoliday = "否";
                }

                ARXX_DDX = CurrentCustomer?.ARXX_DDX;
                IsNeedShowARXX_DDX = !string.IsNullOrEmpty(ARXX_DDX);
            }
        }
        #endregion
    }
}
