/*
 * Defines plain property classes for orders and delivery estimates. They cover an order header
 * with its line list, a result with per-date totals and shipping status, and a request/response
 * pair for estimated arrival dates. On the order side, quantities and amounts are strings, while
 * Sale_Price and OrderProductInfo use typed numbers.
 */
using System;
using System.Collections.Generic;
using static System.Net.Mime.MediaTypeNames;

namespace Brarinex.App.Model
{
    public class OrderModel
    {
        /// <summary>
        /// The order lines are a public field, not a property, and stay null until something
        /// assigns them.
        /// </summary>
        public List<CTB_APP_SSWOD> l_List_CTB_APP_SSWOD;

        public string TOKEN { set; get; }
        public string ACCOUNT { set; get; }
        public string DOCX_NOX { set; get; }
        public string DOCX_DTE { set; get; }
        public string STOR_CDX { set; get; }
        public string ORDX_SRC { set; get; }
        public string ORDX_CST { set; get; }
        public string CUST_NOX { set; get; }

        /// <summary>
        /// 訂單狀態
        /// ="O" >> 未確認 ; ="Q" >> 確認中 ; ="I" >> 處理中 
        /// ="V" >> 已驗貨 ="R" >> 已裝車; ="D" >> 配送中 
        /// ="C" >> 已送達; ="X" >> 已取消 ;  ="B" >> 已退回
        /// </summary>
        public string DOCX_STS { set; get; }

        public string DOCX_RMK { set; get; }
        public string SALE_DTE { set; get; }
        public string VERSION { set; get; }
    }

    /// <summary>
    /// This is one order line, tied to its header through DOCX_NOX; its quantity is kept as text.
    /// </summary>
    public class CTB_APP_SSWOD
    {
        public string DOCX_NOX { set; get; }
        public string ITEM_XXX { set; get; }
        public string PART_NOX { set; get; }
        public string SALE_QTY { set; get; }
        public string MERGE_ITEM_XXX { set; get; }
    }

    public class ReturnInfo
    {
        public string DOCX_NOX { get; set; }
        public string FreeShippingStatus { get; set; }                      //是否超過免運金額，未超過免運門檻，會顯示"SHIPPING_FEE"
        public List<Sale_Price> l_List_Total_Price { get; set; }
        public string ErrorMessage { get; set; }       //錯誤訊息
    }

    public class Sale_Price
    {
        public DateTime SALE_DTE { get; set; }
        public double TOTAL_PRICE { get; set; }
        public double DIFFERENCE { get; set; }
        public string SHIPPING_FEE { get; set; }                 //若是免運，就會是空值
    }

    public class EstimatedArrivalDateParameter
    {
        public string CustomerId { set; get; }
        public List<OrderProductInfo> Products { set; get; }
    }

    /// <summary>
    /// This is one product sent for an arrival estimate, with its quantity as an int, unlike the
    /// string quantity on order lines.
    /// </summary>
    public class OrderProductInfo
    {
        public string PART_NOX { set; get; }
        public int SALE_QTY { set; get; }
    }

    public class EstimatedArrivalDateInfo
    {
        /// <summary>
        /// The list starts out empty instead of null, so a new instance can be enumerated right
        /// away.
        /// </summary>
        public List<string> EstimatedArrivalDateList { set; get; } = new List<string>();

        public bool IsFreeShipShow { get; set; }                //是不是免運費

        public string FreeShippingLimit { set; get; }
    }

    public class OrderStatus
    {
        public string Status { set; get; }

        /// <summary>
        /// Status must be set before this is called, because calling ToString on a null Status
        /// throws.
        /// </summary>
        public override string ToString()
        {
            return Status.ToString();
        }
    }

    
}
