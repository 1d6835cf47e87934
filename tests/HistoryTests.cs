/*
 * Exercises the order history screen for customer A1001 against the seeded orders. History signs
 * in, or reuses a given driver, and returns the HistoricalOrderViewModel whose totals and
 * HistoryOrderList the tests read. Some tests first place an order through OrderTests helpers, to
 * check that a confirmed order is listed and an unconfirmed one is not. Others open an order's
 * detail popup, read its lines through Lines, then cancel, edit or copy the order. They check list
 * status, totals, dialogs and the cart afterwards. An edit passes from the edit popup to
 * OrderInfoPage for date and remark, then back to the history page.
 */
using Brarinex.App;
using Brarinex.App.Model;
using Brarinex.App.Service;
using Brarinex.App.ViewModels;
using Brarinex.Host;
using Xamarin.Forms;
using Xunit;

namespace Brarinex.Tests
{
    /// <summary>
    /// 歷史訂單 (issue 8), as customer A1001: 15 seeded orders (10 新建, 3 取消, 1 已處理, 1 已轉檔), 14 of
    /// them in the last 90 days; the newest (today) has 高麗菜 4, 豬五花肉片 2, 白米 1 and 備註 請放後門.
    /// </summary>
    public class HistoryTests
    {
        /// <summary>
        /// Without a driver, History starts the app, signs in and dismisses the popup that follows.
        /// With one, it reuses that session from wherever it stands. Either way the tap opens a new
        /// history page, so each call returns a new view model.
        /// </summary>
        static (Driver, HistoricalOrderViewModel) History(Driver driver = null)
        {
            if (driver == null)
            {
                driver = TestSetup.StartApp();
                driver.SignIn("A1001", "cust1001");
                driver.Execute("tap 關閉");
            }
            driver.Execute("tap 歷史訂單");
            return (driver, (HistoricalOrderViewModel)driver.CurrentPage.BindingContext);
        }

        /// <summary>
        /// Lines reads the top popup's binding context as OrderDetailViewModel, so it throws when
        /// no popup, or a different popup, is open. Quantities here are strings.
        /// </summary>
        static (string, string)[] Lines(Driver driver) =>
            ((OrderDetailViewModel)driver.TopPopup.BindingContext).OrderDetailList.Select(l => (l.PRODUCT_NAME, l.SALE_QTY)).ToArray();

        [Fact]
        public void TotalsAndOrdersOfTheLast90DaysWithTheirLabelsIncludeOneJustPlacedButNoUnconfirmedOne()
        {
            // The OrderTests helpers bring the app to the order info page. The new order number is
            // read from the check page before it is submitted.
            var (driver, _) = OrderTests.Products();
            using var __ = driver;
            var info = OrderTests.ToOrderInfo(driver);
            driver.Execute("tap 確認日期");
            var placed = ((OrderInfoCheckViewModel)driver.CurrentPage.BindingContext).OrderNo;
            driver.Execute("tap 訂單確認送出");
            driver.Execute("tap 回首頁");
            // An order from another device that was never confirmed stays "W".
            var pending = driver.Await(() => ApiService.PostApiAsyncObjectResponse<ReturnInfo>("api/Order/postCreateOrderWithToken", new OrderModel
            {
                TOKEN = Guid.NewGuid().ToString(), STOR_CDX = "A", CUST_NOX = "1001", ORDX_SRC = "0", DOCX_STS = "W", SALE_DTE = info.dateList[0].ToString("yyyy/MM/dd"),
                l_List_CTB_APP_SSWOD = new() { new CTB_APP_SSWOD { PART_NOX = "P001", SALE_QTY = "1" } },
            })).DOCX_NOX;

            // Totals of 16, 11 and 3 are the 15 seeded orders plus the one just placed, which
            // counts as 新建 (10 + 1). The "W" order is left out of all of them.
            var (_, vm) = History(driver);
            Assert.Equal((16, 11, 3), (vm.OrderTotal, vm.AddTotal, vm.CancelTotal));
            // After one scroll, 15 orders are listed: the 14 seeded within 90 days plus the placed
            // one, which comes first as the newest.
            driver.Execute("scroll CollectionView");
            Assert.Equal(placed, vm.HistoryOrderList[0].DOCX_NOX);
            Assert.DoesNotContain(pending, vm.HistoryOrderList.Select(o => o.DOCX_NOX));
            Assert.Equal(15, vm.HistoryOrderList.Count);
            // Dates are compared as yyyy/MM/dd strings. Year first with fixed widths, ordinal
            // order matches date order.
            Assert.All(vm.HistoryOrderList, o => Assert.True(string.CompareOrdinal(o.DOCX_DTE, DateTime.Today.AddDays(-90).ToString("yyyy/MM/dd")) >= 0));
            var labels = new Dictionary<string, string> { ["0"] = "新建", ["X"] = "取消", ["1"] = "已處理", ["2"] = "已轉檔" };
            // Each status code must carry its label: 0 新建, X 取消, 1 已處理, 2 已轉檔.
            Assert.All(vm.HistoryOrderList, o => Assert.Equal(labels[o.DOCX_STS], o.OrderStatus));
        }

