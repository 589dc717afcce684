using System.ClientModel;
using System.Text;
using Microsoft.AspNetCore.SignalR;
using Models.Response;
using OpenAI.Chat;
using TelviMex.Basic;
using TelviMex.Basic.Helper;
using WebSocketApiController;

namespace Services
{
    /// <summary>
    /// Rewrites texts with OpenAI for the clients (singleton), with key, model and endpoint from
    /// PublicSettings.Instance.OpenAI. With a connection id the answer streams to that client of
    /// the hub /api/ws, one "OpenAiMessage" call per part, while it comes.
    /// </summary>
    public class OpenAiManager
    {
        private readonly IHubContext<WebSocketConnection> hub;

        public OpenAiManager(IHubContext<WebSocketConnection> hub)
        {
            this.hub = hub;
        }

        public async Task<QueryResponse<string>> ConvertProfessional(string text, string connectionId)
        {
            var settings = PublicSettings.Instance.OpenAI;
            // This is checked on every call, so switching OpenAI off takes effect without a
            // restart.
            if (!settings.Aktiviert)
            {
                return new QueryResponse<string>(false, ResponseType.Forbidden, "OpenAI ist nicht aktiviert");
            }
            try
            {
                var client = OpenAIHelper.CreateClient();
                ChatMessage[] messages =
                [
                    new SystemChatMessage(OpenAIHelper.ProfessionalPrompt),
                    new UserChatMessage(text),
                ];
                // Without a connection id the whole answer comes at once, and only its first
                // content part is returned.
                if (string.IsNullOrEmpty(connectionId))
                {
                    ChatCompletion completion = await client.CompleteChatAsync(messages);
                    return new QueryResponse<string>(ResponseType.Success, completion.Content[0].Text);
                }
                var answer = new StringBuilder();
                // Each part goes to the client as it arrives and is also kept, so the returned
                // text equals what the client received.
                await foreach (var update in client.CompleteChatStreamingAsync(messages))
                {
                    foreach (var part in update.ContentUpdate)
                    {
                        answer.Append(part.Text);
                        // Awaiting each send keeps the parts in order at the client.
                        await hub.Clients.Client(connectionId).SendAsync("OpenAiMessage", part.Text);
                    }
                }
                return new QueryResponse<string>(ResponseType.Success, answer.ToString());
            }
            catch (Exception e) when (e is ClientResultException or ArgumentException)
            {
                return new QueryResponse<string>(false, ResponseType.BadRequest, e.Message);
            }
        }

        public QueryResponse<TelviMex.Basic.DTO.Settings.OpenAI> GetOpenAISettings()
        {
            return new QueryResponse<TelviMex.Basic.DTO.Settings.OpenAI>(true, PublicSettings.Instance.OpenAI);
        }
    }
}
