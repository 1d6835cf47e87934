/*
 * Drives the order confirmation screen for both new orders and edits of an existing order.
 * GetUndevdaysPicker loads the customer and cart, asks the server for estimated arrival dates, and
 * fills UndevDayList with picker captions and dateList with the dates parsed from the same
 * entries. Saving reads dateList at the index of the selected caption. SaveOrder cancels the
 * shared CancellationTokenSource, then goes to CreateOrder or UpdateOrder according to the
 * constructor that built the instance. When the server returns an error message, both paths clear
 * the two lists and reload them. The edit path releases the server-side edit through
 * postCancelEditOrder after saving and on back navigation.
 */
namespace Brarinex.App.ViewModels
{
    using MvvmHelpers;
    using MvvmHelpers.Commands;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Brarinex.App.Model;
    using Brarinex.App.Service;
    using Rg.Plugins.Popup.Services;
    using Xamarin.Forms;

    using Brarinex.App;
    using Brarinex.App.Models;
    using Brarinex.App.Cores;

    /// <summary>
    /// Built with no argument for a new order taken from the local cart, or with an OrderModel to
    /// edit an existing order.
    /// </summary>
    public class OrderInfoViewModel : ViewModelBase
    {
        /// <summary>
        /// Read at UndevDayList's index of SelectedDateText when an order is saved, so it is always
        /// cleared together with UndevDayList before a reload.
        /// </summary>
        public List<DateTime> dateList;
        CustomerService customerService;
        /// <summary>
        /// These four are copied from the current customer in GetUndevdaysPicker and keep their
        /// earlier values when no customer is loaded. PREX_DAY must hold an integer day count
        /// before GetMaxDate runs, because that method passes it to int.Parse.
        /// </summary>
        private string RESTDAY_SEND;
        private string PREX_DAY;
        private string WEEK_DAYS;
        private string LIMIT_TIME;
        /// <summary>
        /// Each constructor creates one, and SaveOrder and BackPressedAndOrderCancel cancel it.
        /// Once cancelled it stays cancelled for the rest of this instance's life.
        /// </summary>
        public CancellationTokenSource source;

        public AsyncCommand SaveOrderCommand { get; set; }

        public AsyncCommand BackPressedAndOrderCancelCommand { get; set; }

        private string selectedDateText;
        public string SelectedDateText
        {
            get => selectedDateText;
            set => SetProperty(ref selectedDateText, value);
        }

        private string remark;

        public string Remark
        {
            get => remark;
            set => SetProperty(ref remark, value);
        }

        private string orderDesc;

        public string OrderDesc
        {
            get => orderDesc;
            set => SetProperty(ref orderDesc, value);
        }

        private string orderAlert;

        public string OrderAlert
        {
            get => orderAlert;
            set => SetProperty(ref orderAlert, value);
        }

        private OrderModel selectedEditOrder;
        public OrderModel SelectedEditOrder
        {
            get => selectedEditOrder;
            set => SetProperty(ref selectedEditOrder, value);
        }
        /// <summary>
        /// Picker captions, unique by text. Each caption is the date part of a server entry, plus a
        /// second line when the entry carries a note.
        /// </summary>
        public ObservableRangeCollection<string> UndevDayList { get; set; }

        private string userName;
        public string UserName
        {
            get => userName;
            set => SetProperty(ref userName, value);
        }

        /// <summary>
        /// Set by the constructor. False sends SaveOrder to CreateOrder; true sends it to
        /// UpdateOrder on SelectedEditOrder.
        /// </summary>
        bool IsEditMode;
        public OrderInfoViewModel()
        {
            Init();
            IsEditMode = false;
            source = new CancellationTokenSource();// 上方有用到orderAlert選配送日時，源源不絕生一個sour出來，因此訂單送出前要cancel掉
        }
        /// <summary>
        /// Edit mode is set even when EditOrder is null. SelectedEditOrder then stays null and
        /// UpdateOrder returns at once. BackPressedAndOrderCancel throws inside its try when it
        /// reads DOCX_NOX, and the page is still popped.
        /// </summary>
        public OrderInfoViewModel(OrderModel EditOrder)
        {
            Init();
            IsEditMode = true;
            source = new CancellationTokenSource();// 上方有用到orderAlert選配送日時，源源不絕生一個sour出來，因此訂單送出前要cancel掉
            if (EditOrder != null)
            {
                SelectedEditOrder = EditOrder;
                // Only the remark is copied into an editable property here; GetUndevdaysPicker
                // matches the sale date to a caption later.
                Remark = SelectedEditOrder.DOCX_RMK;
            }

        }


