// Part of the stand-in WebApi server for Brarinex.App (NOT the real server): its data, loaded from
// the seed file at start and changed in memory as requests arrive, and the rules every reply is
// computed by. Replies and requests use the app's own model classes as shapes.
using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;
using Brarinex.App.Model;
using Brarinex.App.Models;

namespace WebApi;

/// <summary>An error the app shows: answered as 400 {"message": ...}.</summary>
public class ApiError(string message) : Exception(message);

/// <summary>A sign-in account: a customer (with its customer fields) or a staff user (Sale / Admin).</summary>
public class Account : LoginUserInfo
{
    public string PASSWORD { get; set; }
    public string SORT_NO { get; set; }                     // customers: unique, filled at load when missing
    public List<string> FAVOURITES { get; set; } = new();  // staff: CUST_IDs marked 常用客戶
    public List<string> DEVICES { get; set; } = new();     // device ids recorded by Login/postInsertLogin
}

/// <summary>A customer's usual product; the list order is the customer's own order.</summary>
public class UsualProduct
{
    public string CUST_ID { get; set; }
    public string PART_NOX { get; set; }
    public string CATEGORY_ID { get; set; }
}

/// <summary>An order; seeded ones give their dates as DAYS_AGO / SALE_AFTER, relative to today.</summary>
public class Order : OrderModel
{
    public int DAYS_AGO { get; set; }
    public int SALE_AFTER { get; set; }
    public string PREV_STS { get; set; }  // the status to return to when an edit ("U") is dropped
}

public class Msg : GetMessageResponse
{
    public string STOR_CDX { get; set; }
    public int DAYS_AGO { get; set; }
}

public class Quote
{
    public string QUOTE_NO { get; set; }
    public DateTime DATE { get; set; }
    public List<SendQuoteRequest> LINES { get; set; }
}

public class Seed
{
    public string AppVersion { get; set; }
    public string GooglePlayUrl { get; set; }
    public string AppStoreUrl { get; set; }
    public int PageSize { get; set; } = 10;
    public int CategorySlots { get; set; } = 5;
    public double FreeShippingLimit { get; set; }
    public double ShippingFee { get; set; }
    public List<string> NonDeliveryDays { get; set; } = new();  // "MM-dd", every year
    public List<Account> Accounts { get; set; } = new();
    public List<ProductListInfo> Products { get; set; } = new();
    public List<RglCateModel> Categories { get; set; } = new();
    public List<UsualProduct> UsualProducts { get; set; } = new();
    public List<Order> Orders { get; set; } = new();
    public List<Msg> Messages { get; set; } = new();
    public List<PopNews> PopNews { get; set; } = new();
}

