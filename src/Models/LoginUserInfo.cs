/*
 * A plain login-result record holding user, store and customer fields as flat properties. Apart
 * from ACCOUNT, whose counterpart in CustomerInfo is Account, every property here has a property
 * of the same name and type in CustomerInfo.
 */
namespace Brarinex.App.Models
{
    public class LoginUserInfo
    {
        /// <summary>
        /// Upper-case here but Account in CustomerInfo, so a mapping by exact name skips it.
        /// </summary>
        public string ACCOUNT { get; set; }
        public string USER_GUID { get; set; }
        public string USER_TYPE { get; set; }
        public string USER_NAME { get; set; }
        public string STOCK_NO { get; set; }
        public string STOCK_NAME { get; set; }
        public string MOBILE { get; set; }
        public string TYPE { get; set; }
        public string LEGAL { get; set; }
        /// <summary>
        /// Nullable, so null is a third state beside true and false; checks must handle it, for
        /// example with == true.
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
        /// <summary>
        /// Raw comma-separated day flags; CustomerInfo derives its readable day list from WeekDay,
        /// not from WEEK_DAYS.
        /// </summary>
        public string WEEK_DAYS { get; set; }
        /// <summary>
        /// Text, not a number, like LIMIT_TIME and DATE_INFO below.
        /// </summary>
        public string PREX_DAY { get; set; }
        public string LIMIT_TIME { get; set; }
        public string DATE_INFO { get; set; }
        public string CUST_ID { get; set; }
        public string ARXX_DDX { get; set; }
        public bool? MCC_APP_FREESHIPSHOW { get; set; }
        public string WEB_URL { get; set; }
        public string SALE_MAN { get; set; }
        /// <summary>
        /// The optioN1 to optioN3 spelling matches Customer, CustomerListItem, CustomerInfo and
        /// UserInfo exactly.
        /// </summary>
        public string optioN1 { get; set; }
        public string optioN2 { get; set; }
        public string optioN3 { get; set; }
    }
}
