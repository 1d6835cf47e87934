/*
 * Checks the home page, its side menu and the account pages. Home signs in and dismisses the popup
 * after sign-in. For accounts that land on CustomerChoicePage, it also picks the first customer,
 * so every test starts on IndexPage with no popup. Tests cover the home tiles and menu entries,
 * the menu for customer, sales and admin accounts, switching customers, logging out, the tutorial
 * link, the user information rows, and changing a password both by choice and when sign-in demands
 * it.
 */
using Brarinex.App;
using Brarinex.App.Model;
using Brarinex.App.Service;
using Brarinex.App.ViewModels;
using Brarinex.Host;
using Xunit;

namespace Brarinex.Tests
{
    /// <summary>Home, side menu and the account pages (issue 5).</summary>
    public class HomeTests
    {
        /// <summary>Signs in and closes the pop news; staff also pick their first customer (大同小吃, A1004).</summary>
        static Driver Home(string account, string password)
        {
            var driver = TestSetup.StartApp();
            driver.SignIn(account, password);
            driver.Execute("tap 關閉");
            // Only accounts shown a customer list land here. Row 0 is picked and the popup that
            // follows is closed.
            if (driver.CurrentPage is CustomerChoicePage)
            {
                driver.Execute("tap CollectionView 0");
                driver.Execute("tap 關閉");
            }
            // Both asserts fail the calling test at once if sign-in did not end on a clear home
            // page.
            Assert.IsType<IndexPage>(driver.CurrentPage);
            Assert.Null(driver.TopPopup);
            return driver;
        }

        [Fact]
        public void HomeGreetsShowsTheCartCountAndEachTileOpensItsPage()
        {
            using var driver = Home("A1001", "cust1001");
            // Clearing the cart after sign-in makes the one product added on ProductPage below
            // leave the badge at exactly 1.
            driver.Await(() => new ShoppingCartDetailService().Clear());
            Assert.Contains("好鮮餐廳", driver.Execute("show"));

            var tiles = new[] { ("常購商品", typeof(FrequentlyPurchasedPage)), ("商品列表", typeof(ProductPage)),
                ("歷史訂單", typeof(HistoricalOrdersPage)), ("訊息通知", typeof(MessagePage)), ("個人資訊", typeof(UserInfoPage)) };
            // Each tile must open its page, and return_btn must lead back to IndexPage. Only on
            // ProductPage is a row added to the cart.
            foreach (var (tile, page) in tiles)
            {
                driver.Execute("tap " + tile);
                Assert.IsType(page, driver.CurrentPage);
                if (page == typeof(ProductPage)) driver.Execute("tap CollectionView 0 add_to_cart.png");
                driver.Execute("tap return_btn.png");
                Assert.IsType<IndexPage>(driver.CurrentPage);
            }
            // The badge is read from the home page's MainViewModel after the last return.
            Assert.Equal(1, ((MainViewModel)driver.CurrentPage.BindingContext).CartCount);
            Assert.Null(driver.PendingDialog);
        }

        [Fact]
        public void MenuEntriesOpenTheirPagesAndCloseTheMenu()
        {
            using var driver = Home("A1001", "cust1001");
            // Opening the menu shows the greeting, and tapping outside it must close it.
            Assert.Contains("Hi! 好鮮餐廳", driver.Execute("tap MenuSwitchCommand"));
            driver.Execute("tap outside");
            Assert.Null(driver.TopPopup);

            var entries = new[] { ("常購商品", typeof(FrequentlyPurchasedPage)), ("商品列表", typeof(ProductPage)),
                ("歷史訂單", typeof(HistoricalOrdersPage)), ("訊息通知", typeof(MessagePage)),
                ("個人資訊", typeof(UserInfoPage)), ("修改密碼", typeof(ChangePasswordPage)) };
            // Every entry must open its page and also close the menu popup.
            foreach (var (entry, page) in entries)
            {
                driver.Execute("tap MenuSwitchCommand");
                Assert.IsType<MenuPopupPage>(driver.TopPopup);
                driver.Execute("tap " + entry);
                Assert.IsType(page, driver.CurrentPage);
                Assert.Null(driver.TopPopup);
                driver.Execute("tap return_btn.png");
            }
        }

