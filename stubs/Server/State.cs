// Stand-in for the Belbenix marketplace's data (see Program.cs): the seller, booth, items, orders, mail,
// categories and stats, read from seed.json into memory and changed by the requests; nothing is saved.
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace ElneTo.Stubs.Server;

public class State {
    public class Account { public string UserId, UserName, Email, BoothName, BoothTitle; public bool OnVacation, BoothActive = true; }
    public class User { public string UserName, Name, Street1, Street2 = "", City, State, PostalCode, Country = "US"; }
    public class Token { public string Value; public bool Approved; public DateTime Expires; }
    public class Trait { public string Label, HtmlInputType; public List<string> TraitValues = new(); }
    public class Category {
        public long Id; public string Name; public List<Category> Children = new(); public List<Trait> Traits = new();
        [JsonIgnore] public Category Parent;
        /// <summary>Root first, this category last.</summary>
        public List<Category> Path() { var p = new List<Category>(); for (var c = this; c != null; c = c.Parent) p.Insert(0, c); return p; }
    }
    public class Service { public string Code, Name; public double Cost; }
    public class Shipping {
        /// <summary>"None", "Free", "Flat" or "Calculated"; Calc holds the calculated services' codes, paired with Services by index.</summary>
        public string Type = "None", Carrier, PackageSize; public double Lbs, Oz; public bool BuyerPays;
        public List<Service> Services = new(); public List<string> Calc = new();
    }
    public class Intl { public string Region, Type; public double? Cost; }
    public class Specific { public string Name; public List<string> Value = new(); }
    public class Item {
        public string Id, Title = "", Description = "", Sku = ""; public int Quantity; public decimal Price; public long CategoryId;
        /// <summary>Names of pictures this server holds, or absolute URLs elsewhere.</summary>
        public List<string> Pictures = new();
        public bool ForSale, Reserved, Sold; public List<Specific> Specifics = new(); public Shipping Shipping = new(); public List<Intl> Intl = new();
        public double Ago; public DateTime Created, Changed;
    }
    public class OrderItem { public string ItemId, Title, Picture; public decimal Price; }
    public class Order {
        /// <summary>Status: "Proposed" (an offer), "Invoiced", "Completed", "Shipped" or "Declined"; Checkout: "Invoiced" or "Complete".</summary>
        public string Id, Buyer, Status, Checkout = "Complete", Tracking, Carrier, Notes; public double Ago; public DateTime Created;
        public List<string> ItemIds = new(); public List<OrderItem> Items = new(); public decimal Shipping; public decimal? Offer;
    }
    public class Message { public string From, Body; public double Ago; public DateTime Date; public bool Read; }
    public class MailThread { public string Id, Folder, Subject, With; public List<Message> Messages = new(); }
    public class Rate { public string Code, Name; public double Base, PerLb; }
    public class PackageRate { public double Factor = 1; public double? Flat; public string Service; }
    public class SeedToken { public string Token; public bool Approved; public double ValidDays; }
    public class DailyStats { public int[] Views = []; public double[] Revenue = []; }

    public Account Seller; public List<User> Users = new(); public List<SeedToken> Tokens = new(); public List<Category> Categories = new();
    public List<Trait> CommonTraits = new(); public Dictionary<string, string> ShippingMethods = new();
    public Dictionary<string, List<Rate>> Carriers = new(); public Dictionary<string, PackageRate> PackageSizes = new();
    public Dictionary<string, double> Regions = new(); public List<Item> Items = new(); public List<Order> Orders = new();
    public List<MailThread> Threads = new(); public DailyStats Stats = new(); public JsonObject NotificationPrefs = new();

    [JsonIgnore] public Dictionary<string, Token> AuthTokens = new();
    /// <summary>Pictures served at /pictures/{name}: uploads, and generated ones for the seed's pictures and avatars.</summary>
    [JsonIgnore] public Dictionary<string, (byte[] Data, string Type)> Pictures = new();
    [JsonIgnore] public string SeedPath;
    int nextId = 60001;

    static readonly JsonSerializerOptions Options = new() { PropertyNameCaseInsensitive = true, IncludeFields = true };

