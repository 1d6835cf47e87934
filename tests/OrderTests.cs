/*
 * Exercises the product list, the local cart and placing an order through the date, check and
 * complete pages. Products signs in, closes the home popup, lets a staff user pick a customer, and
 * opens 商品列表; ToOrderInfo builds on it to reach the date page with one cart line. Cart reads the
 * cart the app stored locally, so assertions see what was saved and not only what the view shows.
 * DropDeliveryWeekday changes the server's delivery days behind the app's back, and UntilNoPopup
 * waits out the work that follows a dialog. Each test owns its driver and disposes it.
 */
using Brarinex.App;
using Brarinex.App.Model;
using Brarinex.App.Models;
using Brarinex.App.Service;
using Brarinex.App.ViewModels;
using Brarinex.Host;
using Xamarin.Forms;
using Xunit;

namespace Brarinex.Tests
{
    /// <summary>商品列表, the cart and placing an order (issue 6); customer A1001 unless said.</summary>
    public class OrderTests
    {
        /// <summary>A fresh app, signed in (a staff user then picks 大同小吃), on 商品列表.</summary>
        internal static (Driver, ProductViewModel) Products(string account = "A1001", string password = "cust1001")
        {
            // Staff accounts land on CustomerChoicePage, where row 0 is picked and its popup
            // closed; customers go straight to the home page.
            var driver = TestSetup.StartApp();
            driver.SignIn(account, password);
            driver.Execute("tap 關閉");
            if (driver.CurrentPage is CustomerChoicePage)
            {
                driver.Execute("tap CollectionView 0 大同小吃");
                driver.Execute("tap 關閉");
            }
            driver.Execute("tap 商品列表");
            return (driver, (ProductViewModel)driver.CurrentPage.BindingContext);
        }

        /// <summary>Puts the first product in the cart and opens OrderInfoPage from the cart popup.</summary>
        internal static OrderInfoViewModel ToOrderInfo(Driver driver)
        {
            // ToOrderInfo assumes an empty cart; it adds row 0 so that 確認數量 goes on instead of
            // asking for a product first.
            driver.Execute("tap CollectionView 0 add_to_cart.png");
            driver.Execute("tap cart.png");
            driver.Execute("tap 確認數量");
            // Assert.IsType checks the page and returns it typed, which gives the view model in
            // one step.
            return (OrderInfoViewModel)Assert.IsType<OrderInfoPage>(driver.CurrentPage).BindingContext;
        }

        internal static List<Product> Cart(Driver driver) => driver.Await(() => new ShoppingCartDetailService().GetAllDetail());

        /// <summary>Meanwhile (as a sales user may) the weekday of that date leaves A1001's delivery days at the stand-in.</summary>
        internal static void DropDeliveryWeekday(Driver driver, DateTime date)
        {
            // Builds seven flags indexed by DayOfWeek, Sunday first, with "0" only on the date's
            // weekday. For a Wednesday (3) this gives "1,1,1,0,1,1,1".
            var days = string.Join(",", Enumerable.Range(0, 7).Select(d => d == (int)date.DayOfWeek ? "0" : "1"));
            // Posts straight to the API, so the date page keeps the dates it fetched before and
            // still offers the refused one.
            driver.Await(() => ApiService.PostApiAsyncObjectResponse<string>("api/Quote/postSetWeekDay", new CustomerSetWeekRequest { CUST_ID = "CID1001", WEEK_DAYS = days }));
        }

        /// <summary>Waits for the popups to go: work after a dialog's answer runs partly on SQLite threads, which the host's settling may not see.</summary>
        internal static void UntilNoPopup(Driver driver)
        {
            // Fails the test if a popup is still up after 10 seconds; Settle then lets the
            // remaining work finish.
            Assert.True(SpinWait.SpinUntil(() => driver.TopPopup == null, TimeSpan.FromSeconds(10)));
            driver.Settle();
        }

