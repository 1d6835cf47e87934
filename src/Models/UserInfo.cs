/*
 * A plain user record with account, password and device fields but no CUST_ fields. Apart from
 * ACCOUNT, each property shares its name and type with one in CustomerInfo, including PWD, Record,
 * DeviceId and FCMToken; Record is a non-nullable bool that defaults to false.
 */
namespace Brarinex.App.Models
{
    public class UserInfo
    {
        public string ACCOUNT { get; set; }
        public string PWD { get; set; }
        public string USER_GUID { get; set; }
        public string USER_TYPE { get; set; }
        public string USER_NAME { get; set; }
        public string STOCK_NO { get; set; }
        public string STOCK_NAME { get; set; }
        public string MOBILE { get; set; }
        public string TYPE { get; set; }
        public string LEGAL { get; set; }
        public bool? IS_SUSPENDED { get; set; }
        public bool? IS_LOCKED_OUT { get; set; }
        public bool? IS_PASSWORD_RESET { get; set; }
        public bool? IS_QUOTEUSER { get; set; }
        public bool Record { get; set; }
        public string DeviceId { get; set; }
        public string FCMToken { get; set; }
        public string ARXX_DDX { get; set; }
        public bool? MCC_APP_FREESHIPSHOW { get; set; }
        public string WEB_URL { get; set; }
        public string optioN1 { get; set; }
        public string optioN2 { get; set; }
        public string optioN3 { get; set; }
    }
}
