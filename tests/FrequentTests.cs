/*
 * Drives the frequently purchased products screen end to end, signed in as customer A1001 with the
 * shopping cart emptied first. Every test starts from Open, which returns the driver and the
 * page's view model. Assertions then read the view model's Products, category lists and cart count
 * after each scripted tap, pick, type, scroll or hold. Tests cover category filtering, keyword
 * search with paging, cart marks and quantities, moving products with the star popup, reordering
 * by long press, renaming and clearing categories, and retrying a failed page load. A using
 * declaration disposes each driver when its test ends.
 */
using Brarinex.App;
using Brarinex.App.Model;
using Brarinex.App.Service;
using Brarinex.App.ViewModels;
using Brarinex.Host;
using Xunit;

namespace Brarinex.Tests
{
    /// <summary>常購商品 (issue 7), as customer A1001: usual products in 蔬菜 (5), 肉品 (4), 乾貨 (3).</summary>
    public class FrequentTests
    {
        /// <summary>
        /// Clears the cart before signing in, so cart counts and marks start from nothing. The tap
        /// on 關閉 dismisses what appears after sign-in, and then the 常購商品 tile is tapped. The cast
        /// throws if navigation did not land on a page bound to FrequentlyPurchasedViewModel.
        /// </summary>
        static (Driver, FrequentlyPurchasedViewModel) Open()
        {
            var driver = TestSetup.StartApp();
            driver.Await(() => new ShoppingCartDetailService().Clear());
            driver.SignIn("A1001", "cust1001");
            driver.Execute("tap 關閉");
            driver.Execute("tap 常購商品");
            return (driver, (FrequentlyPurchasedViewModel)driver.CurrentPage.BindingContext);
        }

        /// <summary>
        /// Names and Choices project the view model's lists to plain strings, so whole lists can be
        /// compared with Assert.Equal in order.
        /// </summary>
        static string[] Names(FrequentlyPurchasedViewModel vm) => vm.Products.Select(p => p.ProductName).ToArray();
        static string[] Choices(FrequentlyPurchasedViewModel vm) => vm.DisplayProductCategoryList.Select(c => c.CategoryName).ToArray();

        [Theory]
        [InlineData(1, "CID1001-1", 5)]
        [InlineData(2, "CID1001-2", 4)]
        [InlineData(3, "CID1001-3", 3)]
        public void PickingACategoryShowsOnlyItsProductsAndAllShowsAll(int choice, string categoryId, int count)
        {
            var (driver, vm) = Open();
            using var _ = driver;
            Assert.IsType<FrequentlyPurchasedPage>(driver.CurrentPage);
            // 全部 sits at index 0, so choices 1 to 3 in the inline data pick the three named
            // categories in this order.
            Assert.Equal(new[] { "全部", "蔬菜", "肉品", "乾貨" }, Choices(vm));
            // The three categories hold 5 + 4 + 3 = 12 products, but only 10 show at first, so the
            // first page holds 10 and the rest come on load more.
            Assert.Equal(10, vm.Products.Count);

            driver.Execute($"pick SelectionView {choice}");
            // Each category holds at most 5 products, so it fits in one page and the count equals
            // the category's total.
            Assert.Equal(count, vm.Products.Count);
            Assert.All(vm.Products, p => Assert.Equal(categoryId, p.Category));

            // Picking index 0 again returns to the unfiltered first page of 10.
            driver.Execute("pick SelectionView 0");
            Assert.Equal(10, vm.Products.Count);
        }

        [Fact]
        public void KeywordNarrowsAndLoadMoreStopsAfterTheLastPage()
        {
            var (driver, vm) = Open();
            using var _ = driver;
            // The keyword 菜 matches exactly these two names, in this order.
            driver.Execute("type AdvancedEntry 菜");
            driver.Execute("tap 搜尋");
            Assert.Equal(new[] { "高麗菜", "青江菜" }, Names(vm));

            // The quoted pair types an empty text. Searching with it returns to the unfiltered
            // first page.
            driver.Execute("type AdvancedEntry \"\"");
            driver.Execute("tap 搜尋");
            Assert.Equal(10, vm.Products.Count);
            // The first scroll adds the remaining 2 (10 + 2 = 12). The second scroll finds no
            // further page and must leave the count at 12.
            driver.Execute("scroll CollectionView");
            Assert.Equal(12, vm.Products.Count);
            driver.Execute("scroll CollectionView");
            Assert.Equal(12, vm.Products.Count);
        }

