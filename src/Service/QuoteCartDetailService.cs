/*
 * Keeps quote product lines in the shared local SQLite database. Each method awaits Init first,
 * and Init creates the QuoteProduct table if it is missing. Lines are found and removed by
 * ProductNo, while updates go through SQLite's primary key.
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
    public class QuoteCartDetailService : LocalRepositoryService
    {
        public async Task Init()
        {
            InitRepository();

            await db.CreateTableAsync<QuoteProduct>();
        }

        public async Task AddDetail(QuoteProduct detail)
        {
            await Init();

            await db.InsertAsync(detail);
        }

        public async Task AddAllDetail(List<QuoteProduct> details)
        {
            await Init();

            // The true flag runs the whole batch in one transaction, so a failed insert rolls back
            // every row of the batch.
            await db.InsertAllAsync(details, true);
        }

        public async Task UpdateDetail(QuoteProduct detail)
        {
            await Init();

            await db.UpdateAsync(detail);
        }

        public async Task RemoveDetail(QuoteProduct detail)
        {
            await Init();

            // Deletes every row whose ProductNo equals the given one, whatever its primary key.
            await db.Table<QuoteProduct>().Where(i => i.ProductNo.Equals(detail.ProductNo)).DeleteAsync();
        }

        public async Task<List<QuoteProduct>> GetAllDetail()
        {
            await Init();

            return await db.Table<QuoteProduct>().ToListAsync();
        }

        public async Task<QuoteProduct> GetDetail(QuoteProduct product)
        {
            await Init();

            // Matches on ProductNo and yields null when no line has it.
            return await db.Table<QuoteProduct>().Where(i => i.ProductNo.Equals(product.ProductNo)).FirstOrDefaultAsync();
        }

        public async Task Clear()
        {
            await Init();

            await db.DeleteAllAsync<QuoteProduct>();
        }
    }
}
