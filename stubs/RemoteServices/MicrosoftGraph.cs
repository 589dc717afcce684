// Stand-in for Microsoft sign-in and Microsoft Graph (Office 365 calendars; neither can be reached from here): the
// client-credentials token endpoint for the app registered in appsettings.json "MicrosoftGraph", and the calendar
// calls of the calendar sync (calendarView delta with its next and delta links, calendar events), on events kept in
// memory per mailbox. Azure.Identity signs in only over https, so these calls are served on the https address of
// "Urls" too (the ASP.NET Core development certificate: dotnet dev-certs https --trust). Graph answers only with a
// token from the token endpoint. Times are UTC; a recurring event is served as its series event, not as occurrences.
// A mailbox and its events come only from the test-only calls under /test/graph: add, change, remove an event.
// The sign-in of a user (the mail library's Microsoft 365 mailboxes) is the authorization code flow of the same app as a
// public client: the authorize address signs in the user of "MicrosoftGraph" at once (no page) and sends the browser
// back to the redirect address with a code; the token endpoint gives for it, and for a refresh token, the user's tokens.
using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;

public static class MicrosoftGraph
{
    private class Entry
    {
        public JsonObject Event;
        public long Version;
        public bool Removed;
    }

    /// <summary>
    /// A delta round: the changes after version Since up to Upto in the window, from item Skip on.
    /// </summary>
    private record Round(string Mailbox, DateTime Start, DateTime End, long Since, long Upto, int Skip);

    private static readonly object sync = new();
    private static readonly HashSet<string> tokens = new();
    private static readonly Dictionary<string, List<Entry>> mailboxes = new(StringComparer.OrdinalIgnoreCase);
    private static readonly Dictionary<string, Round> rounds = new();
    private static readonly HashSet<string> grants = new();
    private static long version;

