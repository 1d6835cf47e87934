/*
 * Loads and pages the current customer's message list. UpdateUI resets to page 0 and fetches the
 * counts and the first page at the same time. RefreshCommand reloads page 0, and LoadMoreCommand
 * advances the page index and appends the next page. IsBusy keeps refresh and load-more from
 * overlapping, and IsNoDataToLoad stops paging once the server returns no list. UpdateList turns
 * each page's reply into Model.Message items, clearing MessageList when refreshing or on page 0
 * and appending otherwise.
 */
using Brarinex.App.Model;
using Brarinex.App.Service;
using MvvmHelpers;
using MvvmHelpers.Commands;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Brarinex.App.ViewModels
{
    public class MessageViewModel : ViewModelBase
    {
        

        CustomerService customerService;

        public ObservableRangeCollection<Model.Message> MessageList { get; set; }

        public Command<Model.Message> MessageDetailCommand { get; set; }

        public AsyncCommand LoadMoreCommand { get; set; }

        public AsyncCommand RefreshCommand { get; set; }

        /// <summary>
        /// Set when a page request returns no list, cleared by RefreshData and UpdateUI, and
        /// checked by LoadMore before it requests another page.
        /// </summary>
        bool IsNoDataToLoad;

        string userName;
        public string UserName
        {
            get
            { return userName; }
            set
            { SetProperty(ref userName, value); }
        }

        public MessageViewModel()
        {
            MessageList = new ObservableRangeCollection<Model.Message>();

            MessageDetailCommand = new Command<Model.Message>(OpenMessageDetail);
            RefreshCommand = new AsyncCommand(RefreshData);
            LoadMoreCommand = new AsyncCommand(LoadMore);
        }

        bool isRefreshing;
        public bool IsRefreshing
        {
            get
            { return isRefreshing; }
            set
            { SetProperty(ref isRefreshing, value); }
        }

        /// <summary>
        /// Returns at once if a load is already running. IsRefreshing is still true while
        /// UpdateList runs, so the list is cleared before page 0 is added.
        /// </summary>
        private async Task RefreshData()
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            IsRefreshing = true;
            IsNoDataToLoad = false;
            CurrentPageIndex = 0;

            await GetMessagePageData();

            // 刷新完成
            IsRefreshing = false;

            IsBusy = false;
        }

        int currentPageIndex;
        public int CurrentPageIndex
        {
            get { return currentPageIndex; }
            set { SetProperty(ref currentPageIndex, value); }
        }


        string totalMessageCount;
        public string TotalMessageCount
        {
            get { return totalMessageCount; }
            set { SetProperty(ref totalMessageCount, value); }
        }

        string unReadCount;
        public string UnReadCount
        {
            get { return unReadCount; }
            set { SetProperty(ref unReadCount, value); }
        }

        /// <summary>
        /// If the next page comes back without a list, IsNoDataToLoad is set and the index stays
        /// advanced. For example, from page 2 such a reply leaves the index at 3, and later calls
        /// return early.
        /// </summary>
        private async Task LoadMore()
        {
            System.Console.WriteLine("Triugger LoadMore !!");
            if (IsNoDataToLoad || IsBusy)
            {
                return;
            }

            IsBusy = true;

            // Page index moves forward before the request; if the request fails it moves back.
            CurrentPageIndex++;

            await GetMessagePageData();

            IsBusy = false;
        }

        /// <summary>
        /// Null selections are ignored, so tapping nothing opens no popup.
        /// </summary>
        private async void OpenMessageDetail(Model.Message msg)
        {
            if (msg == null)
            {
                return;
            }

            await PopupNavigation.Instance.PushAsync(new MessagePopupPage(msg));

        }

        #region API
        /// <summary>
        /// A null reply leaves MessageList as it was. This covers both a failed request and the end
        /// of the data.
        /// </summary>
        public async Task GetMessagePageData()
        {
            var response = await GetNewsListByCustNox();
            UpdateList(response as List<GetMessageResponse>);
        }
         
        /// <summary>
        /// 取得公告資訊
        /// </summary>
        public async Task<IEnumerable<GetMessageResponse>> GetNewsListByCustNox()
        {
            try
            {
                var param = new GetMessageParam()
                {
                    CUST_NOX = CurrentCustomer?.CustomerNo,
                    STOR_CDX = CurrentCustomer?.StoreNo,
                    PAGEINDEX = this.CurrentPageIndex.ToString()
                };

                var response = await ApiService.PostApiAsyncObjectResponse<IEnumerable<GetMessageResponse>>("api/News/postNewsListByCustNox", param);

                // An empty List still counts as data, so it does not set IsNoDataToLoad. A null
                // reply, or a collection of another type, is treated as the end of the pages.
                if (response != null && response is List<GetMessageResponse> data)
                { 
                    return data;
                }

                IsNoDataToLoad = true;
                return null;
            }
            catch (Exception ex)
            {
                // The index never drops below zero, so a failed page-0 load stays at 0.
                if (CurrentPageIndex > 0) CurrentPageIndex--;
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("錯誤", ex.Message ?? "", "關閉");
                return null;
            }
        }

        private void UpdateList(List<GetMessageResponse> msgList)
        {
            if (msgList == null)
            {
                return;
            }

            // Clearing only once the new page has arrived keeps the old items on screen while the
            // request is in flight.
            if (this.IsRefreshing || CurrentPageIndex == 0)
            {
                this.MessageList.Clear();
            }

            foreach (var msg in msgList)
            {
                // Characters 0–3, 4–5 and 6–7 of UP_DATE become year, month and day joined by
                // slashes. A string shorter than eight characters makes Substring throw
                // ArgumentOutOfRangeException, which UpdateList does not catch.
                this.MessageList.Add(new Model.Message
                {
                    MSG_ID = msg.MSG_ID,
                    MSG_TITLE = msg.MSG_TITLE,
                    MSG_BODY = msg.MSG_BODY,
                    UP_DATE = msg.UP_DATE.Substring(0, 4) + "/" + msg.UP_DATE.Substring(4, 2) + "/" + msg.UP_DATE.Substring(6, 2),
                    DOWN_DATE = msg.DOWN_DATE,
                    CUST_NOX = msg.CUST_NOX,
                    STATUS = msg.STATUS,
                    DOCX_NOX = msg.DOCX_NOX,
                    READ = msg.READ
                });
            }
        }

        public async Task GetNewsCountByCustNox()
        {
            try
            {
                var param = new NewsCountRequest()
                {
                    CUST_NOX = CurrentCustomer?.CustomerNo,
                    STOR_CDX = CurrentCustomer?.StoreNo
                };

                var response = await ApiService.PostApiAsyncObjectResponse<NewsCountResult>("api/News/postNewsCountByCustNox", param);

                // A missing reply sets both counts to "0". In the catch below, only
                // TotalMessageCount is reset and UnReadCount keeps its old value.
                if (response != null && response is NewsCountResult newsCount)
                {
                    this.TotalMessageCount = newsCount.TOTAL_COUNT;
                    this.UnReadCount = newsCount.UNREAD_COUNT;
                }
                else
                {
                    this.TotalMessageCount = "0";
                    this.UnReadCount = "0";
                }

            }
            catch (Exception ex)
            {
                this.TotalMessageCount = "0";
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("錯誤", ex.Message ?? "", "關閉");
            }
        }
        #endregion


        /// <summary>
        /// Loads the counts and the current page at the same time, on the calling thread so the
        /// bound list changes there, and hides loading once both finish.
        /// </summary>
        public async Task UpdateUI()
        {
            await ShowLoading();
            CurrentPageIndex = 0;
            IsNoDataToLoad = false;

            // Both tasks start before either is awaited. Both API calls catch their own
            // exceptions, so one failed request does not stop HideLoading from running.
            Task t1 = GetNewsCountByCustNox();

            Task t2 = GetMessagePageData();

            await Task.WhenAll(t1, t2);

            await HideLoading();

        }

        /// <summary>
        /// Same lookup as the menu's ShowCurrentUser, but it caches no web address.
        /// </summary>
        public async Task ShowCurrentUser()
        {
            customerService = new CustomerService();

            var data = await customerService.GetCurrentLoginCustomer();

            if (data == null || string.IsNullOrEmpty(data.UserName))
            {
                UserName = string.Empty;
            }
            else
            {
                UserName = data.UserName;
            }
        }
    }
}
