/*
 * Drives the app through the host's text-command Driver: each test starts a fresh app, signs in,
 * dismisses the news popup and reads the customer choice page's view model. The tests cover the
 * favourite and normal lists, keyword search, paging by scrolling, moving a customer with the
 * star, opening a customer's home page and resetting a customer's password. Asserts go to both the
 * view model and the Driver's screen text.
 */
using Brarinex.App;
using Brarinex.App.Service;
using Brarinex.App.ViewModels;
using Brarinex.Host;
using Xunit;

namespace Brarinex.Tests
{
    /// <summary>選擇客戶 (issue 4): sales01 has 14 customers, 3 of them favourites (A1001-A1003); page size 10.</summary>
    public class CustomerChoiceTests
    {
        /// <summary>
        /// The returned view model is the page's BindingContext, so asserts see the lists the page
        /// binds to; each caller disposes the driver with using.
        /// </summary>
        static (Driver, CustomerChoiceViewModel) Open(string account = "sales01", string password = "sales123")
        {
            var driver = TestSetup.StartApp();
            driver.SignIn(account, password);
            driver.Execute("tap 關閉"); // the pop news
            return (driver, (CustomerChoiceViewModel)driver.CurrentPage.BindingContext);
        }

        static string[] Names(IEnumerable<Brarinex.App.Model.Customer> list) => list.Select(c => c.CUST_SNM).ToArray();

        [Fact]
        public void BothTabsShowTheirCustomers()
        {
            var (driver, vm) = Open();
            using var _ = driver;
            Assert.Equal(new[] { "好鮮餐廳", "老街麵館", "晨光早餐店" }, Names(vm.CommonCustomerList));
            // Eleven customers are not favourites, so the first page shows 10 of them.
            Assert.Equal(10, vm.NormalCustomerList.Count);
            // The bracketed header marks the selected tab; the normal tab is the one shown at
            // start.
            Assert.Contains("[*一般客戶*]", driver.Screen());
            Assert.Contains("大同小吃", driver.Screen());

            var screen = driver.Execute("pick TabView 0");
            Assert.Contains("[*常用客戶*]", screen);
            Assert.Contains("好鮮餐廳", screen);
            Assert.DoesNotContain("大同小吃", screen);
        }

        /// <summary>
        /// The search runs by tapping 搜尋 or by completing the entry; 小 matches two normal customers
        /// and no favourite, 早餐 matches one favourite, and an unknown name empties both lists.
        /// </summary>
        [Theory]
        [InlineData("tap 搜尋", "小", new string[0], new[] { "大同小吃", "小巷甜品" })]
        [InlineData("enter AdvancedEntry", "早餐", new[] { "晨光早餐店" }, new string[0])]
        [InlineData("tap 搜尋", "沒有這家", new string[0], new string[0])]
        public void KeywordFiltersBothLists(string run, string keyword, string[] common, string[] normal)
        {
            var (driver, vm) = Open();
            using var _ = driver;
            driver.Execute($"type AdvancedEntry {keyword}");
            driver.Execute(run);
            Assert.Equal(common, Names(vm.CommonCustomerList));
            Assert.Equal(normal, Names(vm.NormalCustomerList));
        }

        /// <summary>Paging stops on the stand-in's null; coming back to the page starts again from page 0.</summary>
        [Fact]
        public void LoadMoreAppendsStopsAndRestartsWhenThePageReappears()
        {
            var (driver, vm) = Open();
            using var _ = driver;
            // Page 1 adds only the eleventh customer; a second scroll adds nothing.
            driver.Execute("scroll CollectionView");
            Assert.Equal(11, vm.NormalCustomerList.Count);
            driver.Execute("scroll CollectionView");
            Assert.Equal(11, vm.NormalCustomerList.Count);

            driver.Execute("tap index_menu_m9.png");
            // Leaving for another menu page and returning reloads both lists from the first page.
            driver.Execute("tap return_btn.png");
            Assert.IsType<CustomerChoicePage>(driver.CurrentPage);
            Assert.Equal(10, vm.NormalCustomerList.Count);
            Assert.Equal(3, vm.CommonCustomerList.Count);
            driver.Execute("scroll CollectionView");
            // Distinct shows that the restarted paging appended the eleventh customer once.
            Assert.Equal(11, vm.NormalCustomerList.Distinct().Count());
        }