        [Fact]
        public void ListLoadsPageByPageStopsAfterTheLastAndStartsOverWhenShownAgain()
        {
            var (driver, vm) = Products();
            using var _ = driver;
            // Products load 10 per page: two scrolls reach all 27 (10 + 10 + 7), and a third adds
            // no duplicate.
            Assert.Equal(10, vm.Products.Count);
            driver.Execute("scroll CollectionView");
            driver.Execute("scroll CollectionView");
            Assert.Equal(27, vm.Products.Count);
            driver.Execute("scroll CollectionView");
            Assert.Equal(27, vm.Products.Select(p => p.ProductNo).Distinct().Count());

            // Coming back from OrderInfoPage resets the same view model to its first page, and one
            // scroll then gives 20 distinct products, so paging starts over.
            ToOrderInfo(driver);
            driver.Execute("tap return_btn.png");
            Assert.IsType<ProductPage>(driver.CurrentPage);
            Assert.Equal(10, vm.Products.Count);
            driver.Execute("scroll CollectionView");
            Assert.Equal(20, vm.Products.Select(p => p.ProductNo).Distinct().Count());
        }

        [Fact]
        public void KeywordShowsOnlyMatchingProductsAndNoMatchShowsNone()
        {
            var (driver, vm) = Products();
            using var _ = driver;
            driver.Execute("type AdvancedEntry 雞");
            driver.Execute("tap 搜尋");
            // Each shown name contains the keyword, in list order.
            Assert.Equal(new[] { "雞腿肉", "雞胸肉", "雞蛋" }, vm.Products.Select(p => p.ProductName));
            driver.Execute("type AdvancedEntry 沒有這種商品");
            // Pressing enter in the entry searches like the button; a keyword with no match
            // empties the list.
            driver.Execute("enter AdvancedEntry");
            Assert.Empty(vm.Products);
        }

        /// <summary>
        /// The count stays within 1 to 999: 2 minus gives 1, 1 minus stays 1, 998 plus gives 999,
        /// and 999 plus stays 999.
        /// </summary>
        [Theory]
        [InlineData("2", "-", 1)]
        [InlineData("1", "-", 1)]
        [InlineData("998", "+", 999)]
        [InlineData("999", "+", 999)]
        public void TypedCountIsKeptAndMinusPlusStayWithin1To999(string typed, string button, int count)
        {
            var (driver, vm) = Products();
            using var _ = driver;
            driver.Execute("tap CollectionView 0 add_to_cart.png");
            driver.Execute($"type CollectionView 0 Entry {typed}");
            // The typed count reaches the stored cart at once, before any button is tapped.
            Assert.Equal(int.Parse(typed), Cart(driver).Single().Count);
            driver.Execute($"tap CollectionView 0 {button}");
            Assert.Equal(count, vm.Products[0].Count);
            // Both the row and the stored line must hold the limited value.
            Assert.Equal(count, Cart(driver).Single().Count);
        }

        [Fact]
        public void CountChosenForAProductNotInTheCartSurvivesTheNextPageAndGoesIntoTheCart()
        {
            var (driver, vm) = Products();
            using var _ = driver;
            // A count typed before adding is kept on the row through the next page load, and
            // adding then stores it.
            driver.Execute("type CollectionView 0 Entry 5");
            driver.Execute("scroll CollectionView");
            Assert.Equal(5, vm.Products[0].Count);
            driver.Execute("tap CollectionView 0 add_to_cart.png");
            Assert.Equal(5, Cart(driver).Single().Count);
        }

        [Fact]
        public void AListLeftEarlierNoLongerFollowsTheCartOnlyTheShownOneDoes()
        {
            var (driver, left) = Products();
            using var _ = driver;
            driver.Execute("tap CollectionView 0 add_to_cart.png");
            driver.Execute("tap return_btn.png");
            driver.Execute("tap 商品列表");
            var shown = (ProductViewModel)driver.CurrentPage.BindingContext;
            driver.Execute("tap cart.png");
            driver.Execute("tap CollectionView 0 delete.png");
            driver.Execute("tap 關閉");
            // Deleting in the cart popup updates only the shown list's count and mark; left still
            // has one line and its mark.
            Assert.Equal((0, false), (shown.CartCount, shown.Products[0].IsAddToShoppingCart));
            Assert.Equal((1, true), (left.CartCount, left.Products[0].IsAddToShoppingCart));
        }

