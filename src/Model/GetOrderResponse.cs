/*
 * One order's header dates and remark, with its lines as an IEnumerable of OrderDetailItem; Detail
 * is null until assigned.
 */
using System;
using System.Collections.Generic;

namespace Brarinex.App.Model
{
    public class GetOrderResponse
    {
        public string OrderNo { get; set; }
        public DateTime OrderDate { get; set; }
        public string Remark { get; set; }
        public DateTime SaleDate { get; set; }
        public IEnumerable<OrderDetailItem> Detail { get; set; }
    }
}
