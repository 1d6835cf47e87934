/*
 * Drives the sign-in flow end to end through a host Driver that runs the app against a test web
 * API. It checks which page each kind of account lands on, the dialogs for refused input or an old
 * app version, and how a remembered account carries over to a later start. Each test starts its
 * own app and disposes it with using. The remembered-account tests need what the first app stored
 * to reach a second Driver made directly. One test swaps the API for a server that always answers
 * 500, and it restores a server through TestSetup.FreshServer in a finally block.
 */
using Brarinex.App;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Xunit;

namespace Brarinex.Tests
{
    public class LoginTests
    {
        [Fact]
        public void CustomerSignsInToTheHomePage()
        {
            using var driver = TestSetup.StartApp();
            // A fresh start must show the login page, with no session left from an earlier test.
            Assert.IsType<LoginPage>(driver.CurrentPage);

            driver.SignIn("A1001", "cust1001");

            Assert.IsType<IndexPage>(driver.CurrentPage);
            // The home page opens with a popup over it; 關閉 closes it, and the screen text that
            // Execute returns is what the assertion searches.
            var screen = driver.Execute("tap 關閉");
            Assert.Contains("好鮮餐廳", screen);
            // CartCount sits on the shared ViewModelBase, so the cast works whatever view model
            // the home page binds; a customer's session starts with an empty cart.
            Assert.Equal(0, ((Brarinex.App.ViewModels.ViewModelBase)driver.CurrentPage.BindingContext).CartCount);
        }

        [Theory]
        [InlineData("", "cust1001", "請輸入帳號")]
        [InlineData("A1001", "", "請輸入密碼")]
        [InlineData("A1001", "wrong", "帳號或密碼錯誤!")]
        public void SignInRefusals(string account, string password, string message)
        {
            using var driver = TestSetup.StartApp();
            // The value is quoted inside the command so that an empty string still gives a
            // well-formed type command, as the first case needs.
            driver.Execute($"type account \"{account}\"");
            driver.Execute($"type password \"{password}\"");
            driver.Execute("tap login");

            // PendingDialog is null when no dialog shows, so the null-conditional turns a missing
            // dialog into a failed comparison rather than an exception.
            Assert.Equal(message, driver.PendingDialog?.Message);
            driver.Execute("ok");
            Assert.IsType<LoginPage>(driver.CurrentPage);
        }

        [Fact]
        public void AnOlderAppVersionIsSentToTheStore()
        {
            using var driver = TestSetup.StartApp();
            var version = Brarinex.App.Cores.Constants.AppVersion;
            // AppVersion is static and shared by every test, so the finally block must put the
            // saved value back even when an assertion fails.
            Brarinex.App.Cores.Constants.AppVersion = "2.9";
            try
            {
                driver.SignIn("A1001", "cust1001");
                Assert.Equal("請至下載商店更新程式", driver.PendingDialog?.Message);
                driver.Execute("ok");
                Assert.IsType<LoginPage>(driver.CurrentPage);
            }
            finally
            {
                Brarinex.App.Cores.Constants.AppVersion = version;
            }
        }

        [Theory]
        [InlineData("sales01", "sales123")]
        [InlineData("admin", "admin123")]
        public void SalesAndAdminLandOnCustomerChoice(string account, string password)
        {
            using var driver = TestSetup.StartApp();
            driver.SignIn(account, password);
            Assert.IsType<CustomerChoicePage>(driver.CurrentPage);
        }

        [Fact]
        public void CustomerWithPasswordResetLandsOnChangePassword()
        {
            using var driver = TestSetup.StartApp();
            driver.SignIn("A1002", "cust1002");
            Assert.IsType<ChangePasswordPage>(driver.CurrentPage);
        }

        [Fact]
        public void RememberedAccountSignsInAgainOnTheNextStart()
        {
            using (var first = TestSetup.StartApp())
            {
                // Ticking remember before signing in makes the app keep the account and password
                // for its next start.
                first.Execute("check remember");
                first.SignIn("A1001", "cust1001");
                Assert.IsType<IndexPage>(first.CurrentPage);
            }

            // The second app runs on a Driver made directly, not through TestSetup.StartApp, and
            // must find what the first one remembered.
            using var next = new Brarinex.Host.Driver { Strict = true };
            var screen = next.Start();
            // The remembered account shows in the field, quoted in the screen text; tapping login
            // with nothing typed then succeeds, so the password was kept too.
            Assert.Contains("\"A1001\"", screen);
            next.Execute("tap login");
            Assert.IsType<IndexPage>(next.CurrentPage);
        }

        [Fact]
        public void RememberedPasswordIsDroppedWhenAnotherAccountIsTyped()
        {
            using (var first = TestSetup.StartApp())
            {
                first.Execute("check remember");
                first.SignIn("A1001", "cust1001");
            }

            using var next = new Brarinex.Host.Driver { Strict = true };
            next.Start();
            // Typing a different account drops the remembered password, so the same login tap now
            // asks for one.
            next.Execute("type account B2001");
            next.Execute("tap login");
            Assert.Equal("請輸入密碼", next.PendingDialog?.Message);
        }

        /// <summary>While the server answers every request with 500, opening the history shows both failures.</summary>
        [Fact]
        public void ServerErrorsAreShownNotTakenAsEmptyReplies()
        {
            using var driver = TestSetup.StartApp();
            driver.SignIn("A1001", "cust1001");
            driver.Execute("tap 關閉");
            TestSetup.StopServer();
            var failing = WebApplication.Create(new[] { "--urls", Environment.GetEnvironmentVariable("BRARINEX_API_URL").Replace("/WebApi/", "") });
            // Run adds terminal middleware that answers every request with 500 and an empty body.
            failing.Run(context => { context.Response.StatusCode = 500; return Task.CompletedTask; });
            failing.StartAsync().GetAwaiter().GetResult();
            try
            {
                driver.Execute("tap 歷史訂單");
                Assert.Contains("500", driver.PendingDialog?.Message);  // the totals' GET
                driver.Execute("ok");
                Assert.Equal(Brarinex.App.Cores.Constants.ApiErrorMessage, driver.PendingDialog?.Message);  // the list's POST
            }
            finally
            {
                // The failing app is stopped first because the fresh server needs the same
                // address.
                failing.StopAsync().GetAwaiter().GetResult();
                TestSetup.FreshServer();
            }
        }
    }
}
