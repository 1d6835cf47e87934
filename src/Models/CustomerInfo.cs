/*
 * CustomerInfo is a SQLite row keyed by Account that keeps account credentials, device fields and
 * the full customer profile together in one flat record. It raises PropertyChanged only from the
 * DisplayWeekDays setter; every other property is an auto-property with no notification.
 * DisplayWeekDays builds a readable day list from WeekDay, not from the separate WEEK_DAYS
 * property, so the two strings can disagree.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SQLite;

namespace Brarinex.App.Models
{
    public class CustomerInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Scratch storage that the DisplayWeekDays getter overwrites on each read.
        /// </summary>
        private string displayWeekDays;
        /// <summary>
        /// Account is the primary key, so the table holds one row per account, and a second row
        /// with the same Account conflicts with the first.
        /// </summary>
        [PrimaryKey]
        public string Account { get; set; }
        public string PWD { get; set; }
        public string UserName { get; set; }
        public string DeviceId { get; set; }
        public bool Record { get; set; }
        public string UserType { get; set; }
        public string CustomerId { get; set; }
        public string StoreNo { get; set; }
        public string CustomerNo { get; set; }
        public string CustomerName { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// Comma-separated seven-slot flags that feed DisplayWeekDays; changing it raises no
        /// notification, so bound views of DisplayWeekDays do not refresh on their own.
        /// </summary>
        public string WeekDay { get; set; }
        /// <summary>
        /// Derived on every get; a value from the setter, or one loaded into the property, is
        /// replaced on the next read.
        /// </summary>
        public string DisplayWeekDays
        {
            get
            {
                if (string.IsNullOrEmpty(WeekDay))
                {
                    displayWeekDays = string.Empty;
                }
                else
                {
                    var objDays = WeekDay.Split(',');
                    // Anything but exactly seven parts, such as "1,0,1", yields an empty string.
                    if (objDays == null || objDays.Length != 7)
                    {
                        displayWeekDays = string.Empty;
                    }
                    else
                    {
                        // Only the exact text "1" picks a day; slot 0 is the Sunday label and slot
                        // 6 Saturday.
                        var strSun = objDays[0].Equals("1") ? "日," : string.Empty;
                        var strMon = objDays[1].Equals("1") ? "一," : string.Empty;
                        var strTues = objDays[2].Equals("1") ? "二," : string.Empty;
                        var strWed = objDays[3].Equals("1") ? "三," : string.Empty;
                        var strThur = objDays[4].Equals("1") ? "四," : string.Empty;
                        var strFri = objDays[5].Equals("1") ? "五," : string.Empty;
                        var strSat = objDays[6].Equals("1") ? "六," : string.Empty;
                        displayWeekDays = strSun + strMon + strTues + strWed + strThur + strFri + strSat;
                        // Drops the comma left by the last chosen day: "0,1,1,0,0,0,0" builds
                        // "一,二," and ends as "一,二".
                        if (displayWeekDays.EndsWith(","))
                        {
                            displayWeekDays = displayWeekDays.Remove(displayWeekDays.Length - 1);
                        }
                    }
                }
                return displayWeekDays;
            }
            set
            {
                displayWeekDays = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Nothing here sets these, so a new instance holds DateTime.MinValue until assigned.
        /// </summary>
        public DateTime CreateTime { get; set; }
        public DateTime UpdateTime { get; set; }
        public int AccountDay { get; set; }
        public string DOCX_NOX { get; set; }
        public string DOCX_TYP { get; set; }
        public string COMM_NAM { get; set; }
        public string COMM_TEL { get; set; }
        public string COMM_EXT { get; set; }
        public string COMM_TE2 { get; set; }
        public string COMM_EX2 { get; set; }
        public string MOBI_PHE { get; set; }
        public string COMM_FAX { get; set; }
        public string COMM_FA2 { get; set; }
        public string RESTDAY_SEND { get; set; }
        public string PREX_DAY { get; set; }
        public string LIMIT_TIME { get; set; }
        public string USER_GUID { get; set; }
        public string USER_TYPE { get; set; }
        public string USER_NAME { get; set; }
        public string STOCK_NO { get; set; }
        public string STOCK_NAME { get; set; }
        public string MOBILE { get; set; }
        public string TYPE { get; set; }
        public string LEGAL { get; set; }
        /// <summary>
        /// Nullable, so an absent value stays null rather than false, and the SQLite column accepts
        /// null.
        /// </summary>
        public bool? IS_SUSPENDED { get; set; }
        public bool? IS_LOCKED_OUT { get; set; }
        public bool? IS_PASSWORD_RESET { get; set; }
        public bool? IS_QUOTEUSER { get; set; }
        public string STOR_CDX { get; set; }
        public string CUST_NOX { get; set; }
        public string CUST_SNM { get; set; }
        public string CUST_NAM { get; set; }
        public string UNFX_NOX { get; set; }
        public string SHOP_ADR { get; set; }
        public string POST_CDX { get; set; }
        public string NDFX_ADR { get; set; }
        public string POST_CD2 { get; set; }
        public string RGNX_CDX { get; set; }
        public string EMLX_ADR { get; set; }
        public string CHAN_CDX { get; set; }
        public string CUST_GRD { get; set; }
        public string UNFX_NUM { get; set; }
        public string CHBI_TYP { get; set; }
        public string FOUQ_YNX { get; set; }
        public string DIST_MAN { get; set; }
        public string WEBX_ORD { get; set; }
        public string WEBX_QRY { get; set; }
        public string LINE_SEE { get; set; }
        public string APPX_ORD { get; set; }
        /// <summary>
        /// Separate from WeekDay; DisplayWeekDays never reads this one.
        /// </summary>
        public string WEEK_DAYS { get; set; }
        public string DATE_INFO { get; set; }
        public string CUST_ID { get; set; }
        public string FCMToken { get; set; }
        public string ARXX_DDX { get; set; }
        public bool? MCC_APP_FREESHIPSHOW { get; set; }
        public string WEB_URL { get; set; }
        public string SALE_MAN { get; set; }
        public string optioN1 { get; set; }
        public string optioN2 { get; set; }
        public string optioN3 { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the name, so the only call, in the DisplayWeekDays setter,
        /// reports DisplayWeekDays.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
