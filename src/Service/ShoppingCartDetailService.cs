/*
 * Keeps shopping cart product lines in the shared local SQLite database. Each method awaits Init,
 * which creates the Product table if it is missing. AddDetail works as an upsert keyed on
 * ProductNo, and the other lookups and deletes also match on ProductNo.
 */
using SQLite;
using System;
using System.Collections.Generic;
using Brarinex.App.Model;
using Brarinex.App.Models;
using System.Threading.Tasks;
using System.Linq;

namespace Brarinex.App.Service
{
    public class ShoppingCartDetailService : LocalRepositoryService
    {
        public async Task Init()
        {
            InitRepository();

            await db.CreateTableAsync<Product>();
        }

        public async Task AddDetail(Product product)
        {
            await Init();

            // An existing line with the same ProductNo turns this add into an update. For example,
            // adding product A twice leaves one row holding the second call's values.
            var result = await GetDetail(product);

            if (result == null)
            {
                await db.InsertAsync(product);
            }
            else
            {
                // UpdateAsync finds the row by the object's primary key, not by ProductNo.
                await UpdateDetail(product);
            }
        }

        public async Task AddAllDetail(List<Product> products)
        {
            await Init();

            // The true flag inserts the whole list in one transaction, so a failure rolls back
            // every row in it.
            await db.InsertAllAsync(products, true);
        }

        public async Task UpdateDetail(Product product)
        {
            await Init();

            await db.UpdateAsync(product);
        }

        public async Task RemoveDetail(Product detail)
        {
            await Init();

            // Removes all rows sharing the detail's ProductNo.
            await db.Table<Product>().Where(i => i.ProductNo.Equals(detail.ProductNo)).DeleteAsync();
        }

        public async Task<List<Product>> GetAllDetail()
        {
            await Init();

            return await db.Table<Product>().ToListAsync();
        }

        public async Task<Product> GetDetail(Product product)
        {
            await Init();

            // Yields null when no line has this ProductNo.
            return await db.Table<Product>().Where(i => i.ProductNo.Equals(product.ProductNo)).FirstOrDefaultAsync();
        }

        public async Task Clear()
        {
            await Init();

            await db.DeleteAllAsync<Product>();
        }
    }
}
