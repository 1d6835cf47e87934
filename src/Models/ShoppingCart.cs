/*
 * One cart header row per StoreNo, the SQLite primary key, holding customer, account, agent,
 * remark and Date.
 */
using System;
using SQLite;

namespace Brarinex.App.Models
{
    public class ShoppingCart
    {
        [PrimaryKey]
        public string StoreNo { get; set; }
        public string CustomerNo { get; set; }
        public string Account { get; set; }
        public string Agent { get; set; }
        public string Remark { get; set; }
        public DateTime Date { get; set; }
    }
}
