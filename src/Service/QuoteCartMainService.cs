/*
 * Keeps one quote cart header row in the shared local SQLite database. Each method awaits Init,
 * which creates the QuoteCart table if it is missing. Adding is a no-op once a row exists, so
 * changes to the header go through UpdateQuoteCart.
 */
using SQLite;
using System;
using System.Threading.Tasks;
using Brarinex.App.Model;
using System.Linq;

namespace Brarinex.App.Service
{
    public class QuoteCartMainService : LocalRepositoryService
    {
        public async Task Init()
        {
            InitRepository();

            await db.CreateTableAsync<QuoteCart>();
        }

        public async Task AddQuoteCart(QuoteCart quoteCart)
        {
            await Init();

            var result = await db.Table<QuoteCart>().ToListAsync();

            // Inserts only into an empty table, which keeps at most one header row.
            if (result == null || result.Count == 0)
            {
                await db.InsertAsync(quoteCart);
            }
        }

        public async Task RemoveQuoteCart(QuoteCart quoteCart)
        {
            await Init();

            await db.DeleteAsync(quoteCart);
        }

        public async Task UpdateQuoteCart(QuoteCart quoteCart)
        {
            await Init();

            await db.UpdateAsync(quoteCart);
        }

        public async Task<QuoteCart> GetQuoteCartMain()
        {
            await Init();

            // Returns the single header row, or null when no cart has been added.
            return await db.Table<QuoteCart>().FirstOrDefaultAsync();
        }

        public async Task Clear()
        {
            await Init();

            await db.DeleteAllAsync<QuoteCart>();
        }
    }
}
