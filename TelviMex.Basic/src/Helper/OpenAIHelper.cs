using System;
using System.ClientModel;
using System.Linq;
using System.Threading.Tasks;
using OpenAI;
using OpenAI.Chat;
using TelviMex.Basic.DTO;
using TelviMex.Basic.DTO.OpenAPIMessage;

namespace TelviMex.Basic.Helper
{
    /// <summary>
    /// Asks OpenAI with key, model and endpoint from PublicSettings.Instance.OpenAI. Streamed answers
    /// come part by part through OnNewMessage, on the caller's synchronisation context.
    /// </summary>
    public class OpenAIHelper
    {
        public delegate void NewMessageHandler(string message);
        public event NewMessageHandler OnNewMessage;

        private readonly ChatClient client;

        /// <summary>
        /// The instruction for a professional rewrite; the server's OpenAI endpoint gives the same.
        /// </summary>
        public const string ProfessionalPrompt = "Formuliere den Text des Benutzers professionell um. Antworte nur mit dem umformulierten Text.";

        public OpenAIHelper()
        {
            client = CreateClient();
        }

        /// <summary>
        /// A chat client for the model, key and endpoint of the OpenAI settings.
        /// </summary>
        public static ChatClient CreateClient()
        {
            var settings = PublicSettings.Instance.OpenAI;
            return new ChatClient(settings.Model, new ApiKeyCredential(settings.ApiKey), new OpenAIClientOptions { Endpoint = new Uri(settings.Endpoint) });
        }

        /// <summary>
        /// Streams the text rewritten professionally.
        /// </summary>
        public Task WriteProfessional(string text)
        {
            return Stream(new SystemChatMessage(ProfessionalPrompt), new UserChatMessage(text));
        }

        /// <summary>
        /// Streams the assistant's answer to the conversation; empty messages (the placeholder of
        /// the answer) are left out.
        /// </summary>
        public Task GetHelpFromAssistant(OpenAIMessages[] messages)
        {
            return Stream(messages.Where(m => !string.IsNullOrEmpty(m.Message)).Select(ToChatMessage).ToArray());
        }

        /// <summary>
        /// The assistant's answer to one message, whole.
        /// </summary>
        public async Task<string> GetHelpFromAssistant(OpenAIMessages message)
        {
            ChatCompletion completion = await client.CompleteChatAsync(ToChatMessage(message));
            return completion.Content[0].Text;
        }

        private async Task Stream(params ChatMessage[] messages)
        {
            await foreach (var update in client.CompleteChatStreamingAsync(messages))
            {
                foreach (var part in update.ContentUpdate)
                {
                    OnNewMessage?.Invoke(part.Text);
                }
            }
        }

        private static ChatMessage ToChatMessage(OpenAIMessages message)
        {
            return message.Type == MessageType.AcisstenMessage ? new AssistantChatMessage(message.Message) : new UserChatMessage(message.Message);
        }
    }
}