        /// <summary>
        /// Shared by both constructors. It creates the collections, the commands and a new GUID
        /// token, so every create request posted by one instance carries the same token.
        /// </summary>
        void Init()
        {
            UndevDayList = new ObservableRangeCollection<string>();
            dateList = new List<DateTime>();
            SaveOrderCommand = new AsyncCommand(SaveOrder);
            BackPressedAndOrderCancelCommand = new AsyncCommand(BackPressedAndOrderCancel);
            Token = Guid.NewGuid().ToString();
        }

        string Token;

        private DateTime estimatedArrivalDate;

        public DateTime EstimatedArrivalDate
        {
            get => estimatedArrivalDate;
            set => SetProperty(ref estimatedArrivalDate, value);
        }

        /// <summary>
        /// Writes the chosen date, the remark and the app version into the order being edited, then
        /// posts it. If the server returns an error message, the message is shown, the date picker
        /// is reloaded and the page stays open. A success releases the edit and pops the page. A
        /// null reply does the same after a failure alert. The IsBusy check makes repeated taps
        /// return while a post is running.
        /// </summary>
        private async Task UpdateOrder(OrderModel request)
        {
            if (request == null)
            {
                return;
            }

            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            await ShowLoading();
            try
            {
                // Example: with captions [A, B] and B selected, dateIndex is 1 and dateList[1] is
                // sent as yyyy/MM/dd. When nothing is selected, today's date is sent instead.
                int dateIndex = UndevDayList.IndexOf(SelectedDateText);
                request.SALE_DTE = string.IsNullOrEmpty(SelectedDateText) ? DateTime.Now.ToString("yyyy/MM/dd") : dateList[dateIndex].ToString("yyyy/MM/dd");
                // A null remark is sent as an empty string.
                request.DOCX_RMK = string.IsNullOrEmpty(Remark) ? string.Empty : Remark;
                request.VERSION = Constants.AppVersion;

                // Only the first detail line with part number 99999991 is removed. When called
                // from SaveOrder, request is SelectedEditOrder itself, so the removal stays on
                // that object.
                var excludeEmptyProductDetail = request.l_List_CTB_APP_SSWOD.FirstOrDefault(m => m.PART_NOX == "99999991");
                if (excludeEmptyProductDetail != null)
                {
                    request.l_List_CTB_APP_SSWOD.Remove(excludeEmptyProductDetail);
                }
                ReturnInfo result = await ApiService.PostApiAsyncObjectResponse<ReturnInfo>("api/Order/postUpdateOrder", request);
                if (result != null)
                {
                    await HideLoading();

                    if (!string.IsNullOrWhiteSpace(result.ErrorMessage))
                    {
                        await Application.Current.MainPage.DisplayAlert("錯誤", result.ErrorMessage ?? "", "關閉");
                        //有錯誤訊息代表回傳的時間不對，所以刷新時間
                        dateList = new List<DateTime>();
                        // Both lists are emptied first so the reload does not append to the old
                        // captions and dates.
                        UndevDayList.Clear();
                        // IsBusy is still true at this point, so GetUndevdaysPicker leaves its
                        // loading indicator up and the finally block hides it.
                        await GetUndevdaysPicker();
                        return;
                    }

                    // The server-side edit is released before the page is closed.
                    await CancelEditOrder(request);
                    await Application.Current.MainPage.Navigation.PopAsync();
                    return;
                }
                await HideLoading();
                // A null reply counts as a failure, but it still releases the edit and leaves the
                // page.
                await Application.Current.MainPage.DisplayAlert("發生錯誤", "修改失敗,請重新嘗試", "關閉");
                await CancelEditOrder(request);
                await Application.Current.MainPage.Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                // After an exception the page stays open; the finally block resets IsBusy and
                // hides the indicator.
                await Application.Current.MainPage.DisplayAlert("錯誤", ex.Message ?? "", "關閉");
            }
            finally
            {
                IsBusy = false;
                await HideLoading();
            }
        }


