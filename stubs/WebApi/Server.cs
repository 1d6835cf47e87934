// The stand-in WebApi server for Brarinex.App (NOT the real server). It answers every address the
// app calls, under /WebApi/, on loopback only. Each reply is computed from its own data
// (seed.json, see Store.cs), which it changes in memory as requests arrive. JSON uses the app's
// exact C# names.
using System.Net;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using Brarinex.App.Model;
using Brarinex.App.Models;

namespace WebApi;

public static class Program
{
    // dotnet run --project stubs/WebApi -- --urls http://127.0.0.1:5080 [--seed path/to/seed.json]
    public static void Main(string[] args) => Server.Build(args).Run();
}

public static class Server
{
    /// <summary>Newtonsoft-compatible: exact C# names, public fields too, any case on reading.</summary>
    public static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = null,
        IncludeFields = true,
        PropertyNameCaseInsensitive = true,
        NumberHandling = JsonNumberHandling.AllowReadingFromString,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    /// <summary>
    /// Builds the server (not started). Addresses come from --urls (default http://127.0.0.1:5080;
    /// port 0 picks a free one, read app.Urls after StartAsync) and must be loopback. The seed is
    /// seedPath, else $BRARINEX_SEED, else --seed, else seed.json beside the binary.
    /// </summary>
    public static WebApplication Build(string[] args, string seedPath = null)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        var urls = builder.Configuration["urls"] ?? "http://127.0.0.1:5080";
        foreach (var url in urls.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var host = Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.Host.Trim('[', ']') : url;
            if (host != "localhost" && !(IPAddress.TryParse(host, out var ip) && IPAddress.IsLoopback(ip)))
                throw new ArgumentException($"The WebApi stand-in listens on loopback only, not on {url}");
        }
        builder.WebHost.UseUrls(urls);
        builder.Logging.SetMinimumLevel(LogLevel.Warning).AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);

        var store = Store.Load(seedPath
            ?? Environment.GetEnvironmentVariable("BRARINEX_SEED")
            ?? builder.Configuration["seed"]
            ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
        var app = builder.Build();
        Map(app, store);
        return app;
    }

    /// <summary>A 400 with {"message": ...}: ApiService turns it into an exception the app shows.</summary>
    static IResult Bad(string message) => Results.Json(new { message }, Json, statusCode: 400);

    /// <summary>Runs a handler under the store's lock; a value (null included) is sent as JSON.</summary>
    static IResult Run(Store st, Func<object> handler)
    {
        try
        {
            object reply;
            lock (st) reply = handler();
            return reply as IResult
                ?? Results.Text(JsonSerializer.Serialize(reply, reply?.GetType() ?? typeof(object), Json), "application/json; charset=utf-8");
        }
        catch (ApiError e) { return Bad(e.Message); }
    }

    static void Map(WebApplication app, Store st)
    {
        void Post<T>(string path, Func<T, object> handler) => app.MapPost(path, async (HttpContext ctx) =>
        {
            T request;
            try { request = await JsonSerializer.DeserializeAsync<T>(ctx.Request.Body, Json); }
            catch (JsonException e) { return Bad("請求內容格式錯誤：" + e.Message); }
            return request == null ? Bad("缺少請求內容") : Run(st, () => handler(request));
        });
        void Get(string path, Func<IQueryCollection, object> handler) =>
            app.MapGet(path, (HttpContext ctx) => Run(st, () => handler(ctx.Request.Query)));
        const string A = "/WebApi/api/";

        // Sign-in and account (issues 3, 5, 9)
        Post<CheckAppVersionRequest>(A + "Login/postCheckAppVersion", st.CheckVersion);
        Post<LoginModel>(A + "Login/postNewLoginCustomer", st.Login);
        Post<InsertLoginParam>(A + "Login/postInsertLogin", st.InsertLogin);
        Post<PasswdChangeModel>(A + "Login/postChangePW", r => st.ChangePassword(r, reset: false));
        Post<PasswdChangeModel>(A + "Login/postResetPW", r => st.ChangePassword(r, reset: true));
        Post<CheckPopNewsRequest>(A + "Login/postCheckPopNews", r => st.CheckPopNews(r.CUST_ID));
        Post<PopNewsCustRead>(A + "Login/postInsertPopNewsCustRead", r => { st.ReadPopNews(r); return Results.Ok(); });

        // Customer choice for sales and admin (issue 4); routes match without regard to case
        Post<GetCustomerListRequest>(A + "customer/postSalNoxAndIsComm", r => st.CustomerList(r, common: true));
        Post<GetCustomerListRequest>(A + "customer/postSalNoxAndNoComm", r => st.CustomerList(r, common: false));
        Post<GetCustomerListRequest>(A + "customer/postChangeToComm", r => st.SetFavourite(r, on: true));
        Post<GetCustomerListRequest>(A + "customer/postChangeToNoComm", r => st.SetFavourite(r, on: false));
        Post<ResetCustomerPWRequest>(A + "Customer/postResetPW", st.ResetCustomerPassword);

        // Products, categories and usual products (issues 6, 7)
        Post<GetProductModelRequest>(A + "Product/postgetRglCate", r => st.Categories(st.Cust(r.CUST_ID, r.STOR_CDX, r.CUST_NOX)));
        Post<GetProductModelRequest>(A + "Product/postProductListByStorCdxAndCustNox", st.ProductList);
        Post<GetProductModelRequest>(A + "Product/postCommonProductListByStorCdxAndCustNox", st.UsualList);
        Post<CategoryData>(A + "Product/postsetCategoryByProCus", st.SetProductCategory);
        Post<GetProductModelRequest>(A + "Product/postReorderUsualProd", st.MoveUsualToTop);
        Post<List<RglCateModel>>(A + "Product/postSetCategories", st.SaveCategories);
        Post<GetProductModelRequest>(A + "Product/postsetUsualProd", st.SetUsual);
        Post<GetProductModelRequest>(A + "Product/postUnsetUsualProd", st.UnsetUsual);

        // Orders (issues 6, 8)
        Post<EstimatedArrivalDateParameter>(A + "Order/postEstimatedArrivalDateList", st.Estimate);
        Post<GetUndevdaysRequest>(A + "Order/postGetUndevdays", r => st.NonDeliveryDates());
        Post<OrderModel>(A + "Order/postCreateOrderWithToken", st.CreateOrder);
        Post<HistoryOrderInfo>(A + "Order/postConfirmOrder", r => st.ConfirmOrder(r.DOCX_NOX));
        Post<HistoryOrderInfo>(A + "Order/postDeleteOrder", r => st.DeleteOrder(r.DOCX_NOX));
        Post<HistoryOrderInfo>(A + "Order/postCancelOrder", r => st.CancelOrder(r.DOCX_NOX));
        Post<HistoryOrderInfo>(A + "Order/postBeginEditOrder", r => st.BeginEdit(r.DOCX_NOX));
        Post<OrderModel>(A + "Order/postUpdateOrder", st.UpdateOrder);
        Post<HistoryOrderInfo>(A + "Order/postCancelEditOrder", r => st.CancelEdit(r.DOCX_NOX));
        Get(A + "Order/GetMSG", q => st.OrderServiceMessage());
        Get(A + "HistoryOrder/GetHistoryOrderTotalByCustNo", q => st.HistoryTotal(q["STOR_CDX"], q["CUST_NOX"]));
        Post<GetHistoryOrderParam>(A + "HistoryOrder/postHistoryOrderByCustNo", st.History);
        Post<GetHistoryOrderParam>(A + "HistoryOrder/postHistoryOrderDetailByDocxNox", r => st.HistoryDetail(r.DOCX_NOX));

        // Messages (issue 9)
        Post<GetMessageParam>(A + "News/postNewsListByCustNox", st.MessageList);
        Post<NewsCountRequest>(A + "News/postNewsCountByCustNox", r => st.MessageCount(r.STOR_CDX, r.CUST_NOX));
        Post<List<UpdateMessageStatusParam>>(A + "Message/updateMessageStatus", st.MarkRead);

        // Quotations for sales users (issue 10)
        Post<GetCustomerListRequest>(A + "Quote/postSalNoxQuote", st.QuoteCustomers);
        Post<CustomerSetWeekRequest>(A + "Quote/postSetWeekDay", st.SetWeekDays);
        Post<GetProductModelRequest>(A + "Quote/postQuoteProduct", st.QuoteProducts);
        Post<List<SendQuoteRequest>>(A + "Quote/postQuoteProductOrder", st.SaveQuote);
    }
}
