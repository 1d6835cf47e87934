/*
 * A plain, non-notifying customer list record with every property name of Customer except
 * DisplayWeekDays, plus ARXX_DDX and MCC_APP_FREESHIPSHOW. Unlike in Customer, IS_COMMON and
 * WEEK_DAYS are ordinary auto-properties, so changing them raises no event.
 */
namespace Brarinex.App.Models
{
    public class CustomerListItem
    {
        public string SALE_MAN { get; set; }
        public string CUST_ID { get; set; }
        /// <summary>
        /// A string, so any ordering by it is textual: "10" sorts before "9".
        /// </summary>
        public string SORT_NO { get; set; }
        /// <summary>
        /// Text here, while KeepCustomerModel.IsCommon is a bool; this class does no conversion
        /// between them.
        /// </summary>
        public string IS_COMMON { get; set; }
        public string CUST_SNM { get; set; }
        public string PREX_DAY { get; set; }
        /// <summary>
        /// Raw comma-separated seven-slot day flags kept as received; no readable label is derived
        /// in this class.
        /// </summary>
        public string WEEK_DAYS { get; set; }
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
        public string ARXX_DDX { get; set; }
        /// <summary>
        /// Nullable, so a missing value stays null and is distinct from false.
        /// </summary>
        public bool? MCC_APP_FREESHIPSHOW { get; set; }
        public string optioN1 { get; set; }
        public string optioN2 { get; set; }
        public string optioN3 { get; set; }
        public string WEB_URL { get; set; }
    }
}
