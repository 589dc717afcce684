using Microsoft.AspNetCore.SignalR;

namespace WebSocketApiController
{
    /// <summary>
    /// SignalR hub the clients connect to under /api/ws; the JWT comes with the access_token query
    /// value there.
    /// </summary>
    public class WebSocketConnection : Hub
    {
    }
}