public class Store
{
    public Seed S { get; private set; }
    public List<Quote> Quotes { get; } = new();
    public List<InsertLoginParam> Logins { get; } = new();
    readonly HashSet<string> popNewsRead = new();
    int orderSeq, quoteSeq;
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static Store Load(string path)
    {
        var st = new Store { S = JsonSerializer.Deserialize<Seed>(File.ReadAllText(path), Server.Json) };
        var s = st.S;
        var sortNos = new HashSet<string>();
        foreach (var c in st.Customers)
        {
            c.ACCOUNT ??= c.STOR_CDX + c.CUST_NOX;
            if (string.IsNullOrEmpty(c.SORT_NO) || !sortNos.Add(c.SORT_NO))
            {
                int n = 1;
                while (!sortNos.Add(n.ToString(Inv))) n++;
                c.SORT_NO = n.ToString(Inv);
            }
            for (int k = 1; k <= s.CategorySlots; k++)
            {
                var id = $"{c.CUST_ID}-{k}";
                if (!s.Categories.Any(x => x.CATEGORY_ID == id))
                    s.Categories.Add(new RglCateModel { CATEGORY_ID = id, CATEGORY_NAME = "新類別", CUST_ID = c.CUST_ID, IS_ACTIVE = false, SORT = k });
            }
        }
        foreach (var o in s.Orders.OrderByDescending(o => o.DAYS_AGO))
        {
            var c = st.Cust(null, o.STOR_CDX, o.CUST_NOX);
            var day = DateTime.Today.AddDays(-o.DAYS_AGO);
            var sale = day.AddDays(o.SALE_AFTER);
            var flags = WeekFlags(c.WEEK_DAYS);
            for (int i = 0; i < 7 && !flags[(int)sale.DayOfWeek]; i++) sale = sale.AddDays(1);
            o.DOCX_DTE = D8(day);
            o.SALE_DTE = D8(sale);
            o.DOCX_NOX ??= st.NextOrderNo(day);
            o.DOCX_STS ??= "0";
            o.DOCX_RMK ??= "";
            o.ORDX_SRC ??= "0";
            o.ORDX_CST ??= c.CUST_NOX;
            o.ACCOUNT ??= c.ACCOUNT;
            o.l_List_CTB_APP_SSWOD = st.Lines(o.l_List_CTB_APP_SSWOD, o.DOCX_NOX);
        }
        int m = 0;
        foreach (var msg in s.Messages)
        {
            msg.MSG_ID ??= $"M{++m:0000}";
            msg.UP_DATE ??= D8(DateTime.Today.AddDays(-msg.DAYS_AGO));
            msg.READ ??= "false";
        }
        foreach (var p in s.PopNews) p.UPDATE_TIME ??= p.START_TIME ?? DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Unspecified);
        return st;
    }

    // ---- helpers -------------------------------------------------------------------------------

    static bool Eq(string a, string b) =>
        a != null && b != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);
    static bool Matches(string keyword, params string[] texts) =>
        string.IsNullOrWhiteSpace(keyword) || texts.Any(t => t != null && t.Contains(keyword.Trim(), StringComparison.OrdinalIgnoreCase));
    static int SortKey(string s) => int.TryParse(s, out var n) ? n : int.MaxValue;
    static double Num(string s) => double.TryParse(s, NumberStyles.Float, Inv, out var d) ? d : 0;
    static string D8(DateTime d) => d.ToString("yyyyMMdd", Inv);
    static string Slashed(DateTime d) => d.ToString("yyyy/MM/dd", Inv);
    static string WeekName(DateTime d) => "星期" + "日一二三四五六"[(int)d.DayOfWeek];

    /// <summary>Copies one object into another class by the same JSON names.</summary>
    public static T As<T>(object o) => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(o, o.GetType(), Server.Json), Server.Json);

    /// <summary>One page of PageSize items from PAGEINDEX ("0" first); null past the last page.</summary>
    List<T> Page<T>(IEnumerable<T> items, string pageIndex)
    {
        int i = int.TryParse(pageIndex, out var n) && n > 0 ? n : 0;
        var page = items.Skip(i * S.PageSize).Take(S.PageSize).ToList();
        return page.Count == 0 ? null : page;
    }

    static DateTime? ParseDate(string s)
    {
        s = s?.Trim() ?? "";
        if (s.Length > 10) s = s[..10];
        foreach (var f in new[] { "yyyy/MM/dd", "yyyyMMdd", "yyyy-MM-dd" })
            if (DateTime.TryParseExact(s, f, Inv, DateTimeStyles.None, out var d)) return d;
        return null;
    }

    /// <summary>Seven flags, Sunday first ("0,1,1,1,1,1,0"); anything else counts as every day.</summary>
    public static bool[] WeekFlags(string weekDays)
    {
        var f = (weekDays ?? "").Split(',');
        return f.Length == 7 ? f.Select(x => x.Trim() == "1").ToArray() : Enumerable.Repeat(true, 7).ToArray();
    }

    // ---- accounts and customers ----------------------------------------------------------------

    public IEnumerable<Account> Customers => S.Accounts.Where(a => a.USER_TYPE == LoginType.Customer);

    public Account Find(string account) => S.Accounts.FirstOrDefault(a => Eq(a.ACCOUNT, account));

    /// <summary>The customer by CUST_ID, or else by STOR_CDX + CUST_NOX.</summary>
    public Account Cust(string custId, string storCdx = null, string custNox = null) =>
        (string.IsNullOrWhiteSpace(custId)
            ? Customers.FirstOrDefault(c => Eq(c.STOR_CDX, storCdx) && Eq(c.CUST_NOX, custNox))
            : Customers.FirstOrDefault(c => Eq(c.CUST_ID, custId)))
        ?? throw new ApiError("查無此客戶資料");

    /// <summary>A sales or admin user, by USER_GUID or ACCOUNT.</summary>
    public Account Staff(string guidOrAccount) =>
        S.Accounts.FirstOrDefault(a => a.USER_TYPE is LoginType.Sale or LoginType.Admin && (Eq(a.USER_GUID, guidOrAccount) || Eq(a.ACCOUNT, guidOrAccount)))
        ?? throw new ApiError("查無此業務人員");

    /// <summary>An admin sees every customer; a sales user the customers whose SALE_MAN is theirs.</summary>
    IEnumerable<Account> CustomersOf(Account u) => Customers
        .Where(c => u.USER_TYPE == LoginType.Admin || Eq(c.SALE_MAN, u.ACCOUNT) || Eq(c.SALE_MAN, u.USER_GUID))
        .OrderBy(c => SortKey(c.SORT_NO));

    CustomerListItem ListItem(Account c, Account u)
    {
        var item = As<CustomerListItem>(c);
        item.SALE_MAN = u.USER_GUID;
        item.IS_COMMON = u.FAVOURITES.Contains(c.CUST_ID) ? "1" : "0";
        return item;
    }

    public CheckAppVersionResponse CheckVersion(CheckAppVersionRequest r) => new()
    {
        HasNewVersion = Version.TryParse(S.AppVersion, out var latest) && Version.TryParse(r.AppVersion, out var have)
            ? latest > have
            : !Eq(S.AppVersion, r.AppVersion),
        GooglePlayUrl = S.GooglePlayUrl,
        AppStoreUrl = S.AppStoreUrl,
    };

    /// <summary>
    /// The account's LoginUserInfo, in a list of one; a wrong pair gives null (the app's 登入失敗).
    /// The app sends the device id as the password for a remembered device whose password it no
    /// longer holds; that works only for a device this account signed in from before.
    /// </summary>
    public List<LoginUserInfo> Login(LoginModel r)
    {
        var a = Find(r.Account);
        bool ok = a != null && a.IS_SUSPENDED != true && a.IS_LOCKED_OUT != true &&
            (!string.IsNullOrEmpty(a.PASSWORD) && a.PASSWORD == r.Password ||
             !string.IsNullOrEmpty(r.UUID) && r.Password == r.UUID && a.DEVICES.Contains(r.UUID));
        return ok ? new List<LoginUserInfo> { As<LoginUserInfo>(a) } : null;
    }

    public string InsertLogin(InsertLoginParam r)
    {
        var a = Find(r.ACCOUNT) ?? throw new ApiError($"帳號 {r.ACCOUNT} 不存在");
        if (!string.IsNullOrEmpty(r.DEVICE_ID) && !a.DEVICES.Contains(r.DEVICE_ID)) a.DEVICES.Add(r.DEVICE_ID);
        Logins.Add(r);
        return "success";
    }

    /// <summary>postChangePW / postResetPW: OLDPASSWORD is always sent empty, so it is not checked.</summary>
    public string ChangePassword(PasswdChangeModel r, bool reset)
    {
        var a = Find(r.ACCOUNT);
        if (a == null) return $"帳號 {r.ACCOUNT} 不存在";
        if (string.IsNullOrEmpty(r.NEWPASSWORD) || r.NEWPASSWORD.Length < 6) throw new ApiError("新密碼至少6個字元");
        a.PASSWORD = r.NEWPASSWORD;
        a.IS_PASSWORD_RESET = false;
        a.DEVICES.Clear();
        return reset ? "密碼已重設，請以新密碼重新登入" : "密碼已變更，下次登入請使用新密碼";
    }

    /// <summary>
    /// A sales user resets a customer's password: PHONE must be the customer's mobile number. The
    /// new password is that number's last six digits, to be changed at the next sign-in.
    /// </summary>
    public string ResetCustomerPassword(ResetCustomerPWRequest r)
    {
        var c = Customers.FirstOrDefault(x => Eq(x.CUST_ID, r.CUST_ID));
        if (c == null) return "查無此客戶資料";
        static string Digits(string s) => new((s ?? "").Where(char.IsDigit).ToArray());
        var phone = Digits(r.PHONE);
        if (phone.Length < 6 || phone != Digits(c.MOBI_PHE)) return "手機號碼與客戶資料不符";
        c.PASSWORD = phone[^6..];
        c.IS_PASSWORD_RESET = true;
        c.DEVICES.Clear();
        return "success";
    }

    public List<CustomerListItem> CustomerList(GetCustomerListRequest r, bool common)
    {
        var u = Staff(r.SALE_MAN);
        return Page(CustomersOf(u)
            .Where(c => u.FAVOURITES.Contains(c.CUST_ID) == common && Matches(r.KEYWORD, c.CUST_SNM, c.CUST_NAM, c.CUST_NOX, c.STOR_CDX + c.CUST_NOX))
            .Select(c => ListItem(c, u)), r.PAGEINDEX);
    }

    public string SetFavourite(GetCustomerListRequest r, bool on)
    {
        var u = Staff(r.SALE_MAN);
        var c = Cust(r.CUST_ID);
        if (!CustomersOf(u).Contains(c)) throw new ApiError("此客戶不在您的客戶清單中");
        u.FAVOURITES.Remove(c.CUST_ID);
        if (on) u.FAVOURITES.Add(c.CUST_ID);
        return "success";
    }

    // ---- pop news and messages -----------------------------------------------------------------

    void CheckReader(string id)
    {
        if (string.IsNullOrWhiteSpace(id)) throw new ApiError("缺少客戶代碼");
        if (!S.Accounts.Any(a => Eq(a.CUST_ID, id) || Eq(a.USER_GUID, id))) throw new ApiError("查無此客戶資料");
    }

    /// <summary>The newest pop news in force that this CUST_ID (or staff USER_GUID) has not read.</summary>
    public CheckPopNewsResponse CheckPopNews(string id)
    {
        CheckReader(id);
        var now = DateTime.Now;
        var news = S.PopNews
            .Where(p => (p.START_TIME == null || p.START_TIME <= now) && (p.END_TIME == null || p.END_TIME >= now)
                        && !popNewsRead.Contains(id.Trim().ToUpperInvariant() + "|" + p.POPNEWS_GUID))
            .OrderByDescending(p => p.UPDATE_TIME).FirstOrDefault();
        return new CheckPopNewsResponse { HasPopNews = news != null, PopNews = news };
    }

    public void ReadPopNews(PopNewsCustRead r)
    {
        CheckReader(r.CUST_ID);
        var news = S.PopNews.FirstOrDefault(p => Eq(p.POPNEWS_GUID, r.POPNEWS_GUID)) ?? throw new ApiError("查無此快訊");
        popNewsRead.Add(r.CUST_ID.Trim().ToUpperInvariant() + "|" + news.POPNEWS_GUID);
    }

    IEnumerable<Msg> MessagesOf(string storCdx, string custNox)
    {
        var c = Cust(null, storCdx, custNox);
        return S.Messages.Where(m => Eq(m.STOR_CDX, c.STOR_CDX) && Eq(m.CUST_NOX, c.CUST_NOX));
    }

    public List<GetMessageResponse> MessageList(GetMessageParam r) => Page(MessagesOf(r.STOR_CDX, r.CUST_NOX)
        .OrderByDescending(m => m.UP_DATE).ThenByDescending(m => m.MSG_ID)
        .Select(m => As<GetMessageResponse>(m)), r.PAGEINDEX);

    public NewsCountResult MessageCount(string storCdx, string custNox)
    {
        var all = MessagesOf(storCdx, custNox).ToList();
        return new NewsCountResult
        {
            TOTAL_COUNT = all.Count.ToString(Inv),
            UNREAD_COUNT = all.Count(m => !Eq(m.READ, "true")).ToString(Inv),
        };
    }

    public string MarkRead(List<UpdateMessageStatusParam> ids)
    {
        if (ids.Count == 0) throw new ApiError("沒有要更新的訊息");
        var msgs = ids.Select(i => S.Messages.FirstOrDefault(m => Eq(m.MSG_ID, i?.MessageId)) ?? throw new ApiError("查無此訊息")).ToList();
        msgs.ForEach(m => m.READ = "true");
        return "success";
    }

    // ---- products, categories, usual products --------------------------------------------------

    public ProductListInfo Prod(string partNox) =>
        S.Products.FirstOrDefault(p => Eq(p.PART_NOX, partNox)) ?? throw new ApiError($"查無商品 {partNox}");

    IEnumerable<ProductListInfo> ProductsMatching(string keyword) => S.Products
        .Where(p => Matches(keyword, p.PART_NOX, p.PART_NAM, p.PRODUCT_NAME, p.KNOWN_NAME))
        .OrderBy(p => SortKey(p.SORT_NO)).ThenBy(p => p.PART_NOX);

    IEnumerable<UsualProduct> UsualOf(Account c) => S.UsualProducts.Where(u => Eq(u.CUST_ID, c.CUST_ID));

    /// <summary>The product as this customer sees it: its category for the customer, prices never null.</summary>
    ProductListInfo Info(ProductListInfo p, Account c)
    {
        var i = As<ProductListInfo>(p);
        i.CATEGORY_ID = UsualOf(c).FirstOrDefault(u => Eq(u.PART_NOX, p.PART_NOX))?.CATEGORY_ID ?? "";
        i.SALE_QTY = Math.Max(1, p.SALE_QTY);
        i.IMG_URL ??= "";
        i.APPR_CST ??= "0";
        i.STOR_UPC ??= "0";
        i.HEAD_UPC ??= "0";
        return i;
    }

    public List<RglCateModel> Categories(Account c) =>
        S.Categories.Where(x => Eq(x.CUST_ID, c.CUST_ID)).OrderBy(x => x.SORT).ToList();

    public List<ProductListInfo> ProductList(GetProductModelRequest r)
    {
        var c = Cust(r.CUST_ID, r.STOR_CDX, r.CUST_NOX);
        return Page(ProductsMatching(r.KEYWORD).Select(p => Info(p, c)), r.PAGEINDEX);
    }

    /// <summary>
    /// The customer's usual products in its own order, by KEYWORD and CATEGORY (none: all); a product
    /// whose category was cleared (inactive) is not listed until that slot is named again.
    /// </summary>
    public List<ProductListInfo> UsualList(GetProductModelRequest r)
    {
        var c = Cust(r.CUST_ID, r.STOR_CDX, r.CUST_NOX);
        var cats = (r.CATEGORY ?? new()).Where(x => !string.IsNullOrEmpty(x)).ToList();
        var active = Categories(c).Where(x => x.IS_ACTIVE).Select(x => x.CATEGORY_ID).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var ids = ProductsMatching(r.KEYWORD).Select(p => p.PART_NOX).ToHashSet(StringComparer.OrdinalIgnoreCase);
        return Page(UsualOf(c)
            .Where(u => active.Contains(u.CATEGORY_ID ?? "") && (cats.Count == 0 || cats.Any(k => Eq(k, u.CATEGORY_ID))) && ids.Contains(u.PART_NOX))
            .Select(u => Info(Prod(u.PART_NOX), c)), r.PAGEINDEX);
    }

    /// <summary>Puts the product in one of the customer's categories; CATEGORY_ID "" takes it off the usual list.</summary>
    public List<RglCateModel> SetProductCategory(CategoryData r)
    {
        var c = Cust(r.CUST_ID);
        var p = Prod(r.PART_NOX);
        var usual = UsualOf(c).FirstOrDefault(u => Eq(u.PART_NOX, p.PART_NOX));
        if (string.IsNullOrEmpty(r.CATEGORY_ID))
        {
            if (usual != null) S.UsualProducts.Remove(usual);
        }
        else
        {
            var cat = Categories(c).FirstOrDefault(x => Eq(x.CATEGORY_ID, r.CATEGORY_ID)) ?? throw new ApiError("查無此分類");
            if (usual == null) S.UsualProducts.Add(new UsualProduct { CUST_ID = c.CUST_ID, PART_NOX = p.PART_NOX, CATEGORY_ID = cat.CATEGORY_ID });
            else usual.CATEGORY_ID = cat.CATEGORY_ID;
        }
        return Categories(c);
    }

    public string MoveUsualToTop(GetProductModelRequest r)
    {
        var c = Cust(r.CUST_ID, r.STOR_CDX, r.CUST_NOX);
        var usual = UsualOf(c).FirstOrDefault(u => Eq(u.PART_NOX, r.PART_NOX)) ?? throw new ApiError("此商品不在常購清單中");
        S.UsualProducts.Remove(usual);
        S.UsualProducts.Insert(0, usual);
        return "success";
    }

    /// <summary>Saves names, IS_ACTIVE and SORT; an empty name or 新類別 is an unused, inactive slot.</summary>
    public List<RglCateModel> SaveCategories(List<RglCateModel> list)
    {
        var changes = list.Select(x => (x, cat: S.Categories.FirstOrDefault(k => Eq(k.CATEGORY_ID, x.CATEGORY_ID) && Eq(k.CUST_ID, x.CUST_ID))
            ?? throw new ApiError($"查無分類 {x.CATEGORY_ID}"))).ToList();
        foreach (var (x, cat) in changes)
        {
            var name = x.CATEGORY_NAME?.Trim();
            bool unused = string.IsNullOrEmpty(name) || name == "新類別";
            cat.CATEGORY_NAME = unused ? "新類別" : name;
            cat.IS_ACTIVE = !unused && x.IS_ACTIVE;
            cat.SORT = x.SORT;
        }
        return changes.Select(t => t.cat.CUST_ID).Distinct().SelectMany(id => Categories(Cust(id))).ToList();
    }

    public string SetUsual(GetProductModelRequest r)
    {
        var c = Cust(r.CUST_ID, r.STOR_CDX, r.CUST_NOX);
        var p = Prod(r.PART_NOX);
        if (!UsualOf(c).Any(u => Eq(u.PART_NOX, p.PART_NOX)))
        {
            var cat = Categories(c).FirstOrDefault(x => x.IS_ACTIVE) ?? throw new ApiError("請先設定常購分類");
            S.UsualProducts.Add(new UsualProduct { CUST_ID = c.CUST_ID, PART_NOX = p.PART_NOX, CATEGORY_ID = cat.CATEGORY_ID });
        }
        return "success";
    }

    public string UnsetUsual(GetProductModelRequest r)
    {
        var c = Cust(r.CUST_ID, r.STOR_CDX, r.CUST_NOX);
        S.UsualProducts.RemoveAll(u => Eq(u.CUST_ID, c.CUST_ID) && Eq(u.PART_NOX, r.PART_NOX));
        return "success";
    }

    // ---- delivery days and orders --------------------------------------------------------------

    bool IsNonDelivery(DateTime d) => S.NonDeliveryDays.Contains(d.ToString("MM-dd", Inv));

    /// <summary>The store's non-delivery days (seed NonDeliveryDays) in the next 60 days.</summary>
    public List<DateTime> NonDeliveryDates() =>
        Enumerable.Range(0, 60).Select(i => DateTime.SpecifyKind(DateTime.Today.AddDays(i), DateTimeKind.Unspecified)).Where(IsNonDelivery).ToList();

    /// <summary>
    /// The dates the customer may have goods delivered: today (only before LIMIT_TIME) through
    /// today + PREX_DAY - 1, on its WEEK_DAYS (Sunday first), no Sunday when RESTDAY_SEND is "N",
    /// and not on a non-delivery day.
    /// </summary>
    public List<DateTime> DeliveryDays(Account c)
    {
        var now = DateTime.Now;
        var flags = WeekFlags(c.WEEK_DAYS);
        int span = int.TryParse(c.PREX_DAY, out var p) && p > 0 ? p : 7;
        bool sameDay = TimeSpan.TryParse(c.LIMIT_TIME, Inv, out var limit) && now.TimeOfDay < limit;
        return Enumerable.Range(0, span).Select(i => now.Date.AddDays(i))
            .Where(d => (sameDay || d > now.Date) && flags[(int)d.DayOfWeek]
                        && !(c.RESTDAY_SEND == "N" && d.DayOfWeek == DayOfWeek.Sunday) && !IsNonDelivery(d))
            .ToList();
    }

    IEnumerable<Order> OrdersOf(Account c) => S.Orders.Where(o => Eq(o.STOR_CDX, c.STOR_CDX) && Eq(o.CUST_NOX, c.CUST_NOX));
    Order FindOrder(string docxNox) => S.Orders.FirstOrDefault(o => Eq(o.DOCX_NOX, docxNox)) ?? throw new ApiError($"查無訂單 {docxNox}");
    string NextOrderNo(DateTime day) => $"SO{D8(day)}{++orderSeq:0000}";
    double Total(OrderModel o) => o.l_List_CTB_APP_SSWOD.Sum(l => Num(l.SALE_QTY) * Num(Prod(l.PART_NOX).APPR_CST));

    /// <summary>What the customer has ordered for delivery on that day (new and in-edit orders, plus self).</summary>
    double DayTotal(Account c, DateTime day, Order self = null) =>
        OrdersOf(c).Where(o => o.SALE_DTE == D8(day) && (o == self || o.DOCX_STS is "0" or "U")).Sum(Total);

    /// <summary>Checks and renumbers order lines: known products, whole quantities 1..999.</summary>
    List<CTB_APP_SSWOD> Lines(List<CTB_APP_SSWOD> lines, string docxNox)
    {
        if (lines == null || lines.Count == 0) throw new ApiError("訂單沒有任何商品");
        return lines.Select((l, i) =>
        {
            var p = Prod(l.PART_NOX);
            var q = Num(l.SALE_QTY);
            if (q < 1 || q > 999 || q != Math.Floor(q)) throw new ApiError($"{p.PART_NAM} 的數量須為 1 到 999");
            return new CTB_APP_SSWOD { DOCX_NOX = docxNox, ITEM_XXX = (i + 1).ToString(Inv), PART_NOX = p.PART_NOX, SALE_QTY = q.ToString(Inv), MERGE_ITEM_XXX = "" };
        }).ToList();
    }

    /// <summary>Null when the date is one of the customer's delivery days, else the refusal text.</summary>
    string RefuseDate(Account c, string saleDte, out DateTime day)
    {
        var d = ParseDate(saleDte);
        day = d ?? default;
        if (d == null) return $"無法辨識的送貨日期：{saleDte}";
        return DeliveryDays(c).Contains(d.Value) ? null : $"{Slashed(d.Value)} 不是可送貨日，請重新選擇送貨日期";
    }

    public EstimatedArrivalDateInfo Estimate(EstimatedArrivalDateParameter r)
    {
        var c = Cust(r.CustomerId);
        bool rule = c.MCC_APP_FREESHIPSHOW == true;
        double cart = (r.Products ?? new()).Sum(x => x.SALE_QTY * Num(Prod(x.PART_NOX).APPR_CST));
        return new EstimatedArrivalDateInfo
        {
            IsFreeShipShow = rule,
            FreeShippingLimit = S.FreeShippingLimit.ToString("0", Inv),
            EstimatedArrivalDateList = DeliveryDays(c).Select(d =>
            {
                double short_ = rule ? S.FreeShippingLimit - cart - DayTotal(c, d) : 0;
                return $"{Slashed(d)} ({WeekName(d)}),{(short_ > 0 ? $"未達免運，尚差${short_.ToString("0", Inv)}" : "")}";
            }).ToList(),
        };
    }

    /// <summary>The reply to a placed or updated order: that delivery day's total against the free-shipping limit.</summary>
    ReturnInfo Result(Order o, Account c)
    {
        var day = ParseDate(o.SALE_DTE).Value;
        double total = DayTotal(c, day, o);
        bool rule = c.MCC_APP_FREESHIPSHOW == true;
        double diff = rule ? Math.Max(0, S.FreeShippingLimit - total) : 0;
        string Money(double v) => "$" + v.ToString("0", Inv);
        return new ReturnInfo
        {
            DOCX_NOX = o.DOCX_NOX,
            FreeShippingStatus = !rule ? ""
                : diff > 0 ? $"到貨日 {Slashed(day)} 訂單累積 {Money(total)}，未滿免運門檻 {Money(S.FreeShippingLimit)}（尚差 {Money(diff)}），將收取運費 {Money(S.ShippingFee)}。"
                : $"到貨日 {Slashed(day)} 訂單累積 {Money(total)}，已達免運門檻。",
            l_List_Total_Price = new()
            {
                new Sale_Price { SALE_DTE = day, TOTAL_PRICE = total, DIFFERENCE = diff, SHIPPING_FEE = diff > 0 ? S.ShippingFee.ToString("0", Inv) : "" },
            },
        };
    }

    /// <summary>Stores the order as sent ("W"), one per TOKEN; ErrorMessage when SALE_DTE is no delivery day.</summary>
    public ReturnInfo CreateOrder(OrderModel r)
    {
        var same = string.IsNullOrEmpty(r.TOKEN) ? null : S.Orders.FirstOrDefault(o => o.TOKEN == r.TOKEN);
        if (same != null) return Result(same, Cust(null, same.STOR_CDX, same.CUST_NOX));
        var c = Cust(null, r.STOR_CDX, r.CUST_NOX);
        var lines = Lines(r.l_List_CTB_APP_SSWOD, null);
        var refused = RefuseDate(c, r.SALE_DTE, out var sale);
        if (refused != null) return new ReturnInfo { ErrorMessage = refused, l_List_Total_Price = new() };
        var o = new Order
        {
            TOKEN = r.TOKEN, ACCOUNT = r.ACCOUNT, DOCX_DTE = D8(DateTime.Today), STOR_CDX = c.STOR_CDX, CUST_NOX = c.CUST_NOX,
            ORDX_SRC = r.ORDX_SRC ?? "0", ORDX_CST = r.ORDX_CST, DOCX_STS = string.IsNullOrEmpty(r.DOCX_STS) ? "W" : r.DOCX_STS,
            DOCX_RMK = r.DOCX_RMK ?? "", SALE_DTE = D8(sale), VERSION = r.VERSION,
        };
        o.DOCX_NOX = NextOrderNo(DateTime.Today);
        lines.ForEach(l => l.DOCX_NOX = o.DOCX_NOX);
        o.l_List_CTB_APP_SSWOD = lines;
        S.Orders.Add(o);
        return Result(o, c);
    }

    public string ConfirmOrder(string docxNox)
    {
        var o = FindOrder(docxNox);
        if (o.DOCX_STS == "W") o.DOCX_STS = "0";
        else if (o.DOCX_STS != "0") throw new ApiError("此訂單無法確認送出");
        return "success";
    }

    public string DeleteOrder(string docxNox)
    {
        var o = FindOrder(docxNox);
        if (o.DOCX_STS != "W") throw new ApiError("訂單已確認送出，無法撤回");
        S.Orders.Remove(o);
        return "success";
    }

    /// <summary>Only a new ("0") order whose delivery day has not passed may be cancelled or edited.</summary>
    void CheckChangeable(Order o, string what)
    {
        if (o.DOCX_STS != "0") throw new ApiError($"訂單 {o.DOCX_NOX} 目前狀態無法{what}");
        if (string.CompareOrdinal(o.SALE_DTE, D8(DateTime.Today)) < 0) throw new ApiError($"訂單 {o.DOCX_NOX} 已過送貨日，無法{what}");
    }

    public ReturnInfo CancelOrder(string docxNox)
    {
        var o = FindOrder(docxNox);
        CheckChangeable(o, "作廢");
        o.DOCX_STS = "X";
        return new ReturnInfo { DOCX_NOX = o.DOCX_NOX, l_List_Total_Price = new() };
    }

    public string BeginEdit(string docxNox)
    {
        var o = FindOrder(docxNox);
        if (o.DOCX_STS == "U") return "success";
        CheckChangeable(o, "修改");
        o.PREV_STS = o.DOCX_STS;
        o.DOCX_STS = "U";
        return "success";
    }

    /// <summary>Replaces the lines, SALE_DTE and DOCX_RMK of an order in edit ("U").</summary>
    public ReturnInfo UpdateOrder(OrderModel r)
    {
        var o = FindOrder(r.DOCX_NOX);
        if (o.DOCX_STS != "U") throw new ApiError($"訂單 {o.DOCX_NOX} 不在修改中，請重新開啟修改");
        var c = Cust(null, o.STOR_CDX, o.CUST_NOX);
        var lines = Lines(r.l_List_CTB_APP_SSWOD, o.DOCX_NOX);
        var refused = RefuseDate(c, r.SALE_DTE, out var sale);
        if (refused != null) return new ReturnInfo { DOCX_NOX = o.DOCX_NOX, ErrorMessage = refused, l_List_Total_Price = new() };
        o.l_List_CTB_APP_SSWOD = lines;
        o.SALE_DTE = D8(sale);
        o.DOCX_RMK = r.DOCX_RMK ?? "";
        return Result(o, c);
    }

    public string CancelEdit(string docxNox)
    {
        var o = FindOrder(docxNox);
        if (o.DOCX_STS == "U") (o.DOCX_STS, o.PREV_STS) = (o.PREV_STS ?? "0", null);
        return "success";
    }

    public string OrderServiceMessage()
    {
        var now = DateTime.Now;
        int today = S.Orders.Count(o => o.DOCX_DTE == D8(now) && o.DOCX_STS != "W");
        return $"{Slashed(now)} {now.ToString("HH:mm", Inv)} 訂單服務正常，今日已成立 {today} 張訂單";
    }

    // ---- order history -------------------------------------------------------------------------

    public HistoryOrderTotal HistoryTotal(string storCdx, string custNox)
    {
        var list = OrdersOf(Cust(null, storCdx, custNox)).Where(o => o.DOCX_STS != "W").ToList();
        return new HistoryOrderTotal
        {
            OrderTotal = list.Count,
            AddTotal = list.Count(o => o.DOCX_STS == "0"),
            CancelTotal = list.Count(o => Eq(o.DOCX_STS, "X")),
        };
    }

    /// <summary>
    /// The customer's orders, newest first, by order date, status and product name. Orders not yet
    /// confirmed ("W") are among them, and with a KEYWORD an order comes once per matching line, as a
    /// join on the lines gives: the app hides "W" rows and collapses rows of one DOCX_NOX.
    /// </summary>
    public List<HistoryOrderInfo> History(GetHistoryOrderParam r)
    {
        var c = Cust(r.CUST_ID, r.STOR_CDX, r.CUST_NOX);
        string from = ParseDate(r.START_DTE) is DateTime f ? D8(f) : null, to = ParseDate(r.END_DTE) is DateTime t ? D8(t) : null;
        var names = ProductsMatching(r.KEYWORD).Select(p => p.PART_NOX).ToHashSet(StringComparer.OrdinalIgnoreCase);
        return Page(OrdersOf(c)
            .Where(o => (from == null || string.CompareOrdinal(o.DOCX_DTE, from) >= 0)
                        && (to == null || string.CompareOrdinal(o.DOCX_DTE, to) <= 0)
                        && (string.IsNullOrEmpty(r.DOCX_STS) || Eq(o.DOCX_STS, r.DOCX_STS)))
            .OrderByDescending(o => o.DOCX_DTE).ThenByDescending(o => o.DOCX_NOX)
            .SelectMany(o => string.IsNullOrWhiteSpace(r.KEYWORD) ? new[] { o } : o.l_List_CTB_APP_SSWOD.Where(l => names.Contains(l.PART_NOX)).Select(_ => o))
            .Select(o => As<HistoryOrderInfo>(o)), r.PAGEINDEX);
    }

    public List<HistoryOrderDetailInfo> HistoryDetail(string docxNox) => FindOrder(docxNox).l_List_CTB_APP_SSWOD
        .Select(l => new HistoryOrderDetailInfo
        {
            DOCX_NOX = l.DOCX_NOX, PART_NOX = l.PART_NOX, SALE_QTY = l.SALE_QTY,
            PRODUCT_NAME = Prod(l.PART_NOX).PART_NAM, UNIT_NAME = Prod(l.PART_NOX).UNIT_NAME,
        }).ToList();

    // ---- quotations ----------------------------------------------------------------------------

    public List<CustomerListItem> QuoteCustomers(GetCustomerListRequest r)
    {
        var u = Staff(r.SALE_MAN);
        return Page(CustomersOf(u).Where(c => Matches(r.KEYWORD, c.CUST_SNM, c.CUST_NAM, c.CUST_NOX, c.STOR_CDX + c.CUST_NOX))
            .Select(c => ListItem(c, u)), r.PAGEINDEX);
    }

    public string SetWeekDays(CustomerSetWeekRequest r)
    {
        var c = Cust(r.CUST_ID, r.STOR_CDX, r.CUST_NOX);
        if (r.WEEK_DAYS == null || !Regex.IsMatch(r.WEEK_DAYS, "^[01](,[01]){6}$")) throw new ApiError("可送貨日格式錯誤");
        c.WEEK_DAYS = r.WEEK_DAYS;
        return "success";
    }

    public List<ProductListInfo> QuoteProducts(GetProductModelRequest r) => ProductList(r);

    /// <summary>Stores the quote unless a line is below the product's lowest price (HEAD_UPC).</summary>
    public string SaveQuote(List<SendQuoteRequest> lines)
    {
        if (lines.Count == 0) throw new ApiError("請先加入商品");
        var first = lines[0];
        Staff(first.USER_GUID);
        Cust(first.CUST_ID, first.STOR_CDX);
        foreach (var l in lines)
        {
            var p = Prod(l.PART_NOX);
            if (!double.TryParse(l.UPCX_AMT, NumberStyles.Float, Inv, out var amount) || amount <= 0)
                return $"報價失敗：{p.PART_NAM} 的報價金額不正確";
            if (amount < Num(p.HEAD_UPC))
                return $"報價失敗：{p.PART_NAM} 報價 {amount.ToString(Inv)} 低於最低售價 {p.HEAD_UPC}";
        }
        var quote = new Quote { QUOTE_NO = $"Q{D8(DateTime.Today)}{++quoteSeq:0000}", DATE = DateTime.Now, LINES = lines };
        Quotes.Add(quote);
        return $"報價成功，報價單號：{quote.QUOTE_NO}";
    }
}
