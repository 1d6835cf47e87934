/*
 * Covers quoting for staff: the customer list with delivery-day editing, product search with
 * prices, the lowest-price check in the price popup, and sending a quote. OpenCustomers signs in
 * and taps the quote icon; OpenProducts opens the first customer and searches "kg"; Quote opens a
 * row's price popup, types a price and submits it. Quote lines are kept in a local cart read
 * through QuoteCartDetailService, apart from the order cart that one test fills through the
 * shopping-cart services. Each test owns the driver it gets back.
 */
using Brarinex.App;
using Brarinex.App.Model;
using Brarinex.App.Service;
using Brarinex.App.ViewModels;
using Brarinex.Host;
using Xunit;

namespace Brarinex.Tests
{
    /// <summary>報價 (issue 10), as sales01 (14 customers) from the quote icon on CustomerChoicePage.</summary>
    public class QuoteTests
    {
        /// <summary>
        /// Defaults to sales01, while admin reaches the same page; the caller disposes the driver.
        /// </summary>
        static (Driver, QuotedPriceCustomerViewModel) OpenCustomers(string account = "sales01", string password = "sales123")
        {
            var driver = TestSetup.StartApp();
            driver.SignIn(account, password);
            // Closing the news leaves CustomerChoicePage, where index_menu_m9.png is the quote
            // icon.
            driver.Execute("tap 關閉"); // the pop news
            driver.Execute("tap index_menu_m9.png");
            return (driver, (QuotedPriceCustomerViewModel)driver.CurrentPage.BindingContext);
        }

        /// <summary>The product page for 好鮮餐廳 with the products matching "kg" (17 of them).</summary>
        static (Driver, QuotedPriceProductViewModel) OpenProducts()
        {
            var (driver, _) = OpenCustomers();
            driver.Execute("tap CollectionView 0");
            driver.Execute("type AdvancedEntry kg");
            driver.Execute("tap 搜尋");
            return (driver, (QuotedPriceProductViewModel)driver.CurrentPage.BindingContext);
        }

        static void Quote(Driver driver, int row, string price)
        {
            // 報價 is tapped twice: first the row's button that opens the popup, then the popup's
            // button that submits the typed price.
            driver.Execute($"tap CollectionView {row} 報價");
            driver.Execute($"type Entry {price}");
            driver.Execute("tap 報價");
        }

        [Fact]
        public void QuoteIconListsTheCustomersWithSearchAndLoadMore()
        {
            var (driver, vm) = OpenCustomers();
            using var _ = driver;
            Assert.IsType<QuotedPriceCustomerPage>(driver.CurrentPage);
            Assert.Equal(10, vm.AllCustomerList.Count);
            // The screen shows a row's fields joined by " | ", with tappable ones marked (tap);
            // delivery days show as weekday characters.
            Assert.Contains("\"好鮮餐廳\" (tap) | \"1001\" (tap) | \"一,三,五,六\"", driver.Screen());

            driver.Execute("scroll CollectionView");
            driver.Execute("scroll CollectionView");
            // Customers load 10 per page; two scrolls reach all 14 (10 + 4).
            Assert.Equal(14, vm.AllCustomerList.Count);

            driver.Execute("type AdvancedEntry 海");
            driver.Execute("tap 搜尋");
            Assert.Equal(new[] { "海港海鮮樓" }, vm.AllCustomerList.Select(c => c.CUST_SNM));
        }

        [Fact]
        public void DeliveryDaysAreEditedAndSavedAtTheStandIn()
        {
            var (driver, vm) = OpenCustomers();
            using var _ = driver;
            driver.Execute("tap CollectionView 0 修改可送貨日");
            var popup = (DeliveryPopupViewModel)driver.TopPopup.BindingContext;
            // The flags run Sunday to Saturday from the customer's WEEK_DAYS; for row 0, Monday,
            // Wednesday, Friday and Saturday are on.
            Assert.Equal(new[] { false, true, false, true, false, true, true },
                new[] { popup.IsSundayEnable, popup.IsMondayEnable, popup.IsTuesdayEnable, popup.IsWednesdayEnable, popup.IsThursdayEnable, popup.IsFridayEnable, popup.IsSaturdayEnable });

            // Boxes are counted from 1, Sunday first, so #3 turns Tuesday on and #7 turns Saturday
            // off.
            driver.Execute("check CheckBox#3");
            driver.Execute("check CheckBox#7");
            driver.Execute("tap 確認");
            Assert.Null(driver.TopPopup);
            // Saving writes seven flags, Sunday first, to the row at once: "0,1,1,1,0,1,0" means
            // Monday, Tuesday, Wednesday and Friday.
            Assert.Equal("0,1,1,1,0,1,0", vm.AllCustomerList[0].WEEK_DAYS);

            driver.Execute("tap 搜尋"); // reloads page 0 from the stand-in
            // DisplayWeekDays lists the days that are on, giving 一,二,三,五.
            Assert.Equal("一,二,三,五", vm.AllCustomerList[0].DisplayWeekDays);
        }

        [Theory]
        [InlineData("sales01", "sales123", true)]
        [InlineData("admin", "admin123", false)]
        public void OnlySalesMayEditDeliveryDays(string account, string password, bool shown)
        {
            var (driver, vm) = OpenCustomers(account, password);
            using var _ = driver;
            // CanEditDeliveryDays drives both the flag and whether the button shows at all.
            Assert.Equal(shown, vm.CanEditDeliveryDays);
            Assert.Equal(shown, driver.Screen().Contains("修改可送貨日"));
        }

