// Stand-in for Stripe (billing; the real API can't be reached from here): the calls the server's PaymentService
// makes through Stripe.net, on customers, subscriptions (items with price and quantity), products (with metadata),
// prices and invoices kept in memory. Products and prices come from appsettings.json "Stripe", as do the customers
// made at start, each with one subscription. A subscription starts `unpaid` and a product's metadata is empty, so
// nothing is paid and no feature granted; only the test-only calls under /test/stripe change that. A new
// subscription and each change of its price or quantity is billed at once with an invoice of the new amount.
using System.Text.Json.Nodes;

public static class Stripe
{
    private static readonly object sync = new();
    private static readonly Dictionary<string, JsonObject> customers = new(), products = new(), prices = new(), subscriptions = new();
    private static readonly List<JsonObject> invoices = new();

    public static void MapStripe(this WebApplication app)
    {
        foreach (var product in app.Configuration.GetSection("Stripe:products").GetChildren())
        {
            products[product["id"]] = new JsonObject { ["id"] = product["id"], ["object"] = "product", ["active"] = true, ["name"] = product["name"], ["metadata"] = new JsonObject() };
            foreach (var price in product.GetSection("prices").GetChildren())
            {
                prices[price["id"]] = new JsonObject
                {
                    ["id"] = price["id"], ["object"] = "price", ["active"] = true, ["product"] = product["id"], ["type"] = "recurring",
                    ["unit_amount"] = price.GetValue<long>("unitAmount"), ["currency"] = price["currency"],
                    ["recurring"] = new JsonObject { ["interval"] = price["interval"], ["interval_count"] = 1 },
                };
            }
        }
        foreach (var customer in app.Configuration.GetSection("Stripe:customers").GetChildren())
        {
            CreateCustomer(customer["id"], customer["price"], customer.GetValue<long>("quantity"));
        }

        app.MapGet("/v1/subscriptions", (HttpRequest request) => Locked(() =>
        {
            // Without a customer nothing matches, here and for invoices; Stripe would list the
            // subscriptions or invoices of every customer.
            string customer = request.Query["customer"], status = request.Query["status"];
            // Without a status Stripe leaves canceled subscriptions out.
            return Page(subscriptions.Values.Where(s => (string)s["customer"] == customer
                && (status == "all" || (status == null ? (string)s["status"] != "canceled" : (string)s["status"] == status))), request, "/v1/subscriptions");
        }));
        app.MapPost("/v1/subscriptions/{id}", async (string id, HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            return Locked(() => UpdateSubscription(id, form));
        });
        app.MapGet("/v1/products/{id}", (string id) => Locked(() => products.TryGetValue(id, out var product) ? Json(product) : Missing("product", id)));
        app.MapGet("/v1/prices/{id}", (string id) => Locked(() => prices.TryGetValue(id, out var price) ? Json(price) : Missing("price", id)));
        app.MapGet("/v1/invoices", (HttpRequest request) => Locked(() =>
        {
            string customer = request.Query["customer"];
            return Page(Enumerable.Reverse(invoices).Where(i => (string)i["customer"] == customer), request, "/v1/invoices");
        }));

        // Test-only calls, not Stripe's: a customer with one subscription ({"price", "quantity"}), a subscription's
        // status ({"status"}), a product's metadata (the pairs of the body are set).
        app.MapPost("/test/stripe/customers", (JsonObject body) => Locked(() =>
        {
            var subscription = CreateCustomer(NewId("cus"), (string)body["price"], (long)body["quantity"]);
            return Json(new JsonObject { ["customer"] = (string)subscription["customer"], ["subscription"] = (string)subscription["id"] });
        }));
        app.MapPost("/test/stripe/subscriptions/{id}/status", (string id, JsonObject body) => Locked(() =>
        {
            if (!subscriptions.TryGetValue(id, out var subscription))
            {
                return Missing("subscription", id);
            }
            subscription["status"] = (string)body["status"];
            return Json(subscription);
        }));
        app.MapPost("/test/stripe/products/{id}/metadata", (string id, JsonObject body) => Locked(() =>
        {
            if (!products.TryGetValue(id, out var product))
            {
                return Missing("product", id);
            }
            foreach (var (key, value) in body)
            {
                product["metadata"][key] = (string)value;
            }
            return Json(product);
        }));
    }

