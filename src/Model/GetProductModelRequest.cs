/*
 * Query for a product list made of string fields plus a CATEGORY list that can carry several
 * category values at once; PAGEINDEX, like the other scalar fields, is sent as text rather than a
 * number, and CATEGORY stays null until assigned.
 */
using System.Collections.Generic;

namespace Brarinex.App.Model
{
    public class GetProductModelRequest
    {
        public string ACCOUNT { get; set; }
        public string CUST_ID { get; set; }
        /// <summary>
        /// 多間有帶
        /// </summary>
        public string STOR_CDX { get; set; }
        /// <summary>
        /// 簡單版有帶, 客戶編號
        /// </summary>
        public string CUST_NOX { get; set; }
        public string DOCX_TYP { get; set; }
        public string DOCX_NOX { get; set; }
        public string KEYWORD { get; set; }
        public string PAGEINDEX { get; set; }
        public string  PART_NOX { get; set; }
        public List<string> CATEGORY { get; set; }
    }
}
