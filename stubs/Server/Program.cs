// Stand-in for the Belbenix marketplace API (https://api.belbenix.example/api_requests/secure_request and
// .../standard_request, as LandeTor.cs calls them) and for its sign-in web page, which cannot be had here.
// It does the real work of each request on in-memory state seeded from seed.json beside it (State.cs).
//
// Run: dotnet run --project stubs/Server [--urls http://127.0.0.1:PORT] [--seed path/to/seed.json]
//      (listens on http://127.0.0.1:5080 unless --urls or ASPNETCORE_URLS says otherwise).
// In-process, for tests: using var server = StubServer.Start();   // a free loopback port
//      server.BaseUrl ("http://127.0.0.1:PORT"), server.State (the live state), server.SeedPath, server.Stop().
//      Program.Build(args) gives the WebApplication itself.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using static ElneTo.Stubs.Server.State;

namespace ElneTo.Stubs.Server;

/// <summary>
/// Serves the marketplace requests over ASP.NET Core. Build loads the State from the seed file (the
/// seed setting, else seed.json beside the assembly), registers it as a singleton, and routes the
/// two POST request paths into one Api, plus GET pages for sign-in, the booth and stored pictures.
/// Api.HandleAsync takes either a JSON body with exactly one key (the request name) or a multipart
/// form carrying an add or revise action with its uploaded files, then runs Dispatch while holding
/// the lock on the state, so requests change it one at a time. On the secure path every request
/// except fetchTokenRequest and the two standard ones must carry a token that /signin has approved
/// and that has not expired, while the standard path accepts only those two standard requests. Each
/// answer is a JSON object whose ack is Success with one named body or Failure with an error
/// message, and exceptions become MalformedRequest or ServerError failures rather than error status
/// codes.
/// </summary>
public static class Program {
    public const string DefaultUrl = "http://127.0.0.1:5080";

    public static void Main(string[] args) => Build(args).Run();

