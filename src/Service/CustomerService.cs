/*
 * Stores CustomerInfo rows in the shared local SQLite database. Every method first awaits Init,
 * which opens the connection if needed and creates the table if it is missing, so callers need no
 * separate setup step.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Brarinex.App.Models;
using Xamarin.Essentials;
using SQLite;
using System.Linq;

namespace Brarinex.App.Service
{
    public class CustomerService : LocalRepositoryService
    {
        public async Task Init()
        {
            InitRepository();

            await db.CreateTableAsync<CustomerInfo>();
        }
       
        public async Task AddUser(CustomerInfo customer)
        {
            await Init();

            await db.InsertAsync(customer);
        }

        public async Task RemoveUser(string account)
        {
            await Init();

            // The account value is used as the primary key, so it removes a row only if that is
            // how CustomerInfo is keyed.
            await db.DeleteAsync<CustomerInfo>(account);
        }

        public async Task<IEnumerable<CustomerInfo>> GetAllUsers()
        {
            await Init();

            return await db.Table<CustomerInfo>().ToListAsync();
        }

        public async Task<CustomerInfo> GetCustomer()
        {
            await Init();

            // Returns the first row whose Record flag is true, or null if none is.
            return await db.Table<CustomerInfo>().Where(user => user.Record).FirstOrDefaultAsync();
        }

        public async Task<CustomerInfo> GetCurrentLoginCustomer()
        {
            await Init();

            // Takes whichever row comes first with no filter, and null when the table is empty.
            return await db.Table<CustomerInfo>().FirstOrDefaultAsync();
        }

        public async Task Clear()
        {
            await Init();

            await db.DeleteAllAsync<CustomerInfo>();
        }
    }
}
