/*
 * Stores UserInfo rows in the shared local SQLite database, and each method awaits Init so the
 * table exists before it is used.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Brarinex.App.Models;
namespace Brarinex.App.Service
{
    public class UserInfoService : LocalRepositoryService
    {
        public async Task Init()
        {
            InitRepository();

            await db.CreateTableAsync<UserInfo>();
        }

        public async Task AddUser(UserInfo userInfo)
        {
            await Init();

            await db.InsertAsync(userInfo);
        }

        public async Task RemoveUser(string account)
        {
            await Init();

            // The account value is passed as the primary key for the delete.
            await db.DeleteAsync<UserInfo>(account);
        }

        public async Task<IEnumerable<UserInfo>> GetAllUsers()
        {
            await Init();

            return await db.Table<UserInfo>().ToListAsync();
        }

        public async Task<UserInfo> GetUser()
        {
            await Init();

            // Returns the first row with no filter, and null when the table is empty.
            return await db.Table<UserInfo>().FirstOrDefaultAsync();
        }

        public async Task<UserInfo> GetCurrentLoginUser()
        {
            await Init();

            // Runs the same unfiltered query as GetUser.
            return await db.Table<UserInfo>().FirstOrDefaultAsync();
        }

        public async Task Clear()
        {
            await Init();

            await db.DeleteAllAsync<UserInfo>();
        }
    }
}