        [Fact]
        public void CartMarkBadgeAndCountsSurviveLeavingAndReopeningTheList()
        {
            var (driver, vm) = Products();
            using var _ = driver;
            // Row 2 is tapped twice, and the second tap takes it out again, leaving 2 lines (rows
            // 0 and 1).
            foreach (var row in new[] { 0, 1, 2, 2 })
                driver.Execute($"tap CollectionView {row} add_to_cart.png");
            driver.Execute("type CollectionView 1 Entry 12");
            Assert.Equal(2, vm.CartCount);

            driver.Execute("tap return_btn.png");
            driver.Execute("tap 商品列表");
            // Reopening gives a new view model, which must rebuild the count, marks and typed
            // counts from the stored cart.
            vm = (ProductViewModel)driver.CurrentPage.BindingContext;
            Assert.Equal(2, vm.CartCount);
            Assert.Equal(new[] { true, true, false }, vm.Products.Take(3).Select(p => p.IsAddToShoppingCart));
            Assert.Equal(12, vm.Products[1].Count);
        }

        [Fact]
        public void CameraIconOpensThatProductsImageAndCloseClosesIt()
        {
            var (driver, _) = Products();
            using var __ = driver;
            // Row 4's camera icon opens that product's image popup, and the screen then shows the
            // product's name.
            var screen = driver.Execute("tap CollectionView 4 camera_black.png");
            Assert.IsType<ImagePopupPage>(driver.TopPopup);
            Assert.Contains("洋蔥", screen);
            driver.Execute("tap 關閉");
            Assert.Null(driver.TopPopup);
        }

        [Fact]
        public void CartPopupChangesTheLocalCartAndAnEmptyCartCannotBeOrdered()
        {
            var (driver, vm) = Products();
            using var _ = driver;
            Assert.Contains("購物車目前是空的", driver.Execute("tap cart.png"));
            driver.Execute("tap 確認數量");
            Assert.Equal("請先加入商品", driver.PendingDialog?.Message);
            driver.Execute("ok");
            driver.Execute("tap 關閉");

            driver.Execute("tap CollectionView 0 add_to_cart.png");
            driver.Execute("tap CollectionView 1 add_to_cart.png");
            driver.Execute("tap cart.png");
            // In the popup, row 0 plus takes P001 from 1 to 2, and row 1 typed 7 then minus leaves
            // P002 at 6.
            driver.Execute("tap CollectionView 0 +");
            driver.Execute("type CollectionView 1 Entry 7");
            driver.Execute("tap CollectionView 1 -");
            Assert.Equal(new[] { ("P001", 2), ("P002", 6) }, Cart(driver).Select(p => (p.ProductNo, p.Count)));
            // The delete updates the popup's item count at once, and the stored cart then keeps
            // only P002.
            Assert.Contains("共 1 品項", driver.Execute("tap CollectionView 0 delete.png"));
            driver.Execute("tap 關閉");
            Assert.Equal(new[] { ("P002", 6) }, Cart(driver).Select(p => (p.ProductNo, p.Count)));
            // The list under the popup follows: one line, and P001 is no longer marked.
            Assert.Equal(1, vm.CartCount);
            Assert.False(vm.Products[0].IsAddToShoppingCart);
        }