        [Theory]
        [InlineData("A1001", "cust1001", false)]
        [InlineData("sales01", "sales123", true)]
        [InlineData("admin", "admin123", true)]
        public void CustomerChoiceShowsInTheMenuOnlyForSalesAndAdmin(string account, string password, bool shown)
        {
            using var driver = Home(account, password);
            var screen = driver.Execute("tap MenuSwitchCommand");
            Assert.Equal(shown, screen.Contains("挑選客戶"));
            // The screen text and the view model flag must agree.
            Assert.Equal(shown, ((MenuPopupViewModel)driver.TopPopup.BindingContext).IsNeedShowCustomerChoicePage);
        }

        [Fact]
        public void SwitchingCustomerEmptiesBothCartsAndReturnsToCustomerChoice()
        {
            using var driver = Home("sales01", "sales123");
            driver.Execute("tap 商品列表");
            driver.Execute("tap CollectionView 0 add_to_cart.png");
            driver.Execute("tap return_btn.png");
            // A quote cart row is added straight through its service, so both carts hold something
            // before the switch.
            driver.Await(() => new QuoteCartDetailService().AddDetail(new QuoteProduct { ProductNo = "P001", SendPrice = "55" }));

            driver.Execute("tap MenuSwitchCommand");
            driver.Execute("tap 挑選客戶");

            Assert.IsType<CustomerChoicePage>(driver.CurrentPage);
            // Choosing 挑選客戶 must empty the shopping cart and the quote cart alike.
            Assert.Empty(driver.Await(() => new ShoppingCartDetailService().GetAllDetail()));
            Assert.Empty(driver.Await(() => new QuoteCartDetailService().GetAllDetail()));
        }

        [Theory]
        [InlineData("A1001", "cust1001", "tap MenuSwitchCommand;tap 登出")]
        [InlineData("sales01", "sales123", "tap MenuSwitchCommand;tap 登出")]
        [InlineData("sales01", "sales123", "tap MenuSwitchCommand;tap 挑選客戶;tap index_menu_m6.png")]
        public void LogoutReturnsToTheSignInPage(string account, string password, string commands)
        {
            using var driver = Home(account, password);
            // The commands are split on semicolons and run in order. The third case logs out from
            // CustomerChoicePage through its menu icon.
            foreach (var command in commands.Split(';')) driver.Execute(command);
            Assert.IsType<LoginPage>(driver.CurrentPage);
            Assert.Null(driver.TopPopup);
        }

        [Theory]
        [InlineData("A1001", "cust1001", "Browser: https://example.com/brarinex/tutorial")]
        [InlineData("A1003", "cust1003", "")]
        public void TutorialOpensTheCustomersWebUrl(string account, string password, string printed)
        {
            using var driver = Home(account, password);
            driver.Execute("tap MenuSwitchCommand");
            // Opening the tutorial writes a line to the console. Output is captured in a
            // StringWriter and restored in finally, even if Execute throws.
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try { driver.Execute("tap 教學影片"); }
            finally { Console.SetOut(console); }
            // A1003 has no tutorial address, so nothing is printed and no dialog appears.
            Assert.Equal(printed, output.ToString().Trim());
            Assert.Null(driver.PendingDialog);
        }

        [Fact]
        public void UserInfoShowsTheCustomersFields()
        {
            using var driver = Home("A1001", "cust1001");
            var screen = driver.Execute("tap 個人資訊");
            // Each expected field value must appear in the rendered screen text.
            foreach (var value in new[] { "好鮮餐廳", "02-2345-1001", "0912345001", "一,三,五,六", "order@haoxian.example", "\"14\"", "否", "月結30天" })
                Assert.Contains(value, screen);
        }

