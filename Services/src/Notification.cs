using Microsoft.Extensions.Configuration;
using OneSignal;
using OneSignalApi.Api;
using OneSignalApi.Model;

namespace Services
{
    /// <summary>
    /// Sends push notifications through OneSignal to the apps of the given employees; an
    /// employee's external user id there is the employee id. App id, REST API key and the API's
    /// address come from the "OneSignal" section.
    /// </summary>
    public class Notification
    {
        private readonly IConfiguration configuration;

        public Notification(IConfiguration configuration)
        {
            this.configuration = configuration;
        }

        public async Task<bool> SendNotifications(string message, string headline, int[] to_users, OneSignalAdditionalData data)
        {
            try
            {
                var api = new DefaultApi(new OneSignalApi.Client.Configuration
                {
                    BasePath = configuration.GetValue<string>("OneSignal:BasePath"),
                    AccessToken = configuration.GetValue<string>("OneSignal:ApiKey"),
                });
                var notification = new OneSignalApi.Model.Notification(appId: configuration.GetValue<string>("OneSignal:AppId"))
                {
                    Headings = new StringMap(en: headline, de: headline),
                    Contents = new StringMap(en: message, de: message),
                    IncludeExternalUserIds = to_users.Select(id => id.ToString()).ToList(),
                    Data = data,
                };
                await api.CreateNotificationAsync(notification);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
