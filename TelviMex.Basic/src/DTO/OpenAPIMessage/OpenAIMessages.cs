using System.Drawing;

namespace TelviMex.Basic.DTO.OpenAPIMessage
{
    /// <summary>
    /// One message of a chat with the assistant, as the chat dialog lists it.
    /// </summary>
    public class OpenAIMessages
    {
        public string Message { get; set; }
        public string UserName { get; set; }
        public MessageType Type { get; set; }
        public Image Avatar { get; set; }
        public string StatusText { get; set; }
    }
}