    public static void MapMicrosoftGraph(this WebApplication app)
    {
        var registration = app.Configuration.GetSection("MicrosoftGraph");
        app.MapGet("/{tenant}/oauth2/v2.0/authorize", (string tenant, HttpRequest request) =>
        {
            if (tenant != registration["tenantId"] || request.Query["client_id"] != registration["clientId"])
            {
                return Json(new JsonObject { ["error"] = "unauthorized_client", ["error_description"] = "AADSTS700016: Application not found in the directory." }, 400);
            }
            string code = Guid.NewGuid().ToString("N");
            Locked(() => grants.Add(code));
            return Results.Redirect($"{request.Query["redirect_uri"]}?code={code}&state={Uri.EscapeDataString(request.Query["state"])}");
        });
        app.MapPost("/{tenant}/oauth2/v2.0/token", async (string tenant, HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            string grant = form["grant_type"] == "authorization_code" ? form["code"] : form["grant_type"] == "refresh_token" ? form["refresh_token"] : (string)null;
            if (grant != null)
            {
                if (tenant != registration["tenantId"] || form["client_id"] != registration["clientId"] || !Locked(() => grants.Remove(grant)))
                {
                    return Json(new JsonObject { ["error"] = "invalid_grant", ["error_description"] = "AADSTS70000: The provided grant is invalid or expired." }, 400);
                }
                return UserTokens(tenant, form["client_id"], form["scope"], registration["userName"], $"{request.Scheme}://{request.Host}");
            }
            if (tenant != registration["tenantId"] || form["client_id"] != registration["clientId"] || form["client_secret"] != registration["clientSecret"])
            {
                return Json(new JsonObject { ["error"] = "invalid_client", ["error_description"] = "AADSTS7000215: Invalid client secret provided." }, 401);
            }
            string token = Guid.NewGuid().ToString("N");
            return Locked(() =>
            {
                tokens.Add(token);
                return Json(new JsonObject { ["token_type"] = "Bearer", ["expires_in"] = 3599, ["ext_expires_in"] = 3599, ["access_token"] = token });
            });
        });

        var graph = app.MapGroup("/v1.0/users/{mailbox}").AddEndpointFilter(async (context, next) =>
        {
            string authorization = context.HttpContext.Request.Headers.Authorization;
            bool signedIn = authorization?.StartsWith("Bearer ") == true && Locked(() => tokens.Contains(authorization[7..]));
            return signedIn ? await next(context) : Error(401, "InvalidAuthenticationToken", "Access token is empty or invalid.");
        });
        // Graph's SDK calls the delta function as delta().
        graph.MapGet("/calendarView/{delta:regex(^delta(\\(\\))?$)}", (string mailbox, HttpRequest request) => Locked(() =>
        {
            if (!mailboxes.TryGetValue(mailbox, out var events))
            {
                return Error(404, "ErrorInvalidUser", $"The requested user '{mailbox}' is invalid.");
            }
            Round round;
            string skip = request.Query["$skiptoken"], delta = request.Query["$deltatoken"];
            if (skip != null || delta != null)
            {
                if (!rounds.TryGetValue(skip ?? delta, out round) || round.Mailbox != mailbox)
                {
                    return Error(410, "SyncStateNotFound", "The sync state generation is not found.");
                }
                if (delta != null)
                {
                    round = round with { Since = round.Upto, Upto = version, Skip = 0 };
                }
            }
            else if (TryTime(request.Query["startDateTime"], out var start) && TryTime(request.Query["endDateTime"], out var end))
            {
                round = new Round(mailbox, start, end, 0, version, 0);
            }
            else
            {
                return Error(400, "ErrorInvalidParameter", "This request requires a time window specified by the query string parameters StartDateTime and EndDateTime.");
            }
            // A first round lists the events in the window; later rounds what changed, events removed or moved out as @removed.
            var changes = events.Where(e => e.Version > round.Since && e.Version <= round.Upto)
                .Select(e => !e.Removed && InWindow(e.Event, round) ? e.Event.DeepClone()
                    : round.Since > 0 ? new JsonObject { ["id"] = (string)e.Event["id"], ["@removed"] = new JsonObject { ["reason"] = "deleted" } } : null)
                .Where(e => e != null).ToList();
            int size = int.TryParse(request.Headers["Prefer"].ToString().Split("odata.maxpagesize=").ElementAtOrDefault(1), out var n) ? n : 10;
            var page = new JsonObject { ["value"] = new JsonArray(changes.Skip(round.Skip).Take(size).ToArray()) };
            bool more = round.Skip + size < changes.Count;
            string id = Guid.NewGuid().ToString("N");
            rounds[id] = more ? round with { Skip = round.Skip + size } : round;
            page[more ? "@odata.nextLink" : "@odata.deltaLink"] = $"{request.Scheme}://{request.Host}{request.PathBase}{request.Path}?{(more ? "$skiptoken" : "$deltatoken")}={id}";
            return Json(page);
        }));
        graph.MapGet("/calendar/events", (string mailbox, HttpRequest request) => Locked(() =>
        {
            if (!mailboxes.TryGetValue(mailbox, out var events))
            {
                return Error(404, "ErrorInvalidUser", $"The requested user '{mailbox}' is invalid.");
            }
            int top = int.TryParse(request.Query["$top"], out var t) ? t : 10, skip = int.TryParse(request.Query["$skip"], out var s) ? s : 0;
            var live = events.Where(e => !e.Removed).ToList();
            var page = new JsonObject { ["value"] = new JsonArray(live.Skip(skip).Take(top).Select(e => e.Event.DeepClone()).ToArray()) };
            if (skip + top < live.Count)
            {
                page["@odata.nextLink"] = $"{request.Scheme}://{request.Host}{request.PathBase}{request.Path}?$top={top}&$skip={skip + top}";
            }
            return Json(page);
        }));

        // Test-only calls, not Graph's: add an event to a mailbox (made on first use; the organizer is the mailbox
        // unless given), change an event (the given properties replace the stored ones), remove an event.
        app.MapPost("/test/graph/users/{mailbox}/events", (string mailbox, JsonObject body) => Locked(() =>
        {
            if (!TryTime((string)body["start"]?["dateTime"], out _) || !TryTime((string)body["end"]?["dateTime"], out _))
            {
                return Error(400, "ErrorInvalidRequest", "An event needs start and end.");
            }
            string now = DateTime.UtcNow.ToString("o");
            body["id"] = "AAMk" + Guid.NewGuid().ToString("N");
            body["iCalUId"] = "040000008200E00074C5B7101A82E008" + Guid.NewGuid().ToString("N").ToUpperInvariant();
            body["createdDateTime"] = now;
            body["lastModifiedDateTime"] = now;
            body["organizer"] ??= new JsonObject { ["emailAddress"] = new JsonObject { ["name"] = mailbox, ["address"] = mailbox } };
            if (!mailboxes.TryGetValue(mailbox, out var events))
            {
                mailboxes[mailbox] = events = new List<Entry>();
            }
            events.Add(new Entry { Event = body, Version = ++version });
            return Json(body, 201);
        }));
        app.MapPost("/test/graph/users/{mailbox}/events/{id}", (string mailbox, string id, JsonObject body) => Locked(() =>
        {
            var entry = Find(mailbox, id);
            if (entry == null)
            {
                return Error(404, "ErrorItemNotFound", "The specified object was not found in the store.");
            }
            foreach (var (key, value) in body)
            {
                entry.Event[key] = value?.DeepClone();
            }
            entry.Event["lastModifiedDateTime"] = DateTime.UtcNow.ToString("o");
            entry.Version = ++version;
            return Json(entry.Event);
        }));
        app.MapDelete("/test/graph/users/{mailbox}/events/{id}", (string mailbox, string id) => Locked(() =>
        {
            var entry = Find(mailbox, id);
            if (entry == null)
            {
                return Error(404, "ErrorItemNotFound", "The specified object was not found in the store.");
            }
            entry.Removed = true;
            entry.Version = ++version;
            return Results.NoContent();
        }));
    }

