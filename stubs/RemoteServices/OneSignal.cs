// Stand-in for OneSignal (push notifications; the real service can't be reached from here): the notification call
// the server's Notification makes through the OneSignalApi package (POST /notifications with the REST API key as
// "Authorization: Key ..."), for the app of appsettings.json "OneSignal". Every recipient counts as subscribed.
// Each notification it accepts is kept in memory; the test-only call GET /test/onesignal/notifications?user={id}
// gives back those sent to that external user id, oldest first.
using System.Text.Json.Nodes;

public static class OneSignal
{
    private static readonly List<JsonObject> notifications = new();

    public static void MapOneSignal(this WebApplication app)
    {
        var registration = app.Configuration.GetSection("OneSignal");
        app.MapPost("/notifications", (JsonObject body, HttpRequest request) =>
        {
            if (request.Headers.Authorization != "Key " + registration["apiKey"])
            {
                return Errors(403, "Access denied.  Please include an 'Authorization: Key <API-KEY>' header with a valid API key.");
            }
            if ((string)body["app_id"] != registration["appId"])
            {
                return Errors(400, "app_id not found. You may be missing a Content-Type: application/json header.");
            }
            var users = body["include_external_user_ids"] as JsonArray;
            if (users is null || users.Count == 0)
            {
                return Errors(400, "You must include which players, segments, or tags you wish to send this notification to.");
            }
            body["id"] = Guid.NewGuid().ToString();
            lock (notifications)
            {
                notifications.Add(body);
            }
            return Results.Json(new JsonObject { ["id"] = (string)body["id"], ["recipients"] = users.Count, ["external_id"] = null });
        });
        app.MapGet("/test/onesignal/notifications", (string user) =>
        {
            lock (notifications)
            {
                return Results.Json(new JsonArray(notifications.Where(n => n["include_external_user_ids"].AsArray().Any(u => (string)u == user)).Select(n => n.DeepClone()).ToArray()));
            }
        });
    }

    private static IResult Errors(int status, string message) => Results.Json(new JsonObject { ["errors"] = new JsonArray(message) }, statusCode: status);
}
