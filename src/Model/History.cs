/*
 * Models order history: GetHistoryOrderParam filters a paged query, HistoryOrderInfo and
 * HistoryOrderDetailInfo are flat string records, and HistoryOrderItem and HistoryOrderDetailItem
 * are notifying counterparts with translated or typed values. HistoryOrderItem turns a status code
 * into a display label as it is assigned, and HistoryOrderDetailItem clamps its quantity into a
 * fixed range. HistoryOrderTotal holds three integer counts.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Brarinex.App.Model
{
    public class HistoryOrderItem : INotifyPropertyChanged
    {
        public DateTime OrderDate { get; set; }
        /// <summary>
        /// Holds the translated label, not the raw code; it is a private auto-property rather than
        /// a field.
        /// </summary>
        private string orderStatus { get; set; }
        /// <summary>
        /// The getter returns the label, so reading OrderStatus and assigning it back hits the
        /// default case and leaves it unchanged.
        /// </summary>
        public string OrderStatus
        {
            get
            {
                return orderStatus;
            }
            set
            {
                // Codes are case-sensitive: "x" and "X" both map to the cancel label, while "p" or
                // "u" fall to the default branch.
                switch (value)
                {
                    case "0":
                        orderStatus = "新建";
                        break;
                    case "P":
                        orderStatus = "處理中";
                        break;
                    case "1":
                        orderStatus = "已處理";
                        break;
                    case "2":
                        orderStatus = "已轉檔";
                        break;
                    case "U":
                        orderStatus = "修改中";
                        break;
                    case "x":
                        orderStatus = "取消";
                        break;
                    case "X":
                        orderStatus = "取消";
                        break;
                    // Unknown codes keep the previous label, or null if none was set, yet still
                    // raise PropertyChanged below.
                    default:
                        break;
                }
                OnPropertyChanged();
            }
        }
        public DateTime SaleDate { get; set; }

        /// <summary>
        /// Lists show only the order date, formatted by ToShortDateString in the current culture.
        /// </summary>
        public override string ToString()
        {
            return OrderDate.ToShortDateString();
        }

        /// <summary>
        /// These string fields hold the record's raw values; DOCX_STS is not linked to OrderStatus,
        /// so setting one leaves the other as it was.
        /// </summary>
        public string DOCX_NOX { get; set; }
        public string DOCX_DTE { get; set; }
        public string STOR_CDX { get; set; }
        public string ORDX_SRC { get; set; }
        public string ORDX_CST { get; set; }
        public string CUST_NOX { get; set; }
        public string DOCX_STS { get; set; }
        public string DOCX_RMK { get; set; }
        public string SALE_DTE { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class GetHistoryOrderParam
    {
        public string CUST_NOX { get; set; }
        public string DOCX_NOX { get; set; }
        public string STOR_CDX { get; set; }
        public string PAGEINDEX { get; set; }
        public string START_DTE { get; set; }
        public string END_DTE { get; set; }
        public string CUST_ID { get; set; }
        public string KEYWORD { get; set; }
        public string DOCX_STS { get; set; }
    }

    public class HistoryOrderInfo
    {
        public string DOCX_NOX { get; set; }
        public string DOCX_DTE { get; set; }
        public string STOR_CDX { get; set; }
        public string ORDX_SRC { get; set; }
        public string ORDX_CST { get; set; }
        public string CUST_NOX { get; set; }
        public string DOCX_STS { get; set; }
        public string DOCX_RMK { get; set; }
        public string SALE_DTE { get; set; }
    }

    /// <summary>
    /// SALE_QTY is text here, while HistoryOrderDetailItem holds it as an int.
    /// </summary>
    public class HistoryOrderDetailInfo
    {
        public string DOCX_NOX { get; set; }
        public string PART_NOX { get; set; }
        public string SALE_QTY { get; set; }
        public string PRODUCT_NAME { get; set; }
        public string UNIT_NAME { get; set; }
    }

    public class HistoryOrderDetailItem : INotifyPropertyChanged
    {
        private int _SALE_QTY;

        public string DOCX_NOX { get; set; }
        public string PART_NOX { get; set; }
        public int SALE_QTY
        {
            get
            {
                return _SALE_QTY;
            }

            // Clamps into 1 to 999 before storing: 0 or -5 becomes 1, 1500 becomes 999, and
            // PropertyChanged fires even when clamping altered the value.
            set
            {
                if (value < 1)
                {
                    value = 1;
                }

                if (value > 999)
                {
                    value = 999;
                }

                _SALE_QTY = value;
                OnPropertyChanged();
            }
        }
        public string PRODUCT_NAME { get; set; }
        public string UNIT_NAME { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class HistoryOrderTotal
    {
        public int AddTotal { get; set; }
        public int CancelTotal { get; set; }
        public int OrderTotal { get; set; }
    }
}
