/*
 * Tests the message list and the pop-news popup on a signed-in app. Messages signs in as A1001,
 * closes the home popup and opens 訊息通知, then hands back the driver and the page's
 * MessageViewModel; callers take over disposing the driver. Assertions read counts and lists
 * straight from the view models, the screen text, the popup stack and the thread that raised list
 * changes. The pop-news tests close the news once and then revisit, log out and sign in again to
 * check it stays closed.
 */
using Brarinex.App;
using Brarinex.App.Model;
using Brarinex.App.ViewModels;
using Brarinex.Host;
using Xunit;

namespace Brarinex.Tests
{
    /// <summary>Messages and pop-up news (issue 9). A1001 has 13 messages, 5 unread; the seed has one pop news in force.</summary>
    public class MessageTests
    {
        /// <summary>
        /// Asserting no pending dialog shows that the first page of messages loaded without an
        /// error dialog; the driver is not disposed here.
        /// </summary>
        static (Driver, MessageViewModel) Messages()
        {
            var driver = TestSetup.StartApp();
            driver.SignIn("A1001", "cust1001");
            driver.Execute("tap 關閉");
            driver.Execute("tap 訊息通知");
            Assert.Null(driver.PendingDialog);
            return (driver, (MessageViewModel)driver.CurrentPage.BindingContext);
        }

        [Fact]
        public void MessagesShowCountsAndLoadPagesUntilTheLast()
        {
            var (driver, vm) = Messages();
            using var _ = driver;
            var screen = driver.Screen();
            // The counts are strings on the view model, so they are compared as text.
            Assert.Equal(("13", "5"), (vm.TotalMessageCount, vm.UnReadCount));
            Assert.Contains("\"未讀\"", screen);
            Assert.Contains("\"已讀\"", screen);
            // Messages load 10 per page; one scroll adds the last 3 of the seeded 13 (10 + 3 =
            // 13).
            Assert.Equal(10, vm.MessageList.Count);

            driver.Execute("scroll CollectionView");
            Assert.Equal(13, vm.MessageList.Count);
            driver.Execute("scroll CollectionView");
            // A scroll after the last page must add nothing, so the distinct MSG_ID count stays
            // 13.
            Assert.Equal(13, vm.MessageList.Select(m => m.MSG_ID).Distinct().Count());
            // The invariant culture keeps "/" as the date separator whatever the culture of the
            // machine running the test.
            Assert.Equal(DateTime.Today.AddDays(-60).ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture), vm.MessageList[12].UP_DATE);
        }

        [Fact]
        public void OpeningAMessageMarksItReadOnce()
        {
            var (driver, vm) = Messages();
            using var _ = driver;
            driver.Execute("scroll CollectionView");
            // The second page is loaded first so that the later reload back to 10 rows can be
            // seen.
            var screen = driver.Execute("tap CollectionView 1");

            Assert.IsType<MessagePopupPage>(driver.TopPopup);
            Assert.Contains("新品上架：冷凍烏龍麵", screen);
            Assert.Contains(DateTime.Today.AddDays(-2).ToString("yyyy年MM月dd日"), screen);
            Assert.Contains("冷凍烏龍麵5入裝已上架", screen);
            Assert.Equal("已讀", vm.MessageList[1].READ);  // marked on the "success" reply

            driver.Execute("tap 關閉");
            Assert.Null(driver.TopPopup);
            // Closing the popup refreshes from the server: unread drops from 5 to 4, and the list
            // reloads its first page of 10 with no duplicates, dropping the scrolled-in rows.
            Assert.Equal(("13", "4"), (vm.TotalMessageCount, vm.UnReadCount));
            Assert.Equal("已讀", vm.MessageList[1].READ);
            Assert.Equal(10, vm.MessageList.Select(m => m.MSG_ID).Distinct().Count());
            Assert.Equal(10, vm.MessageList.Count);
        }