        /// <summary>The customer orders for itself (ORDX_SRC 0, ORDX_CST its number); a sales user as agent (1, its USER_GUID).</summary>
        [Theory]
        [InlineData("A1001", "cust1001", "0", "1001")]
        [InlineData("sales01", "sales123", "1", "5a6f2c1e-0b7d-4c39-9a51-3f2e8d7c1a01")]
        public void OrderIsPlacedOnThePickedDateConfirmedAndListed(string account, string password, string source, string orderedBy)
        {
            var (driver, _) = Products(account, password);
            using var __ = driver;
            var info = ToOrderInfo(driver);
            // Each offered date has one picker label, paired by index and starting with that date
            // as yyyy/MM/dd.
            Assert.Equal(info.dateList.Count, info.UndevDayList.Count);
            Assert.All(info.dateList, (d, i) => Assert.StartsWith(d.ToString("yyyy/MM/dd"), info.UndevDayList[i]));
            driver.Execute("pick picker 1");
            driver.Execute("type Editor 請放後門");
            driver.Execute("tap 確認日期");

            // Confirming the second date with a remark moves to the check page, leaving no popup,
            // and its view model holds the date and the order number.
            Assert.IsType<OrderInfoCheckPage>(driver.CurrentPage);
            Assert.Null(driver.TopPopup);
            var check = (OrderInfoCheckViewModel)driver.CurrentPage.BindingContext;
            Assert.Equal(info.dateList[1], check.Date);
            // Sending leads to the complete page, which shows the number and date, and the local
            // cart is emptied.
            var screen = driver.Execute("tap 訂單確認送出");
            Assert.IsType<OrderCompletePage>(driver.CurrentPage);
            Assert.Contains("訂單編號 " + check.OrderNo, screen);
            Assert.Contains(check.Date.ToString("yyyy年MM月dd日"), screen);
            Assert.Empty(Cart(driver));
            driver.Execute("tap 回首頁");
            Assert.IsType<IndexPage>(driver.CurrentPage);

            driver.Execute("tap 歷史訂單");
            // The order is found in history by its number, which must be unique there, and its
            // fields must match the case and the remark.
            var order = ((HistoricalOrderViewModel)driver.CurrentPage.BindingContext).HistoryOrderList.Single(o => o.DOCX_NOX == check.OrderNo);
            Assert.Equal(("新建", source, orderedBy, "請放後門", check.Date.ToString("yyyy/MM/dd")),
                (order.OrderStatus, order.ORDX_SRC, order.ORDX_CST, order.DOCX_RMK, order.SALE_DTE));
        }

        [Fact]
        public void BackAStepWithdrawsTheOrderAndKeepsTheCart()
        {
            var (driver, _) = Products();
            using var __ = driver;
            ToOrderInfo(driver);
            driver.Execute("tap 確認日期");
            var orderNo = ((OrderInfoCheckViewModel)driver.CurrentPage.BindingContext).OrderNo;
            // Going back a step withdraws the order on the server but keeps the cart line.
            driver.Execute("tap 回上一步");
            Assert.IsType<OrderInfoPage>(driver.CurrentPage);
            Assert.Single(Cart(driver));
            // Confirming the withdrawn number straight through the API must be refused; the
            // refusal arrives as an exception whose message carries 查無訂單.
            var refused = Assert.ThrowsAny<Exception>(() => driver.Await(() =>
                ApiService.PostApiAsyncObjectResponse<string>("api/Order/postConfirmOrder", new HistoryOrderInfo { DOCX_NOX = orderNo })));
            Assert.Contains("查無訂單", refused.Message);

            // Confirming again still works after the withdrawal.
            driver.Execute("tap 確認日期");
            Assert.IsType<OrderInfoCheckPage>(driver.CurrentPage);
        }

        [Fact]
        public void RefusedDateShowsTheErrorFetchesTheDatesAgainAndThePageStillWorks()
        {
            var (driver, _) = Products();
            using var __ = driver;
            var info = ToOrderInfo(driver);
            var chosen = info.dateList[0];
            // The server now refuses the first date the page offers, while the page still lists
            // it.
            DropDeliveryWeekday(driver, chosen);

            driver.Execute("tap 確認日期");
            // The refusal shows as an 錯誤 dialog naming the date in yyyy/MM/dd.
            Assert.Equal(("錯誤", $"{chosen:yyyy/MM/dd} 不是可送貨日，請重新選擇送貨日期"), (driver.PendingDialog?.Title, driver.PendingDialog?.Message));
            driver.Execute("ok");
            // After ok the app fetches the dates again, partly off the main thread, so the test
            // waits for the popups to go.
            UntilNoPopup(driver);
            var shown = ((Picker)driver.Find("picker")).Items;
            // The picker shows info.UndevDayList, which the refetch replaced, and the refused date
            // is gone from it.
            Assert.Equal(info.UndevDayList, shown);
            Assert.DoesNotContain(shown, t => t.StartsWith(chosen.ToString("yyyy/MM/dd")));

            // Index 0 now holds another date, and the check page's date equals info.dateList[0],
            // so dateList was refreshed along with the labels.
            driver.Execute("pick picker 0");
            driver.Execute("tap 確認日期");
            var check = (OrderInfoCheckViewModel)Assert.IsType<OrderInfoCheckPage>(driver.CurrentPage).BindingContext;
            Assert.Equal(info.dateList[0], check.Date);
        }
    }
}
