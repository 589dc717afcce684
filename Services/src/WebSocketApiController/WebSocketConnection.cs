using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;

namespace WebSocketApiController
{
    /// <summary>
    /// SignalR hub the clients connect to under /api/ws; the JWT comes with the access_token query
    /// value there; a client without a valid token is refused.
    /// </summary>
    [Authorize]
    public class WebSocketConnection : Hub
    {
    }
}