        /// <summary>Quote pages that were left follow no cart close: their counts stay as they were.</summary>
        [Fact]
        public void LeftQuotePagesNoLongerFollowTheCart()
        {
            var (driver, first) = OpenCustomers();
            using var _ = driver;
            // Puts two lines in the order cart for store A and customer 1001 through the services,
            // with no screen involved.
            driver.Await(async () =>
            {
                await new ShoppingCartMainService().AddShoppingCart(new Brarinex.App.Models.ShoppingCart { StoreNo = "A", CustomerNo = "1001" });
                await new ShoppingCartDetailService().AddDetail(new Product { ProductNo = "P001", ProductName = "牛肉片", Count = 1 });
                await new ShoppingCartDetailService().AddDetail(new Product { ProductNo = "P002", ProductName = "豬肉片", Count = 1 });
            });
            driver.Execute("tap CollectionView 0");
            var products = (QuotedPriceProductViewModel)driver.CurrentPage.BindingContext;
            driver.Execute("tap return_btn.png");
            driver.Execute("tap return_btn.png");
            // The counts the two left pages held when left, before the cart changes.
            var counts = (first.CartCount, products.CartCount);

            driver.Execute("tap index_menu_m9.png");
            driver.Execute("tap cart.png");
            driver.Execute("tap CollectionView 0 delete.png");
            driver.Execute("tap 關閉");
            // After one delete the new page counts one line, while the left pages keep their
            // counts.
            Assert.Equal(1, ((QuotedPriceCustomerViewModel)driver.CurrentPage.BindingContext).CartCount);
            Assert.Equal(counts, (first.CartCount, products.CartCount));
        }

        [Fact]
        public void ProductSearchShowsPricesAndLoadsMore()
        {
            var (driver, vm) = OpenProducts();
            using var _ = driver;
            Assert.IsType<QuotedPriceProductPage>(driver.CurrentPage);
            Assert.Equal(10, vm.Products.Count);
            // Each product row shows its suggested and lowest prices as text.
            Assert.Contains("\"建議售價: 70\" (select) | \"最低售價: 55\"", driver.Screen());

            driver.Execute("scroll CollectionView");
            driver.Execute("scroll CollectionView");
            // 10 per page again: 10 + 7 = 17.
            Assert.Equal(17, vm.Products.Count);
        }

        /// <summary>A price below 最低售價 (55 for P001) is put back to it and the popup stays.</summary>
        [Theory]
        [InlineData("50", "55", 0)]
        [InlineData("55", null, 1)]
        [InlineData("60", null, 1)]
        public void PriceAgainstTheLowestPrice(string price, string putBack, int lines)
        {
            var (driver, vm) = OpenProducts();
            using var _ = driver;
            Quote(driver, 0, price);

            // For 50 the open popup's SendPrice is put back to 55; 55 and 60 are accepted and the
            // popup closes, so the chain gives null.
            Assert.Equal(putBack, (driver.TopPopup?.BindingContext as PricePopupViewModel)?.SendPrice);
            // A refused price adds no line, and an accepted one adds one.
            Assert.Equal(lines, driver.Await(() => new QuoteCartDetailService().GetAllDetail()).Count);
            Assert.Equal(putBack == null ? "送出報價(1)" : "送出報價(0)", vm.SendPriceCartItemCount);
        }

        [Fact]
        public void SendingTheQuoteShowsTheStandInsReply()
        {
            var (driver, _) = OpenProducts();
            using var __ = driver;
            // With no lines the button reads 送出報價(0), and confirming asks for a product first.
            driver.Execute("tap 送出報價(0)");
            driver.Execute("tap 確認送出");
            Assert.Equal("請先加入商品", driver.PendingDialog?.Message);
            driver.Execute("ok");
            driver.Execute("tap 關閉");

            Quote(driver, 0, "60");
            Quote(driver, 1, "45");
            driver.Execute("tap 送出報價(2)");
            // Deleting row 1 in the send popup drops P002, so only P001 is sent.
            driver.Execute("tap CollectionView 1 delete.png");
            Assert.Equal(new[] { "P001" }, ((SendPricePopupViewModel)driver.TopPopup.BindingContext).Products.Select(p => p.ProductNo));

            driver.Execute("tap 確認送出");
            Assert.IsType<SendFinishPage>(driver.CurrentPage);
            // The number must be Q, eight digits, then 0001.
            Assert.Matches("報價成功，報價單號：Q\\d{8}0001", ((SendFinishViewModel)driver.CurrentPage.BindingContext).QuotationNo);
            driver.Execute("tap 回首頁");
            // 回首頁 from the finish page takes staff back to CustomerChoicePage.
            Assert.IsType<CustomerChoicePage>(driver.CurrentPage);
        }

        /// <summary>Only a reply containing 報價成功 counts: the stand-in refuses a price below its lowest price.</summary>
        [Fact]
        public void ARefusedQuoteStaysOnThePopup()
        {
            var (driver, _) = OpenProducts();
            using var __ = driver;
            Quote(driver, 0, "60");
            driver.Await(async () =>
            {
                // The stored line is changed so that the price passes the app's own check (20
                // above 10) while the server, whose lowest price is 55, refuses it.
                var cart = new QuoteCartDetailService();
                var line = (await cart.GetAllDetail()).Single();
                line.HeadUPCost = "10"; // a lowest price since raised at the stand-in
                line.SendPrice = "20";
                await cart.UpdateDetail(line);
            });
            driver.Execute("tap 送出報價(1)");
            driver.Execute("tap 確認送出");

            // The refusal shows as 報價失敗 with the server's reason, and after ok the send popup is
            // still open.
            Assert.Equal("報價失敗", driver.PendingDialog?.Title);
            Assert.Contains("低於最低售價 55", driver.PendingDialog?.Message);
            driver.Execute("ok");
            Assert.IsType<SendPricePopupPage>(driver.TopPopup);
        }
    }
}