        [Fact]
        public void FiltersNarrowTheListAndLoadMoreWorksAgainAfterAnEarlierListEnded()
        {
            var (driver, vm) = History();
            using var _ = driver;
            driver.Execute("scroll CollectionView");
            driver.Execute("scroll CollectionView");
            // Two scrolls load all 14 orders within the default 90 days. The second scroll ends
            // the list.
            Assert.Equal(14, vm.HistoryOrderList.Count);

            driver.Execute("type Entry 高麗菜");
            driver.Execute("tap 查詢");
            Assert.Equal(4, vm.HistoryOrderList.Count);
            driver.Execute("type Entry 肉");  // one order holds two matching lines: it is listed once
            driver.Execute("tap 查詢");
            // A distinct count equal to the plain count shows the order with two matching lines is
            // not listed twice.
            Assert.Equal(5, vm.HistoryOrderList.Select(o => o.DOCX_NOX).Distinct().Count());
            Assert.Equal(5, vm.HistoryOrderList.Count);
            driver.Execute("type Entry \"\"");
            // Picker index 2 filters to 取消, with the keyword cleared.
            driver.Execute("pick picker 2");
            driver.Execute("tap 查詢");
            Assert.All(vm.HistoryOrderList, o => Assert.Equal("取消", o.OrderStatus));
            Assert.Equal(3, vm.HistoryOrderList.Count);
            // Index 0 drops the status filter. The range from 10 to 2 days ago holds 4 seeded
            // orders.
            driver.Execute("pick picker 0");
            driver.Execute($"type DatePicker {DateTime.Today.AddDays(-10):yyyy/MM/dd}");
            driver.Execute($"type DatePicker#2 {DateTime.Today.AddDays(-2):yyyy/MM/dd}");
            driver.Execute("tap 查詢");
            Assert.Equal(4, vm.HistoryOrderList.Count);

            driver.Execute($"type DatePicker {DateTime.Today.AddDays(-90):yyyy/MM/dd}");
            driver.Execute($"type DatePicker#2 {DateTime.Today:yyyy/MM/dd}");
            driver.Execute("tap 查詢");
            driver.Execute("scroll CollectionView");
            // Widening the range again and scrolling must page once more even though an earlier
            // list had ended, giving all 14 without duplicates.
            Assert.Equal(14, vm.HistoryOrderList.Select(o => o.DOCX_NOX).Distinct().Count());
        }

        [Theory]
        [InlineData("DatePicker", 5)]
        [InlineData("DatePicker#2", -200)]
        public void AStartAfterTheEndIsTakenAsTheOtherDate(string picker, int days)
        {
            var (driver, vm) = History();
            using var _ = driver;
            // A start 5 days ahead falls after the default end, and an end 200 days back falls
            // before the default start. In both cases the other date is set to match.
            driver.Execute($"type {picker} {DateTime.Today.AddDays(days):yyyy/MM/dd}");
            Assert.Equal(vm.QueryStartDateTime.Date, vm.QueryEndDateTime.Date);
        }

        /// <summary>新建 and 已轉檔 offer 作廢訂單 and 修改訂單; 取消 and 已處理 offer only 關閉.</summary>
        [Theory]
        [InlineData("0", true)]
        [InlineData("2", true)]
        [InlineData("X", false)]
        [InlineData("1", false)]
        public void TappingAnOrderShowsItsLinesAndWhatItsStatusAllows(string status, bool changeable)
        {
            var (driver, vm) = History();
            using var _ = driver;
            // Picks the first listed order with the given status, so the seed must have one of
            // each status on the first page.
            var row = vm.HistoryOrderList.ToList().FindIndex(o => o.DOCX_STS == status);
            var screen = driver.Execute($"tap CollectionView {row}");
            Assert.IsType<OrderDetailPopupPage>(driver.TopPopup);
            Assert.NotEmpty(Lines(driver));
            // For the other statuses the check only needs the two buttons not to appear together.
            Assert.Equal(changeable, screen.Contains("修改訂單") && screen.Contains("作廢訂單"));
            driver.Execute("tap 關閉");
            Assert.Null(driver.TopPopup);
        }

