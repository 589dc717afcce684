using System;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Models.Request
{
    /// <summary>
    /// Middleware that passes a request on only when its remote address is loopback or one of this
    /// machine's own addresses. Any other request gets status 400 with no body.
    /// </summary>
    public class CheckRequestHostIsMyself
    {
        private readonly RequestDelegate _next;

        public CheckRequestHostIsMyself(RequestDelegate next)
        {
            _next = next;
        }

        public async Task Invoke(HttpContext context)
        {
            // An IP address string resolves to itself, so no DNS query is made for the remote
            // address.
            if (!IsLocalIpAddress(context.Connection.RemoteIpAddress.ToString()))
            {
                context.Response.StatusCode = 400; //bad request
                return; //terminate the pipeline here
            }

            await _next.Invoke(context);
        }

        private bool IsLocalIpAddress(string host)
        {
            // Any lookup failure counts as not local, so the request is rejected.
            try { // get host IP addresses
                IPAddress[] hostIPs = Dns.GetHostAddresses(host);
                // get IF of server
                IPAddress[] localIPs = Dns.GetHostAddresses(Dns.GetHostName());

                // test if any host IP equals to any local IF or to localhost
                foreach (IPAddress hostIP in hostIPs) {
                    // is localhost

                    if (IPAddress.IsLoopback(hostIP)) return true;
                    // is local address
                    foreach (IPAddress localIP in localIPs) {
                        if (hostIP.Equals(localIP)) return true;
                    }
                }
            } catch { }
            return false;
        }
    }
}