    public static State Load(string path) {
        var st = JsonSerializer.Deserialize<State>(File.ReadAllText(path), Options);
        st.SeedPath = path;
        var now = DateTime.Now;
        foreach (var t in st.Tokens)
            st.AuthTokens[t.Token] = new Token { Value = t.Token, Approved = t.Approved, Expires = now.AddDays(t.ValidDays) };
        void Link(Category parent, List<Category> cats) { foreach (var c in cats) { c.Parent = parent; Link(c, c.Children); } }
        Link(null, st.Categories);
        foreach (var it in st.Items) {
            it.Created = it.Changed = now.AddHours(-it.Ago);
            foreach (var s in it.Shipping.Services) s.Name ??= st.ShippingMethods.GetValueOrDefault(s.Code, s.Code);
            foreach (var p in it.Pictures) st.Pictures[p] = (Png(p), "image/png");
        }
        foreach (var o in st.Orders) {
            o.Created = now.AddHours(-o.Ago);
            o.Items = o.ItemIds.Select(st.FindItem).Select(it => new OrderItem { ItemId = it.Id, Title = it.Title, Price = it.Price, Picture = it.Pictures.FirstOrDefault() }).ToList();
        }
        foreach (var m in st.Threads.SelectMany(t => t.Messages)) m.Date = now.AddHours(-m.Ago);
        foreach (var u in st.Users.Select(u => u.UserName).Append(st.Seller.UserName)) st.Pictures[AvatarName(u)] = (Png(u), "image/png");
        return st;
    }

    public string NextId(string prefix) {
        string id;
        do id = prefix + nextId++; while (Items.Any(i => i.Id == id) || Orders.Any(o => o.Id == id) || Threads.Any(t => t.Id == id));
        return id;
    }

    public Item FindItem(string id) => Items.FirstOrDefault(i => i.Id == id);
    public Category FindCategory(long id) => Flatten(Categories).FirstOrDefault(c => c.Id == id);
    static IEnumerable<Category> Flatten(IEnumerable<Category> cats) => cats.SelectMany(c => Flatten(c.Children).Prepend(c));
    public static string AvatarName(string userName) => "avatar-" + userName + ".png";

    public bool IsMissingFields(Item it) =>
        string.IsNullOrWhiteSpace(it.Title) || it.Price <= 0 || it.Quantity <= 0 || FindCategory(it.CategoryId) is not { Children.Count: 0 };

    /// <summary>
    /// The listing status from the item's fields and the booth's vacation flag: complete items the seller
    /// allows for sale are Active unless the booth is on vacation, which holds them as Reserved.
    /// </summary>
    public string ListingStatus(Item it) =>
        it.Sold ? "Sold" : IsMissingFields(it) ? "Missing required fields" : it.ForSale && !Seller.OnVacation ? "Active"
        : Seller.OnVacation || it.Reserved ? "Reserved" : "Ready for sale";

    /// <summary>A small solid-colour PNG whose colour follows the name.</summary>
    public static byte[] Png(string name, int size = 24) {
        uint h = 2166136261; foreach (var ch in name) h = (h ^ ch) * 16777619;
        var raw = new byte[size * (1 + size * 3)];
        for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++) {
                bool edge = x < 2 || y < 2 || x >= size - 2 || y >= size - 2;
                for (int k = 0; k < 3; k++) raw[y * (1 + size * 3) + 1 + x * 3 + k] = edge ? (byte)255 : (byte)(h >> (8 * k));
            }
        var z = new MemoryStream();
        using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw);
        var png = new MemoryStream();
        png.Write([137, 80, 78, 71, 13, 10, 26, 10]);
        Chunk(png, "IHDR", [.. BigEndian((uint)size), .. BigEndian((uint)size), 8, 2, 0, 0, 0]);
        Chunk(png, "IDAT", z.ToArray());
        Chunk(png, "IEND", []);
        return png.ToArray();
    }

    static byte[] BigEndian(uint v) => [(byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v];

    static void Chunk(Stream s, string type, byte[] data) {
        byte[] td = [.. Encoding.ASCII.GetBytes(type), .. data];
        uint c = 0xFFFFFFFF;
        foreach (var b in td) { c ^= b; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1; }
        s.Write(BigEndian((uint)data.Length)); s.Write(td); s.Write(BigEndian(~c));
    }
}