        /// <summary>IS_COMMON "0" moves into the favourites, "1" out; the move is kept at the stand-in.</summary>
        [Theory]
        [InlineData(1, "大同小吃", true)]
        [InlineData(0, "好鮮餐廳", false)]
        public void StarMovesTheCustomerBetweenTheLists(int tab, string name, bool toFavourites)
        {
            var (driver, vm) = Open();
            using var _ = driver;
            // Tab 1 is the normal list and tab 0 the favourites; row 0 of each is the customer
            // named in the case.
            driver.Execute($"pick TabView {tab}");
            driver.Execute("tap CollectionView 0 star.png");

            driver.Execute("tap index_menu_m9.png");
            // Returning reloads the lists, so the asserts see the kept move; favourites go from 3
            // to 4 or 2.
            driver.Execute("tap return_btn.png");
            Assert.Equal(toFavourites, Names(vm.CommonCustomerList).Contains(name));
            Assert.Equal(!toFavourites, Names(vm.NormalCustomerList).Contains(name));
            Assert.Equal(toFavourites ? 4 : 2, vm.CommonCustomerList.Count);
        }

        [Fact]
        public void TappingACustomerOpensItsHomePage()
        {
            var (driver, _) = Open();
            using var __ = driver;
            // Row 1 of the list shown at start (the normal tab) is the customer whose keys are
            // checked below.
            driver.Execute("tap CollectionView 1");
            driver.Execute("tap 關閉");

            Assert.IsType<IndexPage>(driver.CurrentPage);
            Assert.Contains("海港海鮮餐廳有限公司", driver.Screen());
            var row = driver.Await(() => new CustomerService().GetCurrentLoginCustomer());
            Assert.Equal(("CID1005", "A", "1005"), (row.CustomerId, row.StoreNo, row.CustomerNo));
        }

        /// <summary>
        /// The cases are a too-short number, a ten-digit number beginning 02, a pair of quotes, and
        /// a well-formed number whose send fails; each leaves the reset popup open after ok.
        /// </summary>
        [Theory]
        [InlineData("0912", "請輸入正確的手機號碼格式")]
        [InlineData("0224561014", "請輸入正確的手機號碼格式")]
        [InlineData("\"\"", "請重新確認客戶手機號碼")]
        [InlineData("0912999999", "發送重設密碼訊息失敗")]
        public void ResetPasswordRefusesAWrongPhone(string phone, string message)
        {
            var (driver, _) = Open();
            using var __ = driver;
            driver.Execute("tap CollectionView 0 icon_reset_customer_pwd.jpg");
            driver.Execute($"type Entry {phone}");
            driver.Execute("tap 確定重設");

            Assert.Equal(message, driver.PendingDialog?.Message);
            driver.Execute("ok");
            Assert.IsType<ResetCustomerPWPopupPage>(driver.TopPopup);
        }

        [Fact]
        public void ResetPasswordLetsTheCustomerSignInWithTheNewOne()
        {
            var (driver, _) = Open();
            using var __ = driver;
            driver.Execute("tap CollectionView 0 icon_reset_customer_pwd.jpg");
            // The popup comes filled with the customer's phone; A1004 is row 0 of the normal list.
            Assert.Contains("\"0912345004\"", driver.Screen());
            driver.Execute("tap 確定重設");
            Assert.Equal("A1004-大同小吃:密碼已重設 !", driver.PendingDialog?.Message);
            driver.Execute("ok");
            Assert.Null(driver.TopPopup);

            driver.Execute("tap index_menu_m6.png");
            // 345004 matches the last six digits of that phone; signing in with a reset password
            // leads to the change-password page.
            driver.SignIn("A1004", "345004");
            Assert.IsType<ChangePasswordPage>(driver.CurrentPage);
        }

        [Fact]
        public void AdminSeesEveryCustomer()
        {
            var (driver, vm) = Open("admin", "admin123");
            using var _ = driver;
            Assert.IsType<CustomerChoicePage>(driver.CurrentPage);
            Assert.Empty(vm.CommonCustomerList);
            driver.Execute("scroll CollectionView");
            Assert.Equal(16, vm.NormalCustomerList.Count);
            Assert.Contains("南門粥品", Names(vm.NormalCustomerList));
        }
    }
}