        /// <summary>A1013 has no mobile number (optioN3); B2001 has neither phone (optioN2, optioN3).</summary>
        [Theory]
        [InlineData("A1013", "cust1013", true, false)]
        [InlineData("B2001", "cust2001", false, false)]
        public void UserInfoRowsShowOnlyWithAValue(string account, string password, bool phone1, bool phone2)
        {
            using var driver = Home(account, password);
            var screen = driver.Execute("tap 個人資訊");
            var vm = (UserInfoViewModel)driver.CurrentPage.BindingContext;
            // IsNeedShowOptioN2 and IsNeedShowOptioN3 decide whether the 電話一 and 電話二 rows appear.
            // The company name row shows either way.
            Assert.Equal((phone1, phone2), (vm.IsNeedShowOptioN2, vm.IsNeedShowOptioN3));
            Assert.Equal((phone1, phone2), (screen.Contains("電話一"), screen.Contains("電話二")));
            Assert.Contains("公司名稱", screen);
        }

        [Fact]
        public void ChangedPasswordIsTheOnlyOneThatSignsInNext()
        {
            using var driver = Home("A1003", "cust1003");
            driver.Execute("tap MenuSwitchCommand");
            driver.Execute("tap 修改密碼");
            driver.Execute("type AdvancedEntry abc123");
            driver.Execute("type AdvancedEntry#2 abc123");
            driver.Execute("tap 修改");
            // After the change, the old password is refused with 帳號或密碼錯誤! and only the new one
            // signs in.
            Assert.Equal("密碼已變更，下次登入請使用新密碼", driver.PendingDialog?.Message);
            driver.Execute("ok");
            driver.Execute("tap return_btn.png");
            driver.Execute("tap MenuSwitchCommand");
            driver.Execute("tap 登出");

            driver.SignIn("A1003", "cust1003");
            Assert.Equal("帳號或密碼錯誤!", driver.PendingDialog?.Message);
            driver.Execute("ok");
            driver.SignIn("A1003", "abc123");
            Assert.IsType<IndexPage>(driver.CurrentPage);
        }

        [Theory]
        [InlineData("", "", "必填", "必填")]
        [InlineData("abc", "", "新密碼至少6個字元", "必填")]
        [InlineData("abcdef", "abc", "", "新密碼至少6個字元")]
        [InlineData("abcdef", "abcdeg", "", "新密碼與確認新密碼不相符")]
        public void PasswordHintsStopTheChange(string newPassword, string confirmation, string newHint, string confirmHint)
        {
            using var driver = Home("A1001", "cust1001");
            driver.Execute("tap MenuSwitchCommand");
            driver.Execute("tap 修改密碼");
            // The values are quoted, so the empty cases type an empty text.
            driver.Execute($"type AdvancedEntry \"{newPassword}\"");
            driver.Execute($"type AdvancedEntry#2 \"{confirmation}\"");
            var screen = driver.Execute("tap 修改");

            var vm = (ChangePasswordViewModel)driver.CurrentPage.BindingContext;
            // Empty fields give 必填, and fewer than 6 characters give the length hint. A
            // confirmation that differs gives the mismatch hint, while an empty new-password hint
            // means that field passed.
            Assert.Equal((newHint, confirmHint), (vm.NewPasswdFormatCheck, vm.CheckPasswdFormatCheck));
            Assert.Contains(confirmHint, screen);
            // Without a dialog no change was sent, so any hint stops the change.
            Assert.Null(driver.PendingDialog);
        }

        [Fact]
        public void ForcedResetSetsANewPasswordAndLogsOut()
        {
            using var driver = TestSetup.StartApp();
            driver.SignIn("A1002", "cust1002");
            // Account A1002 must reset its password at sign-in, so it lands on ChangePasswordPage
            // instead of home. After the confirmation it returns to LoginPage, where only the new
            // password works.
            Assert.IsType<ChangePasswordPage>(driver.CurrentPage);
            driver.Execute("type AdvancedEntry newpw2");
            driver.Execute("type AdvancedEntry#2 newpw2");
            driver.Execute("tap 修改");
            Assert.Contains("請以新密碼重新登入", driver.PendingDialog?.Message);
            driver.Execute("ok");
            Assert.IsType<LoginPage>(driver.CurrentPage);

            driver.SignIn("A1002", "newpw2");
            Assert.IsType<IndexPage>(driver.CurrentPage);
        }
    }
}