        [Fact]
        public void CancellingAnOrderAsksFirstAndThenShowsItCancelled()
        {
            var (driver, vm) = History();
            using var _ = driver;
            driver.Execute("tap CollectionView 0");
            Assert.Equal(new[] { ("高麗菜", "4"), ("豬五花肉片", "2"), ("白米", "1") }, Lines(driver));
            driver.Execute("tap 作廢訂單");
            // Cancelling the confirmation leaves the order as 新建.
            driver.Execute("cancel");
            Assert.Equal("新建", vm.HistoryOrderList[0].OrderStatus);
            driver.Execute("tap 作廢訂單");
            Assert.Equal("您確定要作廢本張訂單嗎？", driver.PendingDialog?.Message);
            driver.Execute("ok");

            Assert.Null(driver.TopPopup);
            Assert.Equal("取消", vm.HistoryOrderList[0].OrderStatus);
            // The order total stays 15 while one order moves from 新建 to 取消 (10 to 9, 3 to 4).
            Assert.Equal((15, 9, 4), (vm.OrderTotal, vm.AddTotal, vm.CancelTotal));
            // The cancelled order's detail no longer offers 作廢訂單.
            Assert.DoesNotContain("作廢訂單", driver.Execute("tap CollectionView 0"));
        }

        [Fact]
        public void AHistoryPageLeftEarlierDoesNotReloadWhenAnOrderIsCancelledOnALaterOne()
        {
            var (driver, left) = History();
            using var _ = driver;
            driver.Execute("tap return_btn.png");
            var (__, vm) = History(driver);
            driver.Execute("tap CollectionView 0");
            driver.Execute("tap 作廢訂單");
            driver.Execute("ok");
            // Only the page that cancelled reloads: it shows 4 cancelled, while the page left
            // earlier still shows 3.
            Assert.Equal((4, 3), (vm.CancelTotal, left.CancelTotal));
        }

        [Fact]
        public void AnEditTheServerRefusesShowsWhyAndClosesTheDetail()
        {
            var (driver, vm) = History();
            using var _ = driver;
            // The first order with status 2 (已轉檔) offers 修改訂單, but the server refuses the edit.
            // After "ok", the detail popup must be closed.
            driver.Execute($"tap CollectionView {vm.HistoryOrderList.ToList().FindIndex(o => o.DOCX_STS == "2")}");
            driver.Execute("tap 修改訂單");
            Assert.EndsWith("目前狀態無法修改", driver.PendingDialog?.Message);
            driver.Execute("ok");
            Assert.Null(driver.TopPopup);
        }

        [Fact]
        public void EditingChangesTheLinesDateAndRemarkWhileCloseLeavesTheOrderAsItWas()
        {
            var (driver, vm) = History();
            using var _ = driver;
            // The sale date is captured so the order info page can be checked to start from it.
            var saleDate = vm.HistoryOrderList[0].SALE_DTE;
            driver.Execute("tap CollectionView 0");
            driver.Execute("tap 修改訂單");
            driver.Execute("tap CollectionView 0 +");
            // Closing the edit popup after a plus discards it: the lines and status stay as they
            // were.
            driver.Execute("tap 關閉");
            driver.Execute("tap CollectionView 0");
            Assert.Equal(new[] { ("高麗菜", "4"), ("豬五花肉片", "2"), ("白米", "1") }, Lines(driver));
            Assert.Equal("新建", vm.HistoryOrderList[0].OrderStatus);

            driver.Execute("tap 修改訂單");
            Assert.IsType<OrderEditPopupPage>(driver.TopPopup);
            // Plus raises 高麗菜 from 4 to 5, typing sets 白米 (row 2) to 5, and deleting row 1 removes
            // 豬五花肉片. This gives the two final lines checked below.
            driver.Execute("tap CollectionView 0 +");
            driver.Execute("type CollectionView 2 Entry 5");
            driver.Execute("tap CollectionView 1 delete.png");
            driver.Execute("tap 確認數量");
            // The order info page opens with the order's own date and remark.
            var info = (OrderInfoViewModel)Assert.IsType<OrderInfoPage>(driver.CurrentPage).BindingContext;
            Assert.StartsWith(saleDate, info.SelectedDateText);
            Assert.Equal("請放後門", info.Remark);
            // Picking index 0 chooses the first offered date, which the list must then show as the
            // order's sale date.
            driver.Execute("pick picker 0");
            driver.Execute("type Editor 改放前門");
            driver.Execute("tap 確認日期");

            Assert.IsType<HistoricalOrdersPage>(driver.CurrentPage);
            Assert.Equal(("新建", info.dateList[0].ToString("yyyy/MM/dd")), (vm.HistoryOrderList[0].OrderStatus, vm.HistoryOrderList[0].SALE_DTE));
            Assert.Contains("備註:改放前門", driver.Execute("tap CollectionView 0"));
            Assert.Equal(new[] { ("高麗菜", "5"), ("白米", "5") }, Lines(driver));
        }

