/*
 * Shapes for pop-up news: a news item with optional start, end and update times, and a record
 * linking a customer to a news item read. A check request is keyed by customer id, and its
 * response says whether news exists and carries the item.
 */
using System;

namespace Brarinex.App.Model
{
    public class PopNews
    {
        public string POPNEWS_GUID { set; get; }

        public string TITLE { set; get; }

        public string CONTENT { set; get; }

        public DateTime? START_TIME { set; get; }

        public DateTime? END_TIME { set; get; }

        public DateTime? UPDATE_TIME { set; get; }

        public String UPDATE_USER { set; get; }
    }


    public class PopNewsCustRead
    {
        public string CUST_ID { set; get; }

        public string POPNEWS_GUID { set; get; }
    }

    public class CheckPopNewsRequest
    {
        public string CUST_ID { set; get; }       //客戶代碼
    }


    public class CheckPopNewsResponse
    {
        public bool HasPopNews { set; get; }       //有沒有快訊
        public PopNews PopNews { set; get; }       //快訊內容
    }
    
}
