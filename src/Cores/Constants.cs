/*
 * Holds static app-wide settings: the API base address, the local SQLite file name, the message
 * shown when API data can't be fetched, and the app version text.
 */
using Brarinex.App.ViewModels;
using Plugin.DeviceInfo;

namespace Brarinex.App.Cores
{
    public static class Constants
    {
        public static readonly string ApiBaseUrl = "https://203.0.113.10:56789/";
        public static string SQLiteFileName = "BrarinexLocalData.db";
        public static string ApiErrorMessage = "無法取得資訊，請檢查網路連線狀況";
        public static string AppVersion = "3.0";
    }
}
