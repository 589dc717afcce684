using System.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Models.Interfaces;
using Models.Payment;
using Models.Response;
using Models.Swagger;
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

        private string Customer => configuration.GetValue<string>("Standalone:Stripe:customer");

        private StripeClient Client => new(configuration.GetValue<string>("Standalone:Stripe:secretKey"), apiBase: configuration.GetValue<string>("Standalone:Stripe:apiBase"));

        public Subscription GetSubscription()
        {
            var options = new SubscriptionListOptions { Customer = Customer, Status = "all" };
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

        /// <summary>
        /// Fills amount (in cents) and currency of each price asked for by its PriceId.
        /// </summary>
        public async Task<QueryResponse<PriceResult[]>> GetPrices(PriceResult[] prices)
        {
            try
            {
                var priceService = new PriceService(Client);
                foreach (var price in prices)
                {
                    var stripePrice = await priceService.GetAsync(price.PriceId);
                    price.UnitAmount = stripePrice.UnitAmount;
                    price.Currency = stripePrice.Currency;
                }
                return new QueryResponse<PriceResult[]>(true, prices);
            }
            catch (StripeException e)
            {
                return new QueryResponse<PriceResult[]>(false, ResponseType.BadRequest, e.Message);
            }
        }

        /// <summary>
        /// Sets the number of licences: the quantity of the subscription's item.
        /// </summary>
        public Task<QueryResponse<object>> ChangeAmount(SubscriptionChange<int> change)
        {
            return UpdateSubscriptionItem(new SubscriptionItemOptions { Quantity = change.Data });
        }

        /// <summary>
        /// Sets the model: the price (PriceId) of the subscription's item; the licences stay.
        /// </summary>
        public Task<QueryResponse<object>> ChangeModell(SubscriptionChange<string> change)
        {
            return UpdateSubscriptionItem(new SubscriptionItemOptions { Price = change.Data });
        }

        private async Task<QueryResponse<object>> UpdateSubscriptionItem(SubscriptionItemOptions item)
        {
            try
            {
                var subscription = GetSubscription();
                item.Id = subscription.Items.Data[0].Id;
                await new SubscriptionService(Client).UpdateAsync(subscription.Id, new SubscriptionUpdateOptions { Items = new List<SubscriptionItemOptions> { item } });
                return new QueryResponse<object>(true);
            }
            catch (StripeException e)
            {
                return new QueryResponse<object>(false, ResponseType.BadRequest, e.Message);
            }
        }

        /// <summary>
        /// All invoices of the customer, newest first.
        /// </summary>
        public async Task<QueryResponse<StripeInvoice[]>> GetInvoices()
        {
            try
            {
                var invoices = new List<StripeInvoice>();
                await foreach (var invoice in new InvoiceService(Client).ListAutoPagingAsync(new InvoiceListOptions { Customer = Customer }))
                {
                    invoices.Add(new StripeInvoice { Number = invoice.Number, Created = invoice.Created, Total = invoice.Total, Currency = invoice.Currency, Status = invoice.Status });
                }
                return new QueryResponse<StripeInvoice[]>(true, invoices.ToArray());
            }
            catch (StripeException e)
            {
                return new QueryResponse<StripeInvoice[]>(false, ResponseType.BadRequest, e.Message);
            }
        }
    }
}
