/*
 * Lazily opens one SQLite connection to Brarinex.db in the app data directory and shares it with
 * every subclass through a static field.
 */
using SQLite;
using System.IO;
using Xamarin.Essentials;

namespace Brarinex.App.Service
{
    public class LocalRepositoryService
    {
        protected static SQLiteAsyncConnection db = null;

        protected void InitRepository()
        {
            if (db != null)
            {
                return;
            }

            db = new SQLiteAsyncConnection(Path.Combine(FileSystem.AppDataDirectory, "Brarinex.db"));
        }
    }
}
