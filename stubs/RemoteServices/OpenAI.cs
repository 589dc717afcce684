// Stand-in for the OpenAI API (the real one can't be reached from here): the chat completions the server's
// OpenAiManager asks for through the OpenAI package, whole or streamed as server-sent events. The answer is the
// last user message rewritten plainly: its whitespace collapsed, each sentence begun with a capital letter and
// the text ended with a full stop; streamed, it comes word by word. Models are those of appsettings.json "OpenAI".
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

public static class OpenAI
{
    public static void MapOpenAI(this WebApplication app)
    {
        var models = app.Configuration.GetSection("OpenAI:models").Get<string[]>();
        app.MapPost("/v1/chat/completions", async (JsonObject body, HttpResponse response) =>
        {
            string model = (string)body["model"];
            if (!models.Contains(model))
            {
                response.StatusCode = 404;
                await response.WriteAsJsonAsync(new { error = new { message = $"The model `{model}` does not exist", type = "invalid_request_error", code = "model_not_found" } });
                return;
            }
            var answer = Rewrite(Text(body["messages"].AsArray().Last(m => (string)m["role"] == "user")["content"]));
            string id = "chatcmpl-" + Guid.NewGuid().ToString("N");
            long created = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            if (body["stream"]?.GetValue<bool>() != true)
            {
                await response.WriteAsJsonAsync(new JsonObject
                {
                    ["id"] = id, ["object"] = "chat.completion", ["created"] = created, ["model"] = model,
                    ["choices"] = new JsonArray(new JsonObject { ["index"] = 0, ["message"] = new JsonObject { ["role"] = "assistant", ["content"] = answer }, ["finish_reason"] = "stop" }),
                });
                return;
            }
            response.ContentType = "text/event-stream";
            var deltas = Regex.Matches(answer, @"\S+\s*").Select(word => new JsonObject { ["content"] = word.Value }).ToList();
            if (deltas.Count > 0)
            {
                deltas[0]["role"] = "assistant";
            }
            foreach (var delta in deltas.Append(new JsonObject()))
            {
                var chunk = new JsonObject
                {
                    ["id"] = id, ["object"] = "chat.completion.chunk", ["created"] = created, ["model"] = model,
                    ["choices"] = new JsonArray(new JsonObject { ["index"] = 0, ["delta"] = delta, ["finish_reason"] = delta.Count == 0 ? "stop" : null }),
                };
                await response.WriteAsync($"data: {chunk.ToJsonString()}\n\n");
                await response.Body.FlushAsync();
            }
            await response.WriteAsync("data: [DONE]\n\n");
        });
    }

    /// <summary>
    /// A message's content: a string or a list of parts, of which the text parts count.
    /// </summary>
    private static string Text(JsonNode content) => content is JsonArray parts
        ? string.Concat(parts.Where(p => (string)p["type"] == "text").Select(p => (string)p["text"]))
        : (string)content;

    private static string Rewrite(string text)
    {
        text = Regex.Replace(text.Trim(), @"\s+", " ");
        text = Regex.Replace(text, @"(^|[.!?] )(\p{Ll})", m => m.Groups[1].Value + m.Groups[2].Value.ToUpperInvariant());
        return text.Length == 0 || ".!?".Contains(text[^1]) ? text : text + ".";
    }
}