        /// <summary>Reading a message refreshes only the page shown, and its list changes on the main thread.</summary>
        [Fact]
        public void ReadingAMessageRefreshesOnlyTheShownPageOnTheMainThread()
        {
            var (driver, left) = Messages();
            using var _ = driver;
            // Leaving and reopening 訊息通知 gives a second MessageViewModel; left keeps the first
            // one, now off screen.
            driver.Execute("tap return_btn.png");
            driver.Execute("tap 訊息通知");
            var vm = (MessageViewModel)driver.CurrentPage.BindingContext;
            var onMain = new List<bool>();
            // Records, for each change to the shown list, whether it ran on the app's main thread.
            vm.MessageList.CollectionChanged += (s, e) => onMain.Add(Thread.CurrentThread == driver.Platform.MainThread);

            driver.Execute("tap CollectionView 1");
            driver.Execute("tap 關閉");
            // Only the shown page drops to 4 unread; the left view model keeps its 5.
            Assert.Equal(("4", "5"), (vm.UnReadCount, left.UnReadCount));
            // NotEmpty is needed because Assert.All passes on an empty list.
            Assert.NotEmpty(onMain);
            Assert.All(onMain, Assert.True);
        }

        [Theory]
        [InlineData("true", "已讀")]
        [InlineData("True", "已讀")]
        [InlineData("false", "未讀")]
        [InlineData("1", "未讀")]
        [InlineData(null, "未讀")]
        public void ReadFlagShowsAsLabel(string read, string label) => Assert.Equal(label, new Message { READ = read }.READ);

        /// <summary>
        /// Each case gives, as semicolon-separated driver commands, a way to come back to the
        /// landing page and a way to log out, since a customer and a sales user reach them
        /// differently.
        /// </summary>
        [Theory]
        [InlineData("A1001", "cust1001", "tap 訊息通知;tap return_btn.png", "tap MenuSwitchCommand;tap 登出")]
        [InlineData("sales01", "sales123", "tap CollectionView 0;tap 關閉;tap MenuSwitchCommand;tap 挑選客戶", "tap index_menu_m6.png")]
        public void PopNewsShowsUntilClosedOnce(string account, string password, string visitAgain, string logout)
        {
            using var driver = TestSetup.StartApp();
            var screen = driver.SignIn(account, password);
            var first = driver.CurrentPage;
            Assert.IsType<PopNewsPopupPage>(driver.TopPopup);
            Assert.Contains("年終盤點暫停出貨", screen);
            // Only news in force shows; the seeded expired one must not appear.
            Assert.DoesNotContain("已過期", screen);

            driver.Execute("tap 關閉");
            Assert.Null(driver.TopPopup);
            foreach (var command in visitAgain.Split(';')) driver.Execute(command);
            // Coming back to the same kind of page must not show the closed news again.
            Assert.IsType(first.GetType(), driver.CurrentPage);
            Assert.Null(driver.TopPopup);

            foreach (var command in logout.Split(';')) driver.Execute(command);
            // A new sign-in after logging out must not bring it back either, so the close outlives
            // the session.
            driver.SignIn(account, password);
            Assert.IsType(first.GetType(), driver.CurrentPage);
            Assert.Null(driver.TopPopup);
            Assert.Null(driver.PendingDialog);
        }

        /// <summary>With no customer id, the home page asks with the user's GUID; the read must be recorded for that id.</summary>
        [Fact]
        public void PopNewsAskedWithoutCustomerIdIsRecordedForTheUser()
        {
            using var driver = TestSetup.StartApp();
            driver.SignIn("sales01", "sales123");
            // The MainViewModel is built on the main thread, outside any page, and its calls are
            // awaited through the driver.
            var home = driver.OnMain(() => new MainViewModel());
            driver.Await(() => home.GetCurrentUser());
            driver.Await(() => home.CheckPopNews());
            // Two popups are stacked: the news still open from sign-in and the one this
            // CheckPopNews added.
            Assert.Equal(2, driver.OnMain(() => Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count));

            // Closing must record the read under the user's GUID with no error dialog, so a
            // further CheckPopNews leaves no popup.
            driver.Execute("tap 關閉");
            Assert.Null(driver.PendingDialog);
            driver.Await(() => home.CheckPopNews());
            Assert.Null(driver.TopPopup);
        }
    }
}