    /// <summary>Builds the server; the state is registered as a singleton (app.Services.GetRequiredService&lt;State&gt;()).</summary>
    public static WebApplication Build(string[] args) {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        if (string.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls(DefaultUrl);
        var state = State.Load(builder.Configuration["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
        builder.Services.AddSingleton(state);
        var app = builder.Build();
        var api = new Api(state);

        app.MapPost("/api_requests/secure_request", ctx => api.HandleAsync(ctx, true));
        app.MapPost("/api_requests/standard_request", ctx => api.HandleAsync(ctx, false));
        // The sign-in service is not rebuilt: opening the page signs the seller in at once.
        app.MapGet("/signin", (string token, HttpContext ctx) => {
            lock (state) {
                if (!state.AuthTokens.TryGetValue(token ?? "", out var t) || t.Expires <= DateTime.Now)
                    return Results.Content(Html("Sign-in failed", "This sign-in link is unknown or has expired."), "text/html", statusCode: 400);
                t.Approved = true;
            }
            return Results.Redirect($"{Api.BaseUrl(ctx)}/api_success?token={Uri.EscapeDataString(token)}");
        });
        app.MapGet("/api_success", () => Results.Content(Html("Signed in", $"You are signed in as {state.Seller.UserName}. You can return to the app."), "text/html"));
        app.MapGet("/booth/{name}", (string name) => {
            lock (state) return name != state.Seller.BoothName ? Results.NotFound() : Results.Content(Html(state.Seller.BoothTitle,
                string.Join(", ", state.Items.Where(i => state.ListingStatus(i) == "Active").Select(i => i.Title))), "text/html");
        });
        app.MapGet("/pictures/{name}", (string name) => {
            lock (state) return state.Pictures.TryGetValue(name, out var p) ? Results.Bytes(p.Data, p.Type) : Results.NotFound();
        });
        return app;
    }

    static string Html(string title, string text) =>
        $"<!DOCTYPE html><html><head><title>{title}</title></head><body><h1>{title}</h1><p>{System.Net.WebUtility.HtmlEncode(text)}</p></body></html>";
}

/// <summary>The server started in-process on a loopback port, for tests.</summary>
public sealed class StubServer : IDisposable {
    readonly WebApplication app;
    public string BaseUrl { get; }
    public State State { get; }
    public string SeedPath => State.SeedPath;

    StubServer(WebApplication app) {
        this.app = app;
        State = app.Services.GetRequiredService<State>();
        BaseUrl = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First().TrimEnd('/');
    }

    /// <param name="url">Where to listen; port 0 picks a free port.</param>
    /// <param name="seedPath">The data file; by default seed.json beside the server's assembly.</param>
    public static StubServer Start(string url = "http://127.0.0.1:0", string seedPath = null) {
        var args = new List<string> { "--urls", url };
        if (seedPath != null) args.AddRange(["--seed", seedPath]);
        var app = Program.Build(args.ToArray());
        app.StartAsync().GetAwaiter().GetResult();
        return new StubServer(app);
    }

    public void Stop() => app.StopAsync().GetAwaiter().GetResult();

    public void Dispose() { Stop(); ((IDisposable)app).Dispose(); }
}

/// <summary>The requests of ../../shared/API.md, each answered from the state (one request at a time).</summary>
class Api(State st) {
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly JsonSerializerOptions JsonOut = new() { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    static readonly string[] StandardRequests = ["getCategoriesRequest", "getCategorySpecificsRequest"];
    static readonly Dictionary<string, string> StatusFilters = new() {
        ["for_sale"] = "Active", ["ready_to_post"] = "Ready for sale", ["missing_fields"] = "Missing required fields", ["reserved"] = "Reserved", ["sold"] = "Sold",
    };
    record Upload(string FileName, byte[] Data, string Type);
    string b; // this request's base URL, for picture links

    public static string BaseUrl(HttpContext ctx) => $"{ctx.Request.Scheme}://{ctx.Request.Host}";

    public async Task HandleAsync(HttpContext ctx, bool secure) {
        JsonObject answer;
        try {
            string name; JsonObject req; var files = new List<Upload>();
            if (ctx.Request.ContentType?.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase) == true) {
                // add/revise item: the JSON is in the part named by the action, pictures in files[] parts.
                var form = await ctx.Request.ReadFormAsync();
                var key = form.Keys.FirstOrDefault(k => k.Trim('"') is "addFixedPriceItem" or "reviseFixedPriceItem");
                name = key?.Trim('"');
                req = key == null ? null : JsonNode.Parse(form[key].ToString()) as JsonObject;
                foreach (var f in form.Files) {
                    using var ms = new MemoryStream();
                    await f.CopyToAsync(ms);
                    files.Add(new Upload(f.FileName, ms.ToArray(), f.ContentType ?? "image/jpeg"));
                }
            } else {
                var body = await JsonNode.ParseAsync(ctx.Request.Body) as JsonObject;
                if (body?.Count != 1) throw new JsonException("the body must be an object with one key, the request name");
                (name, var value) = body.First();
                req = value as JsonObject ?? new JsonObject();
            }
            if (name == null || req == null) throw new JsonException("no request found");
            lock (st) { b = BaseUrl(ctx); answer = Dispatch(name, req, files, secure); }
        } catch (JsonException e) {
            answer = Err("MalformedRequest: " + e.Message);
        } catch (Exception e) {
            answer = Err("ServerError: " + e.Message);
        }
        ctx.Response.ContentType = "application/json";
        await ctx.Response.WriteAsync(answer.ToJsonString(JsonOut));
    }

    JsonObject Dispatch(string name, JsonObject r, List<Upload> files, bool secure) {
        if (!secure) return StandardRequests.Contains(name) ? Run(name, r, files) : Err($"UnsupportedRequest: {name} is not a standard request");
        if (name != "fetchTokenRequest" && !StandardRequests.Contains(name)) {
            var token = Str(Get(r["requesterCredentials"], "elnorixAuthToken")) ?? "";
            if (!st.AuthTokens.TryGetValue(token, out var t) || !t.Approved || t.Expires <= DateTime.Now)
                return Err("InvalidAuthToken: the token is unknown, not signed in yet or expired");
        }
        return Run(name, r, files);
    }

    JsonObject Run(string name, JsonObject r, List<Upload> files) => name switch {
        "fetchTokenRequest" => FetchToken(),
        "getUserRequest" => GetUser(),
        "getBoothRequest" => GetBooth(Str(r["userName"])),
        "setStoreDisplayModeRequest" => SetVacation(Bool(r["isOnVacation"])),
        "getItemsRequest" => GetItems(r),
        "addFixedPriceItem" or "reviseFixedPriceItem" => ListItem(name, r, files),
        "deleteItemRequest" => DeleteItem(Str(r["itemId"])),
        "getCategoriesRequest" => GetCategories((long)Num(r["categoryParent"])),
        "getCategorySpecificsRequest" => GetTraits((long)Num(r["categoryId"])),
        "getEstimatedShippingRates" => ShippingRates(r),
        "myTransactionsRequest" => GetOrders(r),
        "acceptOfferRequest" => r.ContainsKey("shipmentInfo") ? MarkShipped(r) : AcceptOffer(Str(r["entityId"]), Bool(r["accepted"])),
        "getBoothStatsRequest" => GetStats((int)Num(r["daysBack"])),
        "getMessageListsRequest" => GetMessageLists(r),
        "getMyPersonalMessagesRequest" => GetMessages(Str(r["MessageListID"])),
        "saveMessageListRequest" => SaveMessageList(r),
        "deleteMessageListRequest" => DeleteMessageList(Str(r["MessageListID"])),
        "addMyPersonalMessageRequest" => AddMessage(r),
        "getNotificationPreferencesRequest" => Ok("getNotificationPreferencesResponse", st.NotificationPrefs.DeepClone()),
        "modifyNotificationPreferencesRequest" => ModifyNotificationPrefs(r),
        _ => Err($"UnsupportedRequest: {name}"),
    };

    // ---- sign-in, user, booth
    JsonObject FetchToken() {
        var t = new Token { Value = Guid.NewGuid().ToString("N"), Expires = DateTime.Now.AddDays(365) };
        st.AuthTokens[t.Value] = t;
        return Ok("fetchTokenResponse", new JsonObject {
            ["authToken"] = t.Value, ["authenticationURL"] = $"{b}/signin?token={t.Value}", ["hardExpirationTime"] = Iso(t.Expires),
        });
    }

    JsonObject GetUser() {
        var s = st.Seller;
        return Ok("getUserResponse", new JsonObject {
            ["userID"] = s.UserId, ["userName"] = s.UserName, ["email"] = s.Email, ["avatarUrl"] = Avatar(s.UserName),
            ["sellerInfo"] = new JsonObject { ["storeURL"] = $"{b}/booth/{s.BoothName}" },
        });
    }

    JsonObject GetBooth(string userName) {
        var s = st.Seller;
        if (!string.Equals(userName, s.UserName, StringComparison.OrdinalIgnoreCase))
            return Err($"CannotFindBooth: {userName} has no booth");
        return Ok("getBoothResponse", new JsonObject { ["store"] = new JsonObject {
            ["name"] = s.BoothTitle, ["boothName"] = s.BoothName, ["url"] = $"{b}/booth/{s.BoothName}",
            ["onVacation"] = s.OnVacation ? "true" : "false", ["activated"] = s.BoothActive ? "true" : "false",
        } });
    }

    JsonObject SetVacation(bool on) {
        st.Seller.OnVacation = on;
        return Ok("setStoreDisplayModeResponse", new JsonObject { ["onVacation"] = on ? "true" : "false" });
    }

    // ---- booth items
    JsonObject GetItems(JsonObject r) {
        var booth = Str(r["userId"]);
        if (!string.Equals(booth, st.Seller.BoothName, StringComparison.OrdinalIgnoreCase))
            return Err($"CannotFindBooth: no booth named {booth}");
        if (!st.Seller.BoothActive)
            return Err($"BoothNotOnline: your booth must first be activated before its items can be shown, at {b}/booth/{st.Seller.BoothName}");
        var wanted = (r["listingStatus"] as JsonArray)?.Select(s => StatusFilters.GetValueOrDefault(Str(s) ?? "")).ToHashSet();
        var words = (Str(r["keywords"]) ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var found = st.Items
            .Where(i => wanted == null || wanted.Contains(st.ListingStatus(i)))
            .Where(i => words.All(w => $"{i.Title} {i.Description} {i.Sku}".Contains(w, StringComparison.OrdinalIgnoreCase)))
            .OrderByDescending(i => i.Created).ThenByDescending(i => i.Id).ToList();
        var (page, per) = (Math.Max(1, (int)Num(r["page"])), Math.Max(1, (int)(Num(r["numItems"]) is > 0 and var n ? n : 10)));
        return Ok("getBoothItemsResponse", new JsonObject {
            ["totalEntries"] = found.Count, ["currentPage"] = page, ["numItems"] = per,
            ["items"] = Arr(found.Skip((page - 1) * per).Take(per).Select(ItemJson)),
        });
    }

    JsonNode ItemJson(Item it) {
        var o = new JsonObject {
            ["itemID"] = it.Id, ["title"] = it.Title, ["description"] = it.Description, ["sku"] = it.Sku, ["quantity"] = it.Quantity,
            ["currentPrice"] = Money(it.Price), ["lastChangeTime"] = Iso(it.Changed), ["listingStatus"] = st.ListingStatus(it),
            ["galleryURL"] = it.Pictures.Count > 0 ? PictureUrl(it.Pictures[0]) : "",
            ["pictureURL"] = Arr(it.Pictures.Select(p => (JsonNode)PictureUrl(p))),
            ["itemSpecifics"] = Arr(it.Specifics.Select(s => new JsonObject { ["name"] = s.Name, ["value"] = Arr(s.Value.Select(v => (JsonNode)v)) })),
        };
        if (st.FindCategory(it.CategoryId) is { } cat) {
            var path = cat.Path();
            o["primaryCategory"] = new JsonObject {
                ["categoryId"] = cat.Id, ["categoryName"] = string.Join(" >> ", path.Select(c => c.Name)),
                ["categoryIdHierarchy"] = Arr(path.Take(path.Count - 1).Reverse().Select(c => (JsonNode)c.Id)),
            };
        }
        var sh = it.Shipping;
        if (sh.Type != "None") {
            var sum = new JsonObject {
                ["shippingType"] = sh.Type,
                ["shippingServices"] = Arr(sh.Services.Select(s => new JsonObject { ["code"] = s.Code, ["name"] = s.Name, ["shippingServiceCost"] = s.Cost })),
            };
            if (sh.Type == "Calculated") {
                sum["carrier"] = sh.Carrier; sum["shippingLbs"] = sh.Lbs; sum["shippingOz"] = sh.Oz; sum["packageSize"] = sh.PackageSize;
                sum["buyerPaysForLabel"] = sh.BuyerPays; sum["calcShippingServices"] = Arr(sh.Calc.Select(c => new JsonObject { ["serviceCode"] = c }));
            }
            o["shippingCostSummary"] = sum;
        }
        o["shipToLocations"] = Arr(it.Intl.Select(d => new JsonObject { ["region"] = d.Region, ["shippingServiceCost"] = d.Cost, ["shippingType"] = d.Type }));
        return o;
    }

    JsonObject ListItem(string action, JsonObject r, List<Upload> files) {
        if (r["item"] is not JsonObject x) return Err("MissingItem: the request holds no item");
        var isAdd = action == "addFixedPriceItem";
        var it = isAdd ? new Item { Id = st.NextId(""), Created = DateTime.Now } : st.FindItem(Str(r["itemId"]));
        if (it == null) return Err($"ItemNotFound: no item {Str(r["itemId"])} in your booth");
        var title = (Str(x["itemTitle"]) ?? "").Trim();
        if (title != "" && st.Items.Any(o => o != it && !o.Sold && string.Equals(o.Title.Trim(), title, StringComparison.OrdinalIgnoreCase)))
            return Err($"ItemAlreadyExists: your booth already has an item titled \"{title}\"");

        var pictures = it.Pictures;
        if (x["pictureDetails"] is JsonObject pd) {
            var added = new List<string>();
            foreach (var fn in (pd["pictureFilename"] as JsonArray ?? []).Select(Str)) {
                var f = files.FirstOrDefault(u => u.FileName == fn);
                if (f == null) return Err($"MissingPicture: no file uploaded for {fn}");
                var stored = $"u{st.NextId("")}{Path.GetExtension(fn)?.ToLowerInvariant()}";
                st.Pictures[stored] = (f.Data, f.Type == "image/jpg" ? "image/jpeg" : f.Type);
                added.Add(stored);
            }
            foreach (var url in (pd["pictureURL"] as JsonArray ?? []).Select(Str))
                added.Add(url.Contains("/pictures/") && st.Pictures.ContainsKey(url[(url.LastIndexOf("/pictures/") + 10)..]) ? url[(url.LastIndexOf("/pictures/") + 10)..] : url);
            pictures = Bool(pd["discardOld"]) ? added : [.. pictures, .. added];
        }

        it.Title = title; it.Description = Str(x["itemDescription"]) ?? ""; it.Sku = Str(x["sku"]) ?? "";
        it.Quantity = (int)Num(x["quantity"]); it.Price = (decimal)Num(x["price"]);
        it.CategoryId = (long)Num(Get(x["primaryCategory"], "categoryId"));
        it.ForSale = Bool(x["allowForSale"]);
        if (it.ForSale) it.Reserved = false;
        it.Pictures = pictures;
        it.Specifics = (x["itemSpecifics"] as JsonArray ?? []).OfType<JsonArray>().Where(p => p.Count >= 2)
            .GroupBy(p => Str(p[0])).Select(g => new Specific { Name = g.Key, Value = g.Select(p => Str(p[1])).ToList() }).ToList();
        (it.Shipping, it.Intl) = ParseShipping(x["shippingDetails"]);
        it.Changed = DateTime.Now;
        if (isAdd) st.Items.Add(it);
        return Ok(action + "Response", new JsonObject { ["itemID"] = it.Id, ["listingStatus"] = st.ListingStatus(it) });
    }

    /// <summary>Reads Item.GetAPIShippingDetails' forms: none, calculated, free only, flat (with a free one).</summary>
    (Shipping, List<Intl>) ParseShipping(JsonNode d) {
        var s = new Shipping();
        var intl = new List<Intl>();
        if (d is not JsonObject o) return (s, intl);
        foreach (var x in (o["ShippingService"] as JsonArray ?? []).OfType<JsonObject>()) {
            var type = Str(x["ShippingType"]);
            if (type == "Calculated") {
                s.Type = "Calculated";
                s.Carrier = Str(x["CalculatedShippingCarrier"]);
                var code = Str(x["CalculatedShippingRateServiceType"]);
                s.Services.Add(new Service { Code = code, Name = code });
            } else {
                var code = Str(x["ShippingService"]);
                var free = type?.ToLowerInvariant() == "free";
                s.Services.Add(new Service { Code = code, Name = st.ShippingMethods.GetValueOrDefault(code ?? "", code), Cost = free ? 0 : Num(x["ShippingCost"]) });
                if (s.Type != "Flat") s.Type = free ? "Free" : "Flat";
            }
        }
        if (s.Type == "Calculated" && o["FreeShipping"] is JsonObject f) {
            s.Lbs = Num(f["WeightMajor"]); s.Oz = Num(f["WeightMinor"]); s.PackageSize = Str(f["ShippingPackage"]);
            s.Carrier = Str(f["CalculatedShippingCarrier"]) ?? s.Carrier; s.BuyerPays = Bool(f["RateOption"]);
            s.Calc = (f["RateOptionServices"] as JsonArray ?? []).Select(c => Str(Get(c, "code"))).ToList();
        }
        foreach (var x in (o["InternationalShippingDetails"] as JsonArray ?? []).OfType<JsonObject>()) {
            var flat = x.ContainsKey("InternationalShippingCost");
            intl.Add(new Intl { Region = Str(x["InternationalShippingService"]), Cost = x["InternationalShippingCost"] == null ? null : Num(x["InternationalShippingCost"]), Type = flat ? "Flat" : "NotSpecified" });
        }
        return (s, intl);
    }

    JsonObject DeleteItem(string id) {
        var it = st.FindItem(id);
        if (it == null) return Err($"ItemNotFound: no item {id} in your booth");
        st.Items.Remove(it);
        return Ok("deleteItemResponse", new JsonObject { ["itemID"] = id });
    }

    // ---- categories and shipping
    JsonObject GetCategories(long parent) {
        var cat = st.FindCategory(parent);
        if (parent != 0 && cat == null) return Err($"CategoryNotFound: no category {parent}");
        return Ok("getCategoriesResponse", new JsonObject { ["categories"] = Arr((cat?.Children ?? st.Categories).Select(c => new JsonObject {
            ["categoryId"] = c.Id, ["categoryName"] = string.Join(" > ", c.Path().Select(p => p.Name)), ["categoryBriefName"] = c.Name,
        })) });
    }

    JsonObject GetTraits(long id) {
        var cat = st.FindCategory(id);
        if (cat == null) return Err($"CategoryNotFound: no category {id}");
        var traits = st.CommonTraits.Concat(cat.Path().SelectMany(c => c.Traits));
        return Ok("getCategoryTraitsResponse", new JsonObject { ["categoryId"] = id, ["traitArray"] = Arr(traits.Select(t => new JsonObject {
            ["label"] = t.Label, ["htmlInputType"] = t.HtmlInputType, ["traitValues"] = Arr(t.TraitValues.Select(v => new JsonObject { ["name"] = v })),
        })) });
    }

    /// <summary>Per service: base + per started pound, times the package size's factor and each region's factor; a flat-rate box costs the same everywhere.</summary>
    JsonObject ShippingRates(JsonObject r) {
        var carrier = st.Carriers.Keys.FirstOrDefault(k => k.Equals(Str(r["carrier"]), StringComparison.OrdinalIgnoreCase));
        if (carrier == null) return Err($"UnsupportedCarrier: no rates for carrier {Str(r["carrier"])}");
        var lbs = Num(r["weightLbs"]) + Num(r["weightOz"]) / 16;
        if (lbs <= 0) return Err("InvalidWeight: the package's weight must be above zero");
        if (!st.PackageSizes.TryGetValue(Str(r["packageSize"]) ?? "", out var size)) return Err($"InvalidPackageSize: {Str(r["packageSize"])}");
        var services = st.Carriers[carrier].Where(s => size.Service == null || s.Code == size.Service).ToList();
        if (services.Count == 0) return Err($"InvalidPackageSize: {carrier} does not take {Str(r["packageSize"])}");
        return Ok("getEstimatedShippingRatesResponse", Arr(services.Select(s => {
            var price = size.Flat ?? (s.Base + s.PerLb * Math.Ceiling(lbs)) * size.Factor;
            var o = new JsonObject { ["service_name"] = s.Name, ["service_code"] = s.Code };
            foreach (var (region, factor) in st.Regions) o[region] = Math.Round(price * (size.Flat == null ? factor : 1), 2);
            return o;
        })));
    }

    // ---- orders and offers
    JsonObject GetOrders(JsonObject r) {
        var statuses = (r["transactionStatus"] is JsonArray a ? a.Select(Str) : [Str(r["transactionStatus"])]).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var offers = statuses.Contains("Proposed");
        var all = st.Orders.Where(o => statuses.Contains(o.Status)).OrderByDescending(o => o.Created).ToList();
        var (page, per) = Paging(r["pagination"], (int)Num(r["numItems"]));
        var count = offers ? "offers_count" : "sold_count";
        JsonObject Facet(double days) => new() { [count] = all.Count(o => o.Created > DateTime.Now.AddDays(-days)) };
        return Ok("getOrdersResponse", new JsonObject {
            ["paginationResult"] = new JsonObject { ["totalNumberOfEntries"] = all.Count, ["totalNumberOfPages"] = (all.Count + per - 1) / per },
            // Each page is sent oldest first: the client adds them in reverse, so it shows the newest on top.
            ["orderArray"] = Arr(all.Skip((page - 1) * per).Take(per).Reverse().Select(o => new JsonObject { ["order"] = OrderJson(o) })),
            ["facets"] = new JsonObject { ["last_day"] = Facet(1), ["last_month"] = Facet(30) },
        });
    }

    JsonObject OrderJson(Order o) {
        var listed = o.Items.Sum(i => i.Price);
        var subtotal = o.Status == "Proposed" ? listed : o.Offer ?? listed;
        var total = subtotal + o.Shipping;
        var paid = o.Status == "Proposed" ? o.Offer ?? 0 : o.Status == "Invoiced" || o.Checkout == "Invoiced" ? 0 : total;
        var buyer = st.Users.FirstOrDefault(u => u.UserName == o.Buyer) ?? new User { UserName = o.Buyer, Name = o.Buyer };
        return new JsonObject {
            ["orderID"] = o.Id, ["orderStatus"] = o.Status, ["createdTime"] = Iso(o.Created),
            ["checkoutStatus"] = new JsonObject { ["status"] = o.Status == "Invoiced" ? "Invoiced" : o.Checkout },
            ["buyerUserName"] = o.Buyer,
            ["shippingAddress"] = new JsonObject {
                ["name"] = buyer.Name, ["street1"] = buyer.Street1, ["street2"] = buyer.Street2, ["cityName"] = buyer.City,
                ["stateOrProvince"] = buyer.State, ["postalCode"] = buyer.PostalCode, ["country"] = buyer.Country,
            },
            ["subtotal"] = Money(subtotal), ["total"] = Money(total), ["amountPaid"] = Money(paid),
            ["shippingDetails"] = new JsonObject {
                ["amount"] = Money(o.Shipping), ["shipmentTrackingNumber"] = o.Tracking, ["shippingCarrierUsed"] = o.Carrier, ["notes"] = o.Notes,
            },
            ["itemArray"] = Arr(o.Items.Select(i => new JsonObject { ["item"] = new JsonObject {
                ["itemID"] = i.ItemId, ["title"] = i.Title, ["price"] = Money(i.Price), ["thumbnailURL"] = i.Picture == null ? "" : PictureUrl(i.Picture),
            } })),
        };
    }

    /// <summary>An accepted offer becomes a sale awaiting payment at the offered price; its items' stock goes down.</summary>
    JsonObject AcceptOffer(string id, bool accepted) {
        var o = st.Orders.FirstOrDefault(x => x.Id == id && x.Offer != null);
        if (o == null) return Err($"OfferNotFound: no offer {id}");
        if (o.Status == "Proposed") {
            o.Status = accepted ? "Invoiced" : "Declined";
            o.Checkout = "Invoiced";
            foreach (var it in o.Items.Select(i => st.FindItem(i.ItemId)).Where(i => i != null && accepted)) {
                it.Quantity = Math.Max(0, it.Quantity - 1);
                it.Sold = it.Quantity == 0;
            }
        } else if (o.Status != (accepted ? "Invoiced" : "Declined")) {
            return Err($"OfferNotFound: offer {id} was already answered");
        }
        return Ok("acceptOfferResponse", new JsonObject { ["orderID"] = o.Id, ["orderStatus"] = o.Status });
    }

    JsonObject MarkShipped(JsonObject r) {
        var id = Str(r["transactionId"]);
        var o = st.Orders.FirstOrDefault(x => x.Id == id && x.Status is "Invoiced" or "Completed" or "Shipped");
        if (o == null) return Err($"TransactionNotFound: no sale {id}");
        var info = r["shipmentInfo"];
        o.Status = "Shipped";
        o.Tracking = Str(Get(info, "shipmentTrackingNumber")); o.Carrier = Str(Get(info, "shippingCarrierUsed")); o.Notes = Str(Get(info, "notes"));
        return Ok("acceptOfferResponse", new JsonObject { ["orderID"] = o.Id, ["orderStatus"] = o.Status });
    }

    /// <summary>Views from the seed's per-day counts; revenue from its per-day amounts plus the paid sales made that day.</summary>
    JsonObject GetStats(int days) {
        if (days <= 0) days = 14;
        var revenue = new JsonArray(); var views = new JsonArray();
        for (var d = days; d >= 0; d--) {
            var day = DateTime.Today.AddDays(-d);
            var sales = st.Orders.Where(o => o.Created.Date == day && o.Status is "Completed" or "Shipped" && o.Checkout != "Invoiced")
                .Sum(o => (double)((o.Offer ?? o.Items.Sum(i => i.Price)) + o.Shipping));
            var baseRevenue = d < st.Stats.Revenue.Length ? st.Stats.Revenue[d] : 0;
            revenue.Add(new JsonArray(Iso(day), Math.Round(baseRevenue + sales, 2)));
            views.Add(new JsonArray(Iso(day), d < st.Stats.Views.Length ? st.Stats.Views[d] : 0));
        }
        return Ok("getBoothStatsResponse", new JsonObject { ["revenue"] = revenue, ["itemViews"] = views });
    }

    // ---- Bmail
    static DateTime Latest(MailThread t) => t.Messages.Count == 0 ? DateTime.MinValue : t.Messages.Max(m => m.Date);
    bool HasUnread(MailThread t) => t.Messages.Any(m => !m.Read);

    JsonObject GetMessageLists(JsonObject r) {
        var f = r["sortingAndFiltering"];
        var folder = Bool(Get(f, "showSent")) ? "sent" : Bool(Get(f, "showOnlySaved")) ? "saved" : "inbox";
        var all = st.Threads.Where(t => t.Folder == folder).OrderByDescending(Latest).ToList();
        var (page, per) = Paging(r["pagination"], 10);
        return Ok("getMessageListsResponse", new JsonObject {
            ["totalEntries"] = all.Count,
            ["unreadCount"] = st.Threads.Count(t => t.Folder == "inbox" && HasUnread(t)),
            ["messageLists"] = Arr(all.Skip((page - 1) * per).Take(per).Select(t => new JsonObject {
                ["messageListID"] = t.Id, ["subject"] = t.Subject, ["mostRecentDate"] = Iso(Latest(t)), ["hasUnread"] = HasUnread(t),
                ["authors"] = Arr(new[] { t.With, st.Seller.UserName }.Select(Author)),
            })),
        });
    }

    JsonObject GetMessages(string id) {
        var t = st.Threads.FirstOrDefault(x => x.Id == id);
        if (t == null) return Err($"MessageListNotFound: no thread {id}");
        return Ok("getMyPersonalMessagesResponse", new JsonObject {
            ["messageListID"] = t.Id,
            ["messages"] = Arr(t.Messages.Select(m => new JsonObject { ["author"] = Author(m.From), ["date"] = Iso(m.Date), ["body"] = m.Body })),
        });
    }

    JsonObject SaveMessageList(JsonObject r) {
        var t = st.Threads.FirstOrDefault(x => x.Id == Str(r["MessageListID"]));
        if (t == null) return Err($"MessageListNotFound: no thread {Str(r["MessageListID"])}");
        if (Bool(r["save"])) t.Folder = "saved";
        if (Bool(r["markAsRead"])) t.Messages.ForEach(m => m.Read = true);
        return Ok("saveMessageListResponse", new JsonObject { ["messageListID"] = t.Id });
    }

    JsonObject DeleteMessageList(string id) {
        if (st.Threads.RemoveAll(x => x.Id == id) == 0) return Err($"MessageListNotFound: no thread {id}");
        return Ok("deleteMessageListResponse", new JsonObject { ["messageListID"] = id });
    }

    /// <summary>A reply appends the seller's message to the thread; a new message starts a thread in the sent box.</summary>
    JsonObject AddMessage(JsonObject r) {
        MailThread t;
        if (r.ContainsKey("MessageListID")) {
            t = st.Threads.FirstOrDefault(x => x.Id == Str(r["MessageListID"]));
            if (t == null) return Err($"MessageListNotFound: no thread {Str(r["MessageListID"])}");
            t.Messages.Add(new Message { From = st.Seller.UserName, Date = DateTime.Now, Body = Str(r["MessageBody"]) ?? "", Read = true });
        } else {
            var to = Str(r["RecipientID"]);
            if (!st.Users.Any(u => u.UserName == to)) return Err($"InvalidRecipient: no user {to}");
            t = new MailThread { Id = st.NextId("t"), Folder = "sent", Subject = Str(r["Subject"]) ?? "", With = to };
            t.Messages.Add(new Message { From = st.Seller.UserName, Date = DateTime.Now, Body = Str(r["OutgoingMessage"]) ?? "", Read = true });
            st.Threads.Add(t);
        }
        return Ok("addMyPersonalMessageResponse", new JsonObject { ["messageListID"] = t.Id });
    }

    JsonObject ModifyNotificationPrefs(JsonObject r) {
        st.NotificationPrefs["amazon"] = r["amazon"]?.DeepClone();
        st.NotificationPrefs["notificationPreferences"] = r["notificationPreferences"]?.DeepClone();
        return Ok("modifyNotificationPreferencesResponse", st.NotificationPrefs.DeepClone());
    }

    // ---- helpers
    JsonObject Author(string userName) => new() { ["userName"] = userName, ["avatarUrl"] = Avatar(userName) };
    string Avatar(string userName) => PictureUrl(State.AvatarName(userName));
    string PictureUrl(string p) => p.StartsWith("http") ? p : $"{b}/pictures/{Uri.EscapeDataString(p)}";

    static (int page, int per) Paging(JsonNode p, int defaultPer) {
        var per = (int)Num(Get(p, "entriesPerPage"));
        return (Math.Max(1, (int)Num(Get(p, "pageNumber"))), per > 0 ? per : defaultPer > 0 ? defaultPer : 10);
    }

    static JsonObject Ok(string name, JsonNode body) => new() { ["ack"] = "Success", [name] = body };
    static JsonObject Err(string message) => new() { ["ack"] = "Failure", ["errorMessage"] = new JsonObject { ["message"] = message } };
    static JsonArray Arr(IEnumerable<JsonNode> nodes) => new(nodes.ToArray());
    static string Iso(DateTime d) => d.ToString("yyyy-MM-ddTHH:mm:ss", Inv);
    static string Money(decimal m) => m.ToString("0.00", Inv);

    static JsonNode Get(JsonNode n, string key) => (n as JsonObject)?[key];
    static string Str(JsonNode n) => n == null ? null : n.GetValueKind() == JsonValueKind.String ? n.GetValue<string>() : n.ToJsonString();
    static bool Bool(JsonNode n) => n?.GetValueKind() == JsonValueKind.True || (n?.GetValueKind() == JsonValueKind.String && n.GetValue<string>() is "true" or "True" or "1");
    static double Num(JsonNode n) => n?.GetValueKind() switch {
        JsonValueKind.Number => n.GetValue<double>(),
        JsonValueKind.String => double.TryParse(n.GetValue<string>().Replace("$", ""), NumberStyles.Any, Inv, out var d) ? d : 0,
        _ => 0,
    };
}
