/*
 * Binds the CustomerLogin configuration section to a CustomerLogin object once, at construction,
 * and exposes it through CustomerLoginSettings.
 */
using System.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Models;
using Models.Article;
using Models.User;
using Models.Interfaces;
using Models.Response;
using Models.Extentions;
using MailKit;

namespace Services
{
    public class CustomerLoginService
    {

        public CustomerLogin CustomerLoginSettings { get; set; }

        private readonly IConfiguration configuration;

        public CustomerLoginService(IConfiguration configuration)
        {
            this.configuration = configuration;
            var settings = this.configuration.GetSection("CustomerLogin").Get<CustomerLogin>();
            // A SendMail value of zero is replaced by CustomerLoginMailSendState.OFF before the
            // settings are stored.
            if (settings.SendMail == 0)
            {
                settings.SendMail = CustomerLoginMailSendState.OFF;
            }
            this.CustomerLoginSettings = settings;
        }

    }

}