        [Fact]
        public void QuantityAndCartMarkFollowTheCartAndTheBadge()
        {
            var (driver, vm) = Open();
            using var _ = driver;
            // Plus, plus, minus is a net of one plus. The later check expects 2 for this row, so a
            // row starts at 1.
            driver.Execute("tap CollectionView 0 +");
            driver.Execute("tap CollectionView 0 +");
            driver.Execute("tap CollectionView 0 -");
            driver.Execute("tap CollectionView 0 add_to_cart.png");
            driver.Execute("tap CollectionView 1 add_to_cart.png");
            // The typed 25 must reach the stored cart row, which is read back through
            // ShoppingCartDetailService rather than the view model.
            driver.Execute("type CollectionView 1 Entry 25");
            Assert.Equal(2, vm.CartCount);
            Assert.Equal(25, driver.Await(() => new ShoppingCartDetailService().GetDetail(vm.Products[1])).Count);

            // Tapping the cart icon on a row already in the cart takes it out: the count drops
            // from 2 to 1 and the mark clears.
            driver.Execute("tap CollectionView 1 add_to_cart.png");
            Assert.Equal(1, vm.CartCount);
            Assert.False(vm.Products[1].IsAddToShoppingCart);

            // Leaving and reopening builds a new view model, so vm is fetched again. Its mark and
            // quantity can then only come from the stored cart.
            driver.Execute("tap return_btn.png");
            driver.Execute("tap 常購商品");
            vm = (FrequentlyPurchasedViewModel)driver.CurrentPage.BindingContext;
            Assert.True(vm.Products[0].IsAddToShoppingCart);
            Assert.Equal(2, vm.Products[0].Count);
            var row = driver.Await(() => new ShoppingCartDetailService().GetDetail(new Product { ProductNo = "P001" }));
            Assert.Equal(2, row.Count);
        }

        /// <summary>The star moves 高麗菜 (蔬菜) to another category, or 移出常購分類 sends "" and takes it off the list.</summary>
        [Theory]
        [InlineData(1, "CID1001-2")]
        [InlineData(3, "")]
        public void StarMovesTheProductOrTakesItOffTheList(int choice, string categoryId)
        {
            var (driver, vm) = Open();
            using var _ = driver;
            // The product is captured before the change so its Category can still be read after it
            // leaves the list.
            var product = vm.Products[0];
            driver.Execute("tap CollectionView 0 star.png");
            var popup = (CategoryPopupViewModel)Assert.IsType<CategoryPopupPage>(driver.TopPopup).BindingContext;
            // The popup preselects the product's current category, and only that one.
            Assert.Equal(new[] { "蔬菜" }, popup.CategoryList.Where(c => c.IsCategorySelected).Select(c => c.CategoryName));

            // Choice 1 in the popup is 肉品 (CID1001-2). Choice 3 is the remove entry, which sets
            // the category to "".
            driver.Execute($"check CollectionView {choice} RadioButton");
            driver.Execute("tap 關閉");

            Assert.Null(driver.TopPopup);
            Assert.Equal(categoryId, product.Category);
            // Under 全部 a moved product stays listed and a removed one disappears. After picking 肉品
            // (index 2 of the filter), only the moved one shows there.
            Assert.Equal(categoryId != "", Names(vm).Contains("高麗菜"));
            driver.Execute("pick SelectionView 2");
            Assert.Equal(categoryId != "", Names(vm).Contains("高麗菜"));
        }

        [Fact]
        public void CategoryChangeAfterTheLastPageReloadsPageOneAndLoadMoreStillWorks()
        {
            var (driver, vm) = Open();
            using var _ = driver;
            // Two scrolls load past the last page, so load more has already reported its end
            // before the category change.
            driver.Execute("scroll CollectionView");
            driver.Execute("scroll CollectionView");
            driver.Execute("tap CollectionView 0 star.png");
            driver.Execute("check CollectionView 1 RadioButton");
            driver.Execute("tap 關閉");
            // The category change reloads only page one.
            Assert.Equal(10, vm.Products.Count);

            driver.Execute("scroll CollectionView");
            // Twelve distinct names after one more scroll shows paging restarted after the reload,
            // with neither gaps nor duplicates.
            Assert.Equal(12, Names(vm).Distinct().Count());
        }

