using System.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Models.Interfaces;
using Stripe;

namespace Services
{
    /// <summary>
    /// The Stripe subscription of a standalone install (customer Standalone:Stripe:customer): its
    /// status decides about logins, its product's metadata about features and its quantity about
    /// how many employees there may be. Key and API address come from the same section.
    /// </summary>
    public class PaymentService
    {
        private readonly IConfiguration configuration;
        private readonly ISQL sql;

        public PaymentService(IConfiguration configuration, ISQL sql)
        {
            this.configuration = configuration;
            this.sql = sql;
        }

        private StripeClient Client => new(configuration.GetValue<string>("Standalone:Stripe:secretKey"), apiBase: configuration.GetValue<string>("Standalone:Stripe:apiBase"));

        public Subscription GetSubscription()
        {
            var options = new SubscriptionListOptions { Customer = configuration.GetValue<string>("Standalone:Stripe:customer"), Status = "all" };
            return new SubscriptionService(Client).List(options).First();
        }

        public Product getProductBySubscription()
        {
            return new ProductService(Client).Get(GetSubscription().Items.Data[0].Price.ProductId);
        }

        /// <summary>
        /// True while the active employees, without the one given (-1: none), are fewer than the
        /// licences of the subscription.
        /// </summary>
        public async Task<bool> canCreateNewEmployee(int employeeId)
        {
            var result = await sql.Select("select count(ID) as count from mitarbeiter where COALESCE(Art, 0) <> 255 and ID <> @id", new List<SqlParameter> { new SqlParameter("@id", employeeId) });
            return result.Success && Convert.ToInt64(result.Data.Rows[0]["count"]) < GetSubscription().Items.Data[0].Quantity;
        }
    }
}
