/*
 * Carries customer lookups: GetCustomerModel holds the query fields, GetCustomerResponse wraps the
 * returned CustomerList, and each Customer is a flat record of string fields. Customer raises
 * PropertyChanged only for IS_COMMON, WEEK_DAYS and DisplayWeekDays; every other property is a
 * plain auto-property that announces nothing when changed. DisplayWeekDays turns the
 * comma-separated WEEK_DAYS flags into a readable list of day labels, and the WEEK_DAYS setter
 * also raises DisplayWeekDays so bound views refresh both.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Brarinex.App.Model
{
    public class GetCustomerModel
    {
        public string SaleAccount { get; set; }
        public string Keyword { get; set; }
        public string Usage { get; set; }
    }
    public class Customer : INotifyPropertyChanged
    {
        private string isCommon;
        private string weekDays;
        /// <summary>
        /// Scratch storage for DisplayWeekDays; the getter overwrites it on every read, so it keeps
        /// no value between reads.
        /// </summary>
        private string displayWeekDays;

        public string SALE_MAN { get; set; }
        public string CUST_ID { get; set; }
        public string SORT_NO { get; set; }
        
        public string CUST_SNM { get; set; }
        public string PREX_DAY { get; set; }
        
        public string CUST_NOX { get; set; }
        public string STOR_CDX { get; set; }
        public string CUST_NAM { get; set; }
        public string UNFX_NOX { get; set; }
        public string COMM_NAM { get; set; }
        public string COMM_TEL { get; set; }
        public string COMM_EXT { get; set; }
        public string COMM_TE2 { get; set; }
        public string COMM_EX2 { get; set; }
        public string MOBI_PHE { get; set; }
        public string COMM_FAX { get; set; }
        public string COMM_FA2 { get; set; }
        public string SHOP_ADR { get; set; }
        public string POST_CDX { get; set; }
        public string NDFX_ADR { get; set; }
        public string POST_CD2 { get; set; }
        public string RGNX_CDX { get; set; }
        public string EMLX_ADR { get; set; }
        public string CHAN_CDX { get; set; }
        public string DOCX_TYP { get; set; }
        public string DOCX_NOX { get; set; }
        public string CUST_GRD { get; set; }
        public string UNFX_NUM { get; set; }
        public string CHBI_TYP { get; set; }
        public string FOUQ_YNX { get; set; }
        public string DIST_MAN { get; set; }
        public string WEBX_ORD { get; set; }
        public string WEBX_QRY { get; set; }
        public string LINE_SEE { get; set; }
        public string RESTDAY_SEND { get; set; }
        public string APPX_ORD { get; set; }
        public string TYPE { get; set; }
        public string LIMIT_TIME { get; set; }
        public string DATE_INFO { get; set; }
        /// <summary>
        /// Held as a string, not a bool; every assignment raises PropertyChanged, even when the
        /// value is unchanged.
        /// </summary>
        public string IS_COMMON
        {
            get { return isCommon; }
            set
            {
                isCommon = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// The setter notifies WEEK_DAYS and the DisplayWeekDays derived from it.
        /// </summary>
        public string WEEK_DAYS
        {
            get { return weekDays; }
            set
            {
                weekDays = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(DisplayWeekDays));
            }
        }
        /// <summary>
        /// Rebuilt from WEEK_DAYS on every get, so a value assigned through the setter is replaced
        /// on the next read; the setter only raises the notification.
        /// </summary>
        public string DisplayWeekDays
        {
            get
            {
                // Null or empty WEEK_DAYS yields an empty label rather than an error.
                if (string.IsNullOrEmpty(WEEK_DAYS))
                {
                    displayWeekDays = string.Empty;
                }
                else
                {
                    var objDays = WEEK_DAYS.Split(',');
                    // Exactly seven slots are required; "1,1" or an eight-part string gives an
                    // empty label instead of indexing past the array.
                    if (objDays == null || objDays.Length != 7)
                    {
                        displayWeekDays = string.Empty;
                    }
                    else
                    {
                        // Slot 0 maps to the Sunday label and slot 6 to Saturday; only the exact
                        // text "1" selects a day, so " 1" or "true" do not.
                        var strSun = objDays[0].Equals("1") ? "日," : string.Empty;
                        var strMon = objDays[1].Equals("1") ? "一," : string.Empty;
                        var strTues = objDays[2].Equals("1") ? "二," : string.Empty;
                        var strWed = objDays[3].Equals("1") ? "三," : string.Empty;
                        var strThur = objDays[4].Equals("1") ? "四," : string.Empty;
                        var strFri = objDays[5].Equals("1") ? "五," : string.Empty;
                        var strSat = objDays[6].Equals("1") ? "六," : string.Empty;
                        displayWeekDays = strSun + strMon + strTues + strWed + strThur + strFri + strSat;
                        // Each chosen label carries a trailing comma, so the last one is trimmed:
                        // "1,0,1,0,0,0,1" builds "日,二,六," and ends as "日,二,六"; all zeros leave an
                        // empty string and skip this step.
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

        public string optioN1 { get; set; }
        public string optioN2 { get; set; }
        public string optioN3 { get; set; }
        public string WEB_URL { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so WEEK_DAYS passes nameof only
        /// for the second, derived notification.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// CustomerList is not initialised here and stays null unless assigned.
    /// </summary>
    public class GetCustomerResponse
    {
        public List<Customer> CustomerList { get; set; }
    }
}