        [Fact]
        public void LongPressMovesTheProductToTheTopAndItStaysThere()
        {
            var (driver, vm) = Open();
            using var _ = driver;
            Assert.Equal("青江菜", vm.Products[3].ProductName);
            // Holding row 3 moves 青江菜 to the top.
            driver.Execute("hold CollectionView 3");
            Assert.Equal("青江菜", vm.Products[0].ProductName);

            driver.Execute("tap return_btn.png");
            driver.Execute("tap 常購商品");
            vm = (FrequentlyPurchasedViewModel)driver.CurrentPage.BindingContext;
            // The order survives reopening: 高麗菜, first before the hold, is now second.
            Assert.Equal(new[] { "青江菜", "高麗菜" }, Names(vm).Take(2));
        }

        [Fact]
        public void RenamingOrClearingACategoryShowsOnFrequentlyPurchased()
        {
            var (driver, vm) = Open();
            using var _ = driver;
            driver.Execute("tap CollectionView 0 add_to_cart.png");
            var screen = driver.Execute("tap 設定分類");
            Assert.IsType<SetProductCategoryPage>(driver.CurrentPage);
            // Row 0 was added to the cart first, so the settings page must show the cart image
            // with a badge of "1".
            Assert.Contains("image cart.png (tap)\n\"1\"", screen);

            driver.Execute("type CollectionView 0 AdvancedEntry 葉菜");
            // Entering a new name for slot 0 saves it and returns to the frequently purchased
            // page, whose filter choices show the rename.
            driver.Execute("enter CollectionView 0 AdvancedEntry");
            Assert.IsType<FrequentlyPurchasedPage>(driver.CurrentPage);
            Assert.Equal(new[] { "全部", "葉菜", "肉品", "乾貨" }, Choices(vm));

            driver.Execute("tap 設定分類");
            // Clearing slot 2 (乾貨) drops it from the choices and drops its product 白米 from the
            // list.
            driver.Execute("tap CollectionView 2 清除");
            Assert.Equal(new[] { "全部", "葉菜", "肉品" }, Choices(vm));
            Assert.DoesNotContain("白米", Names(vm));
        }

        [Fact]
        public void APageLeftBehindNoLongerTakesTheCartClosing()
        {
            // left is the first page's view model. After returning and reopening, only the new
            // page may react when the cart popup closes, so left keeps its first product unmarked.
            var (driver, left) = Open();
            using var _ = driver;
            driver.Execute("tap return_btn.png");
            driver.Execute("tap 常購商品");
            driver.Execute("tap CollectionView 0 add_to_cart.png");
            driver.Execute("tap cart.png");
            driver.Execute("tap 關閉");
            Assert.False(left.Products[0].IsAddToShoppingCart);
        }

        [Fact]
        public void AFailedLoadMoreIsAskedForAgainByTheNext()
        {
            var (driver, vm) = Open();
            using var _ = driver;
            // With the server stopped the scroll fails and shows a dialog, which "ok" dismisses.
            // After a fresh server, the next scroll must ask for the same page again and reach 12.
            TestSetup.StopServer();
            driver.Execute("scroll CollectionView");
            driver.Execute("ok");
            TestSetup.FreshServer();
            driver.Execute("scroll CollectionView");
            Assert.Equal(12, vm.Products.Count);
        }

        /// <summary>SetCategories: an empty name or 新類別 is saved as 新類別 and inactive; any other name is active.</summary>
        [Theory]
        [InlineData("水果", "水果", true)]
        [InlineData("\"\"", "新類別", false)]
        [InlineData("新類別", "新類別", false)]
        public void CategoryNameRule(string typed, string saved, bool active)
        {
            var (driver, vm) = Open();
            using var _ = driver;
            driver.Execute("tap 設定分類");
            driver.Execute($"type CollectionView 3 AdvancedEntry {typed}");
            driver.Execute("enter CollectionView 3 AdvancedEntry");

            // Row 3 of the settings list is slot CID1001-4. The quoted pair types an empty name,
            // which is saved as 新類別.
            var slot = vm.KeepProductCategoryList.Single(c => c.CategoryId == "CID1001-4");
            Assert.Equal((saved, active), (slot.CategoryName, slot.IsActive));
            // Only an active category appears among the filter choices, so this follows the active
            // flag.
            Assert.Equal(active, Choices(vm).Contains(saved));
        }
    }
}