        [Fact]
        public void ARefusedEditDateShowsTheErrorAndOffersTheDatesFetchedAgain()
        {
            var (driver, vm) = History();
            using var _ = driver;
            driver.Execute("tap CollectionView 0");
            driver.Execute("tap 修改訂單");
            driver.Execute("tap 確認數量");
            var info = (OrderInfoViewModel)driver.CurrentPage.BindingContext;
            // UndevDayList and dateList are parallel, so the selected text's index finds the
            // matching date.
            var chosen = info.dateList[info.UndevDayList.IndexOf(info.SelectedDateText)];
            // Dropping that date's delivery weekday on the server makes the confirmation fail with
            // the date in the message.
            OrderTests.DropDeliveryWeekday(driver, chosen);
            driver.Execute("tap 確認日期");
            Assert.Equal($"{chosen:yyyy/MM/dd} 不是可送貨日，請重新選擇送貨日期", driver.PendingDialog?.Message);
            driver.Execute("ok");
            OrderTests.UntilNoPopup(driver);
            Assert.Null(driver.PendingDialog);
            // After the error, the picker shows the refetched dates, and the refused date is no
            // longer among them.
            Assert.Equal(info.UndevDayList, ((Picker)driver.Find("picker")).Items);
            Assert.DoesNotContain(chosen, info.dateList);

            // Choosing the first remaining date succeeds and returns to the history page with that
            // sale date.
            driver.Execute("pick picker 0");
            driver.Execute("tap 確認日期");
            Assert.IsType<HistoricalOrdersPage>(driver.CurrentPage);
            Assert.Equal(info.dateList[0].ToString("yyyy/MM/dd"), vm.HistoryOrderList[0].SALE_DTE);
        }

        /// <summary>
        /// Typing 1 then minus stays 1, and typing 999 then plus stays 999. Typing 1500 then minus
        /// gives 998, which matches clamping to 999 before subtracting 1.
        /// </summary>
        [Theory]
        [InlineData("1", "-", 1)]
        [InlineData("999", "+", 999)]
        [InlineData("1500", "-", 998)]
        public void EditedCountsStayWithin1To999(string typed, string button, int count)
        {
            var (driver, _) = History();
            using var __ = driver;
            driver.Execute("tap CollectionView 0");
            driver.Execute("tap 修改訂單");
            driver.Execute($"type CollectionView 0 Entry {typed}");
            driver.Execute($"tap CollectionView 0 {button}");
            // In the edit view model SALE_QTY is compared as an int, unlike the strings in the
            // detail popup.
            Assert.Equal(count, ((OrderEditViewModel)driver.TopPopup.BindingContext).OrderDetailList[0].SALE_QTY);
        }

        [Fact]
        public void CopyingAnOrderPutsItsLinesInTheCart()
        {
            var (driver, vm) = History();
            using var _ = driver;
            driver.Execute("tap CollectionView 0 複製訂單");
            // The three lines of the newest order become three cart products, so the badge reads
            // 3.
            Assert.Equal(3, vm.CartCount);
            driver.Execute("tap cart.png");
            var cart = (CartViewModel)Assert.IsType<CartPopupPage>(driver.TopPopup).BindingContext;
            Assert.Equal(new[] { ("高麗菜", 4), ("豬五花肉片", 2), ("白米", 1) }, cart.Products.Select(p => (p.ProductName, p.Count)));
        }

        [Fact]
        public void CopyingAnOrderTheServerNoLongerHasLeavesTheCartAsItWas()
        {
            var (driver, _) = OrderTests.Products();
            using var __ = driver;
            OrderTests.ToOrderInfo(driver);
            driver.Execute("tap 確認日期");
            driver.Execute("tap 訂單確認送出");
            driver.Execute("tap 回首頁");
            var (___, vm) = History(driver);
            // Row 0 is the order just placed, so row 1 is the newest seeded order, whose three
            // lines go into the cart.
            driver.Execute("tap CollectionView 1 複製訂單");
            TestSetup.FreshServer();  // the stand-in starts over from its seed: the order just placed is gone
            driver.Execute("tap CollectionView 0 複製訂單");
            // Copying the order the server no longer has shows a dialog, dismissed by "ok". The
            // cart keeps only the three lines copied before.
            driver.Execute("ok");
            Assert.Equal(new[] { "高麗菜", "豬五花肉片", "白米" }, OrderTests.Cart(driver).Select(p => p.ProductName));
            Assert.Equal(3, vm.CartCount);
        }
    }
}