    /// <summary>Access and refresh token, the ID token (unsigned) and client info of the user.</summary>
    private static IResult UserTokens(string tenant, string client, string scope, string user, string host)
    {
        string access = Guid.NewGuid().ToString("N"), refresh = Guid.NewGuid().ToString("N"), id = new Guid(Encoding.UTF8.GetBytes(user.PadRight(16)[..16])).ToString();
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        var claims = new JsonObject { ["aud"] = client, ["iss"] = $"{host}/{tenant}/v2.0", ["tid"] = tenant, ["oid"] = id, ["sub"] = id,
            ["preferred_username"] = user, ["name"] = user, ["ver"] = "2.0", ["iat"] = now, ["nbf"] = now, ["exp"] = now + 3600 };
        return Locked(() =>
        {
            tokens.Add(access);
            grants.Add(refresh);
            return Json(new JsonObject { ["token_type"] = "Bearer", ["scope"] = scope, ["expires_in"] = 3599, ["ext_expires_in"] = 3599, ["access_token"] = access,
                ["refresh_token"] = refresh, ["id_token"] = Base64Url("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + Base64Url(claims.ToJsonString()) + ".",
                ["client_info"] = Base64Url(new JsonObject { ["uid"] = id, ["utid"] = tenant }.ToJsonString()) });
        });
    }

    private static string Base64Url(string json) => Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    private static Entry Find(string mailbox, string id) =>
        mailboxes.TryGetValue(mailbox, out var events) ? events.FirstOrDefault(e => !e.Removed && (string)e.Event["id"] == id) : null;

    private static bool InWindow(JsonObject e, Round round) =>
        TryTime((string)e["start"]?["dateTime"], out var start) && TryTime((string)e["end"]?["dateTime"], out var end) && start < round.End && end > round.Start;

    private static bool TryTime(string value, out DateTime time) =>
        DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out time);

    private static IResult Error(int status, string code, string message) =>
        Json(new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["message"] = message } }, status);

    private static IResult Json(JsonNode node, int status = 200) => Results.Content(node.ToJsonString(), "application/json", statusCode: status);

    private static T Locked<T>(Func<T> answer)
    {
        lock (sync)
        {
            return answer();
        }
    }
}