        /// <summary>
        /// Bound to the back action. It cancels the token source, asks the server to release the
        /// edit on SelectedEditOrder, and pops the page in every case. The reply is ignored and
        /// errors are swallowed. In create mode SelectedEditOrder is null, so the request is never
        /// built and only the pop happens.
        /// </summary>
        private async Task BackPressedAndOrderCancel()
        {
            source.Cancel();
            try
            {
                HistoryOrderInfo HistoryOrderInfo = new HistoryOrderInfo
                {
                    DOCX_NOX = SelectedEditOrder.DOCX_NOX
                };
                string result = await ApiService.PostApiAsyncObjectResponse<string>("api/Order/postCancelEditOrder", HistoryOrderInfo);
                if (result != null)
                {
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                await Application.Current.MainPage.Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Makes the same release call as BackPressedAndOrderCancel, for the given order and
        /// without navigation. Any reply or exception is ignored, so a failed release never stops
        /// UpdateOrder from leaving the page.
        /// </summary>
        private async Task CancelEditOrder(OrderModel editRequest)
        {

            try
            {
                HistoryOrderInfo HistoryOrderInfo = new HistoryOrderInfo
                {
                    DOCX_NOX = editRequest.DOCX_NOX
                };
                string result = await ApiService.PostApiAsyncObjectResponse<string>("api/Order/postCancelEditOrder", HistoryOrderInfo);
                if (result != null)
                {
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The source is cancelled before either path runs, even when that path then returns early
        /// because IsBusy is set.
        /// </summary>
        async Task SaveOrder()
        {
            source.Cancel();// 訂單要送出，停止前面驗證日期的執行
            if (IsEditMode)
            {
                await UpdateOrder(SelectedEditOrder);
            }
            else
            {
                await CreateOrder();
            }
        }


        /// <summary>
        ///  新增訂單
        /// </summary>
        /// <returns></returns>
        public async Task CreateOrder()
        {
            // Builds an order from the local cart and posts it with this instance's token. IsBusy
            // makes a second call return while one is in progress.
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            await ShowLoading();
            try
            {
                ShoppingCartMainService _shoppingCartService = new ShoppingCartMainService();

                // Both cart reads must succeed; a null main or detail list hides the loading
                // indicator and returns.
                var orderMain = await _shoppingCartService.GetShoppingCartMain(); //取得購物車
                if (orderMain == null)
                {
                    await HideLoading();
                    return;
                }

                ShoppingCartDetailService _shoppingCartDetailService = new ShoppingCartDetailService();

                var orderItems = await _shoppingCartDetailService.GetAllDetail();//取得購物車商品
                if (orderItems == null)
                {
                    await HideLoading();
                    return;
                }
                List<CTB_APP_SSWOD> _List_CTB_APP_SSWOD = new List<CTB_APP_SSWOD>();
                // Taken before the post so displaySaleDate below uses the same index; if the date
                // lists are empty, SelectedDateText is null and today is used.
                int dateIndex = UndevDayList.IndexOf(SelectedDateText);
                //購物車內的商品有幾件
                for (int i = 0; i < orderItems.Count; i++)
                {
                    // ITEM_XXX numbers the lines from 1 in cart order, so a cart of three products
                    // gives items 1, 2 and 3. Each quantity is sent as text.
                    _List_CTB_APP_SSWOD.Add(new CTB_APP_SSWOD()
                    {
                        DOCX_NOX = string.Empty,
                        ITEM_XXX = (i + 1).ToString(), //需給值
                        PART_NOX = orderItems[i].ProductNo,
                        SALE_QTY = orderItems[i].Count.ToString()
                    });
                }

                // Every new order goes out with status W and an empty document number. The remark
                // is sent as it stands, including null.
                OrderModel data = new OrderModel
                {
                    TOKEN = Token,
                    ACCOUNT = orderMain?.Account,
                    DOCX_NOX = string.Empty,
                    DOCX_DTE = string.Empty,//ASP.NET給值
                    STOR_CDX = orderMain?.StoreNo,
                    ORDX_SRC = orderMain?.Agent,
                    ORDX_CST = orderMain?.CustomerNo,
                    CUST_NOX = orderMain?.CustomerNo,
                    DOCX_STS = "W",
                    DOCX_RMK = Remark,
                    SALE_DTE = string.IsNullOrEmpty(SelectedDateText) ? DateTime.Now.ToString("yyyy/MM/dd") : dateList[dateIndex].ToString("yyyy/MM/dd"),
                    VERSION = Constants.AppVersion,
                    l_List_CTB_APP_SSWOD = _List_CTB_APP_SSWOD
                };
                //業代要下給送者的單
                if (data.ORDX_SRC.Equals("0"))
                {
                    // Agent 0 sets ORDX_CST to the current customer's number; any other agent
                    // value sets it to the current customer's SALE_MAN. Either one replaces the
                    // cart's customer number set above. A null Agent or a null CurrentCustomer
                    // throws here and ends in the catch alert.
                    data.ORDX_CST = CurrentCustomer.CustomerNo;
                }
                else
                {
                    data.ORDX_CST = CurrentCustomer.SALE_MAN;
                }

                ReturnInfo result = await ApiService.PostApiAsyncObjectResponse<ReturnInfo>("api/Order/postCreateOrderWithToken", data);
                if (result != null)
                {
                    if (!string.IsNullOrWhiteSpace(result.ErrorMessage))
                    {
                        await Application.Current.MainPage.DisplayAlert("錯誤", result.ErrorMessage ?? "", "關閉");
                        //有錯誤訊息代表回傳的時間不對，所以刷新時間
                        dateList = new List<DateTime>();
                        UndevDayList.Clear();
                        // IsBusy is cleared before the reload so that GetUndevdaysPicker hides its
                        // own loading indicator, unlike the update path.
                        IsBusy = false;
                        await GetUndevdaysPicker();
                        return;
                    }


                    // Falls back to the current time when no dates were loaded. Otherwise
                    // dateList[dateIndex] is read, which requires SelectedDateText to be one of
                    // the captions.
                    DateTime displaySaleDate = DateTime.Now;
                    if (dateList != null && dateList.Count > 0)
                    {
                        displaySaleDate = dateList[dateIndex];
                    }

                    await HideLoading();
                    // The server's reply and the date to show go to the check page, which is
                    // pushed on top of this one.
                    await Application.Current.MainPage.Navigation.PushAsync(new OrderInfoCheckPage(result, displaySaleDate));
                    return;
                }
                // A null reply only hides the indicator; no message is shown and the page stays.
                await HideLoading();
            }
            catch (Exception ex)
            {
                await HideLoading();
                await Application.Current.MainPage.DisplayAlert("錯誤", ex.Message ?? "", "關閉");
            }
            finally
            {
                IsBusy = false;
            }
        }



        /// <summary>
        /// Returns every day from startDate to stopDate inclusive, each keeping startDate's time of
        /// day. Example: day 5 to day 7 gives days 5, 6 and 7. A stop earlier than the start gives
        /// an empty list.
        /// </summary>
        private List<DateTime> GetDates(DateTime startDate, DateTime stopDate)
        {
            List<DateTime> array = new List<DateTime>();

            if (stopDate < startDate)
            {
                return array;
            }

            DateTime newValue = startDate;
            while (newValue <= stopDate)
            {
                array.Add(newValue);
                newValue = newValue.AddDays(1);
            }

            return array;
        }

        /// <summary>
        /// With isHolidaySend equal to N, Sundays are removed from dateArray in place (for a list
        /// of consecutive days), and the same list is returned. Any other value returns it
        /// unchanged. A null value throws on Equals.
        /// </summary>
        private List<DateTime> PopHoliday(string isHolidaySend, List<DateTime> dateArray)
        {
            //0是星期天
            if (isHolidaySend.Equals("N"))
            {
                for (int i = 0; i < dateArray.Count; i++)
                {
                    if (dateArray[i].DayOfWeek == DayOfWeek.Sunday)
                    {
                        dateArray.RemoveAt(i);
                    }
                }
            }
            return dateArray;
        }

        /// <summary>
        /// WEEK_DAYS is read as comma-separated flags by position, using the DayOfWeek numbering.
        /// Each position holding 0 removes dates of that weekday from dateArray in place. Example:
        /// 1,0,1,1,1,1,1 removes Mondays. Null or empty returns the list unchanged.
        /// </summary>
        private List<DateTime> GetWeekDenied(string WEEK_DAYS, List<DateTime> dateArray)
        {
            if (string.IsNullOrEmpty(WEEK_DAYS))
            {
                return dateArray;
            }
            String[] items = new String[] { };
            items = WEEK_DAYS.Split(',');
            for (int i = 0; i < items.Length; i++)
            {
                if (items[i].Equals("0"))
                {
                    for (int j = 0; j < dateArray.Count; j++)
                    {
                        //星期幾
                        if ((int)dateArray[j].DayOfWeek == i)
                        {
                            dateArray.RemoveAt(j);
                        }
                    }
                }
            }
            return dateArray;
        }

        private bool restdayPass = true;
        /// <summary>
        /// With restdayPass false and today a Sunday, this returns Monday at midnight. Otherwise it
        /// returns the current moment, time included.
        /// </summary>
        private DateTime GetMinDate()
        {
            DateTime now = DateTime.Now;

            if (!restdayPass)
            {
                //如果今天為禮拜天
                if (now.DayOfWeek == DayOfWeek.Sunday)
                {
                    return now.Date.AddDays(1);
                }
            }

            return now;
        }
        /// <summary>
        /// Gives 23:59:59 on the day PREX_DAY days ahead, counting today as day one. Example: on
        /// the 28th of a 30-day month with PREX_DAY 5, dayAdd is 32 and rolls over to day 2 of the
        /// next month. From December the month wraps to January of the next year.
        /// </summary>
        private DateTime GetMaxDate()
        {
            DateTime now = DateTime.Now;
            int monthAdd = now.Month;
            int daysInMonth = DateTime.DaysInMonth(now.Year, monthAdd);
            int dayAdd = now.Day + int.Parse(PREX_DAY) - 1;
            //dayAdd超過當月天數
            if (dayAdd > daysInMonth)
            {
                monthAdd++;
                dayAdd = dayAdd - daysInMonth;
            }
            //dayAdd超過12月
            if (monthAdd > 12)
            {
                monthAdd = monthAdd - 12;
                now = now.AddYears(1);
            }
            DateTime maxDate = new DateTime(now.Year, monthAdd, dayAdd, 23, 59, 59);
            return maxDate;
        }

        /// <summary>
        /// Posts the customer's store number and returns the server's dates as received. A null
        /// reply gives null, and so does an exception, after an alert.
        /// </summary>
        public async Task<IEnumerable<DateTime>> GetUndevdays()
        {
            try
            {

                GetUndevdaysRequest request = new GetUndevdaysRequest
                {
                    STOR_CDX = CurrentCustomer?.StoreNo
                };
                IEnumerable<DateTime> result = await ApiService.PostApiAsyncObjectResponse<IEnumerable<DateTime>>("api/Order/postGetUndevdays", request);
                if (result != null)
                {
                    return result;
                }
                return null;

            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("錯誤", ex.Message ?? "", "關閉");
                return null;
            }

        }

        /// <summary>
        /// Sets OrderDesc to an HTML list that names the customer's cutoff time. When no customer
        /// is loaded, the list is the same but without a time.
        /// </summary>
        public async Task GetLimitTime()
        {
            await GetCurrentCustomer();
            if (CurrentCustomer != null)
            {
                OrderDesc = "<ul>" +
                                 $"<li>當日{CurrentCustomer.LIMIT_TIME}前完成下單者，原則上當日配送，偏遠地區或特殊假日除外。</li>" +
                                 $"<li>如有特殊需求者，請洽當區業務人員。</li>" +
                            "</ul>";
            }
            else
            {
                OrderDesc = "<ul>" +
                                "<li>當日前完成下單者，原則上當日配送，偏遠地區或特殊假日除外。</li>" +
                                "<li>如有特殊需求者，請洽當區業務人員。</li>" +
                            "</ul>";
            }
        }
        /// <summary>
        /// Loads the current customer and cart, asks the server for arrival dates for those
        /// products, and rebuilds the picker and the delivery notes in OrderDesc. It appends to
        /// UndevDayList and dateList, so callers that reload must clear both first. It hides its
        /// loading indicator only when IsBusy is false; otherwise the busy caller hides it.
        /// </summary>
        public async Task GetUndevdaysPicker()
        {
            await ShowLoading();
            await GetCurrentCustomer();
            if (CurrentCustomer != null)
            {
                RESTDAY_SEND = CurrentCustomer.RESTDAY_SEND;
                PREX_DAY = CurrentCustomer.PREX_DAY;
                WEEK_DAYS = CurrentCustomer.WeekDay;
                LIMIT_TIME = CurrentCustomer.LIMIT_TIME;
            }


            string customerId = CurrentCustomer?.CustomerId;

            // An empty or missing cart still sends a request, with an empty product list.
            List<OrderProductInfo> products = new List<OrderProductInfo>();
            ShoppingCartDetailService shoppingCartDetailService = new ShoppingCartDetailService();

            var shoppingCartItems = await shoppingCartDetailService.GetAllDetail();//取得購物車商品

            if (shoppingCartItems != null)
            {
                foreach (var item in shoppingCartItems)
                {
                    products.Add(new OrderProductInfo
                    {
                        PART_NOX = item.ProductNo,
                        SALE_QTY = item.Count
                    });
                }
            }

            var param = new EstimatedArrivalDateParameter
            {
                CustomerId = customerId,
                Products = products
            };

            var estimatedArrivalDateInfo = await GetEstimatedArrivalDateInfo(param);

            if (estimatedArrivalDateInfo?.EstimatedArrivalDateList != null && estimatedArrivalDateInfo.EstimatedArrivalDateList.Count > 0)
            {
                foreach (var item in estimatedArrivalDateInfo.EstimatedArrivalDateList)
                {
                    // Each entry must contain a comma, because its second field is read
                    // unconditionally. The first field becomes the caption, and a non-blank second
                    // field is appended on a new line.
                    string pickerText = item.Split(',')[0];
                    if (!string.IsNullOrWhiteSpace(item.Split(',')[1]))
                    {
                        /*(有黑名單的情況) 由於要把日期文字呈現在picker上，不然會直接顯示格式是DateTime的字，為了漂亮也方便做轉換，所以改變這邊文字 */
                        pickerText = pickerText + Environment.NewLine + "  " + item.Split(',')[1];
                    }
                    if (!UndevDayList.Contains(pickerText))
                    {
                        UndevDayList.Add(pickerText);
                    }

                    /* 將對應的日期存起來，這樣選了picker上面的可以按照index對應到*/
                    if (DateTime.TryParseExact(item.Split(',')[0].Substring(0, 10), "yyyy/MM/dd", null, System.Globalization.DateTimeStyles.AllowWhiteSpaces, out DateTime temp))
                    {
                        if (!dateList.Contains(temp))
                        {
                            dateList.Add(temp);
                        }
                    }

                }

                // The first caption becomes the default selection. This runs only when at least
                // one entry arrived; otherwise SelectedDateText keeps its earlier value.
                SelectedDateText = UndevDayList[0];

                if (IsEditMode && SelectedEditOrder != null)
                {
                    // The stored sale date is yyyyMMdd, or yyyy/MM/dd once UpdateOrder has tried a
                    // date. If no offered date matches it, SelectedDateText becomes null and saving
                    // falls back to today.
                    DateTime date = DateTime.ParseExact(SelectedEditOrder.SALE_DTE, new[] { "yyyyMMdd", "yyyy/MM/dd" }, null, System.Globalization.DateTimeStyles.AllowWhiteSpaces);
                    string saleDateStr = date.ToString("yyyy/MM/dd");

                    // Matching is by substring, so the first caption containing the yyyy/MM/dd
                    // text is chosen.
                    string? saleDatePickerText = UndevDayList.FirstOrDefault(m => m.Contains(saleDateStr));
                    SelectedDateText = saleDatePickerText;
                }
            }

            StringBuilder sendDesc = new StringBuilder();
            // The free-shipping line, with the server's threshold, appears only when the reply
            // sets IsFreeShipShow. The payment note appears either way.
            if (estimatedArrivalDateInfo != null && estimatedArrivalDateInfo.IsFreeShipShow)
            {
                sendDesc.Append(
                "<span style=\"color:Red\">• 依到貨日訂單累積滿$" + estimatedArrivalDateInfo.FreeShippingLimit + "享免運服務。</span>" +
                "<br/>" +
                "<span style=\"color:Red\">• 實際付款金額以【銷貨單】顯示為主。</span>" +
                "<br/>"
                );
            }
            else
            {
                sendDesc.Append(
                "<span style=\"color:Red\">• 實際付款金額以【銷貨單】顯示為主。</span>" +
                "<br/>"
                );
            }

            if (CurrentCustomer != null)
            {
                sendDesc.Append(
                "<span>• </span>" +
                $"<span style=\"text-indent: -2em;padding-left: 2em;\">當日{CurrentCustomer.LIMIT_TIME}前完成下單者，原則上當日配送。(偏遠地區或特殊假日除外)</span>" +
                "<br/>" +
                "<span>• 若有任何疑問請洽當區負責業務或批發中心協助。</span>"
                );
            }
            else
            {
                sendDesc.Append(
                "<span>• </span>" +
                $"<span>當日前完成下單者，原則上當日配送。(偏遠地區或特殊假日除外)</span>" +
                "<br/>" +
                "<span>• 若有任何疑問請洽當區負責業務或批發中心協助。</span>"
                );
            }
            OrderDesc = sendDesc.ToString();
            if (!IsBusy)
            {
                await HideLoading();
            }
        }

        /// <summary>
        /// Posts the customer and product list. A null reply gives null, and so does an exception,
        /// after an alert, so callers must handle null.
        /// </summary>
        public async Task<EstimatedArrivalDateInfo> GetEstimatedArrivalDateInfo(EstimatedArrivalDateParameter param)
        {

            try
            {
                EstimatedArrivalDateInfo result = await ApiService.PostApiAsyncObjectResponse<EstimatedArrivalDateInfo>("api/Order/postEstimatedArrivalDateList", param);
                if (result != null)
                {
                    return result;
                }
                return null;

            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("錯誤", ex.Message ?? "", "關閉");
                return null;
            }

        }

        //星期一...
        private string GetDateOfDayText(DateTime date)
        {
            // Maps each DayOfWeek to its weekday name. The default branch returns an empty string
            // for values outside the seven days.
            switch (date.DayOfWeek)
            {
                case DayOfWeek.Sunday:
                    return "星期天";
                case DayOfWeek.Monday:
                    return "星期一";
                case DayOfWeek.Tuesday:
                    return "星期二";
                case DayOfWeek.Wednesday:
                    return "星期三";
                case DayOfWeek.Thursday:
                    return "星期四";
                case DayOfWeek.Friday:
                    return "星期五";
                case DayOfWeek.Saturday:
                    return "星期六";
                default:
                    return string.Empty;
            }

        }

        /// <summary>
        /// Asks the server to begin editing the given order number. Any non-null reply gives true;
        /// a null reply or an exception gives false, and the exception's details are dropped.
        /// </summary>
        private async Task<bool> EditOrder(string no)
        {
            try
            {
                HistoryOrderInfo HistoryOrderInfo = new HistoryOrderInfo
                {
                    DOCX_NOX = no
                };

                string result = await ApiService.PostApiAsyncObjectResponse<string>("api/Order/postBeginEditOrder", HistoryOrderInfo);
                if (result != null)
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }



        /// <summary>
        /// Fills UserName from the logged-in customer, or with an empty string when there is no
        /// customer or it has no name. Each call replaces customerService with a new instance.
        /// </summary>
        public async Task ShowCurrentUser()
        {
            customerService = new CustomerService();

            CustomerInfo currentCustomer = await customerService.GetCurrentLoginCustomer();

            if (currentCustomer is null || string.IsNullOrEmpty(currentCustomer.UserName))
            {
                UserName = string.Empty;
            }
            else
            {
                UserName = currentCustomer.UserName;
            }
        }

    }
}