    private static JsonObject CreateCustomer(string customerId, string priceId, long quantity)
    {
        customers[customerId] = new JsonObject { ["id"] = customerId, ["object"] = "customer", ["invoice_prefix"] = Guid.NewGuid().ToString("N")[..8].ToUpperInvariant(), ["next_invoice_sequence"] = 1L };
        string id = NewId("sub");
        var item = new JsonObject { ["id"] = NewId("si"), ["object"] = "subscription_item", ["subscription"] = id, ["price"] = prices[priceId].DeepClone(), ["quantity"] = quantity };
        var subscription = new JsonObject
        {
            ["id"] = id, ["object"] = "subscription", ["customer"] = customerId, ["status"] = "unpaid", ["created"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            ["items"] = List(new[] { item }, $"/v1/subscription_items?subscription={id}"),
        };
        subscriptions[id] = subscription;
        Bill(subscription);
        return subscription;
    }

    /// <summary>
    /// Stripe.net sends the changed items as items[n][id] with items[n][price] and/or items[n][quantity].
    /// </summary>
    private static IResult UpdateSubscription(string id, IFormCollection form)
    {
        if (!subscriptions.TryGetValue(id, out var subscription))
        {
            return Missing("subscription", id);
        }
        var items = subscription["items"]["data"].AsArray();
        // An entry without an id ends the loop, so no item is added; Stripe adds a new item for an
        // entry naming only a price.
        for (int n = 0; form.ContainsKey($"items[{n}][id]"); n++)
        {
            string itemId = form[$"items[{n}][id]"], priceId = form[$"items[{n}][price]"], quantity = form[$"items[{n}][quantity]"];
            var item = items.FirstOrDefault(i => (string)i["id"] == itemId);
            if (item == null || priceId != null && !prices.ContainsKey(priceId))
            {
                return item == null ? Missing("subscription_item", itemId, 400) : Missing("price", priceId, 400);
            }
            if (priceId != null)
            {
                item["price"] = prices[priceId].DeepClone();
            }
            if (quantity != null)
            {
                item["quantity"] = long.Parse(quantity);
            }
        }
        // Stripe by default prorates a change onto the next invoice; here the full new amount is
        // invoiced at once.
        Bill(subscription);
        return Json(subscription);
    }

    private static void Bill(JsonObject subscription)
    {
        var customer = customers[(string)subscription["customer"]];
        long sequence = (long)customer["next_invoice_sequence"];
        customer["next_invoice_sequence"] = sequence + 1;
        var items = subscription["items"]["data"].AsArray();
        long total = items.Sum(i => (long)i["price"]["unit_amount"] * (long)i["quantity"]);
        bool paid = (string)subscription["status"] == "active";
        invoices.Add(new JsonObject
        {
            ["id"] = NewId("in"), ["object"] = "invoice", ["customer"] = (string)customer["id"], ["subscription"] = (string)subscription["id"],
            ["number"] = $"{customer["invoice_prefix"]}-{sequence:0000}", ["created"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            ["currency"] = (string)items[0]["price"]["currency"], ["subtotal"] = total, ["total"] = total, ["amount_due"] = total,
            ["amount_paid"] = paid ? total : 0L, ["status"] = paid ? "paid" : "open",
        });
    }

    /// <summary>
    /// One page of a Stripe list: at most `limit` (10) items after the one named by `starting_after`.
    /// </summary>
    private static IResult Page(IEnumerable<JsonObject> all, HttpRequest request, string url)
    {
        var items = all.ToList();
        string after = request.Query["starting_after"];
        // Any number is taken; Stripe accepts only 1 to 100 and answers others with an error.
        int limit = int.TryParse(request.Query["limit"], out var n) ? n : 10;
        int start = items.FindIndex(i => (string)i["id"] == after) + 1;
        var list = List(items.Skip(start).Take(limit), url);
        list["has_more"] = start + limit < items.Count;
        return Json(list);
    }

    private static JsonObject List(IEnumerable<JsonObject> items, string url) =>
        new() { ["object"] = "list", ["data"] = new JsonArray(items.Select(i => i.DeepClone()).ToArray()), ["has_more"] = false, ["url"] = url };

    private static IResult Missing(string kind, string id, int status = 404) =>
        Json(new JsonObject { ["error"] = new JsonObject { ["type"] = "invalid_request_error", ["code"] = "resource_missing", ["message"] = $"No such {kind}: '{id}'" } }, status);

    private static IResult Json(JsonNode node, int status = 200) => Results.Content(node.ToJsonString(), "application/json", statusCode: status);

    private static string NewId(string prefix) => $"{prefix}_{Guid.NewGuid():N}"[..(prefix.Length + 15)];

    private static IResult Locked(Func<IResult> answer)
    {
        lock (sync)
        {
            return answer();
        }
    }
}
