/*
 * Keeps one shopping cart header row in the shared local SQLite database, with Init creating the
 * ShoppingCart table before each operation. ViewModelBase reads this row to decide whether the
 * cart count is shown as zero.
 */
using SQLite;
using System;
using System.Threading.Tasks;
using Brarinex.App.Models;
using System.Linq;

namespace Brarinex.App.Service
{
    public class ShoppingCartMainService : LocalRepositoryService
    {
        public async Task Init()
        {
            InitRepository();

            await db.CreateTableAsync<ShoppingCart>();
        }

        public async Task AddShoppingCart(ShoppingCart shoppingCart)
        {
            await Init();

            var result = await db.Table<ShoppingCart>().ToListAsync();

            // Inserts only when the table is empty, so later adds are silently ignored and at most
            // one header row exists.
            if (result == null || result.Count == 0)
            {
                await db.InsertAsync(shoppingCart);
            }
        }

        public async Task RemoveShoppingCart(ShoppingCart shoppingCart)
        {
            await Init();

            await db.DeleteAsync(shoppingCart);
        }

        public async Task UpdateShoppingCart(ShoppingCart shoppingCart)
        {
            await Init();

            await db.UpdateAsync(shoppingCart);
        }

        public async Task<ShoppingCart> GetShoppingCartMain()
        {
            await Init();

            // Yields null when no cart exists. UpdateShoppingCartCount treats that as zero items.
            return await db.Table<ShoppingCart>().FirstOrDefaultAsync();
        }

        public async Task Clear()
        {
            await Init();

            await db.DeleteAllAsync<ShoppingCart>();
        }
    }
}
