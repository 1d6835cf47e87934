/*
 * Checks that adding a product whose ProductNo is already in the cart updates that row instead of
 * adding another, and that removal goes by ProductNo.
 */
using Brarinex.App.Model;
using Brarinex.App.Service;
using Xunit;

namespace Brarinex.Tests
{
    public class CartTests
    {
        [Fact]
        public async Task CartRowsAreAddedUpdatedByProductNoAndRemoved()
        {
            var service = new ShoppingCartDetailService();
            // Clearing first lets the counts below see only this test's rows.
            await service.Clear();

            await service.AddDetail(new Product { ProductNo = "P1", ProductName = "A", Count = 2 });
            await service.AddDetail(new Product { ProductNo = "P2", ProductName = "B", Count = 1 });
            await service.AddDetail(new Product { ProductNo = "P1", ProductName = "A", Count = 5 });

            var rows = await service.GetAllDetail();
            Assert.Equal(2, rows.Count);
            // P1 holds 5, the Count from the second add, not 2 or 7.
            Assert.Equal(5, rows.Single(r => r.ProductNo == "P1").Count);

            await service.RemoveDetail(new Product { ProductNo = "P1" });
            Assert.Equal(new[] { "P2" }, (await service.GetAllDetail()).Select(r => r.ProductNo));
        }
    }
}
