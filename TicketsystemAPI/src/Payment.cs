/*
 * Offers subscription and billing operations under api/Payment for the employee role, each passed
 * on to PaymentService. Prices, plan changes and invoices come back as QueryResponse objects
 * converted with handleQueryResponse, while the subscription is returned directly with Ok. The two
 * PUT endpoints check their input first and answer with a view error before PaymentService is
 * called.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Models.Payment;
using Models.Response;
using Models.Swagger;
using Services;
using Swashbuckle.AspNetCore.Annotations;
using System.Threading.Tasks;

namespace TicketsystemAPI.Controllers
{
    [ApiVersion("1.0")]
    [Route("api/[controller]")]
    [ApiController]
    [Authorize(Roles = "employee")]
    public class Payment : ControllerBase
    {
        public PaymentService PaymentSrv { get; }
        public Payment(PaymentService payment)
        {
            PaymentSrv = payment;
        }

        /// <summary>
        /// Gibt die Preise anhand der PriceIds zurück
        /// </summary>
        /// <returns>Prices</returns>
        [SwaggerOperation(Summary = "Gibt die Preise anhand der PriceIds zurück", Tags = new[] { "Stripe" })]
        [SwaggerResponse(200, "Preise", typeof(SwaggerDataResponse<object>))]
        [Route("prices")]
        [HttpPost]
        public async Task<IActionResult> getPrices([FromBody] PriceResult[] prices)
        {
            // Request and response both use the PriceResult type; an empty array is not rejected
            // here.
            QueryResponse<PriceResult[]> result = await PaymentSrv.GetPrices(prices);
            return result.handleQueryResponse();
        }

        /// <summary>
        /// Gibt die Subscription zurück
        /// </summary>
        /// <returns>Subscription</returns>
        [SwaggerOperation(Summary = "Gibt die Subscription zurück", Tags = new[] { "Stripe" })]
        [SwaggerResponse(200, "Die Subscription", typeof(SwaggerDataResponse<object>))]
        [Route("subscription")]
        [HttpGet]
        public IActionResult getSubscription()
        {
            // Unlike the other actions, the service result is wrapped in Ok rather than handled by
            // handleQueryResponse, so it is always sent with status 200.
            return Ok(PaymentSrv.GetSubscription());
        }

        /// <summary>
        /// Updatet die Anzahl der Lizenzen
        /// </summary>
        /// <returns>_</returns>
        [SwaggerOperation(Summary = "Updatet die Anzahl der Lizenzen", Tags = new[] { "Stripe" })]
        [SwaggerResponse(200, "", typeof(SwaggerDataResponse<object>))]
        [Route("subscription/amount")]
        [HttpPut]
        public async Task<IActionResult> updateAmount([FromBody] SubscriptionChange<int> request)
        {
            // Zero or negative license counts are rejected: Data = 0 yields the view error, while
            // Data = 1 goes on to ChangeAmount.
            if (request.Data <= 0)
            {
                return new QueryResponse<object>(false, ResponseType.viewError, "Falsche Angabe der Anzahl.").handleQueryResponse();
            }

            QueryResponse<object> result = await PaymentSrv.ChangeAmount(request);

            return result.handleQueryResponse();
        }

        /// <summary>
        /// Ändert das Modell des Benutzers
        /// </summary>
        /// <returns>_</returns>
        [SwaggerOperation(Summary = "Ändert das Modell des Benutzers", Tags = new[] { "Stripe" })]
        [SwaggerResponse(200, "", typeof(SwaggerDataResponse<object>))]
        [Route("subscription/modell")]
        [HttpPut]
        public async Task<IActionResult> updateModell([FromBody] SubscriptionChange<string> request)
        {
            // Null and empty model names are both rejected; any other string, even one of spaces,
            // is passed on to ChangeModell.
            if (string.IsNullOrEmpty(request.Data))
            {
                return new QueryResponse<object>(false, ResponseType.viewError, "Falsche Angabe des Modells.").handleQueryResponse();
            }

            QueryResponse<object> result = await PaymentSrv.ChangeModell(request);

            return result.handleQueryResponse();
        }

        /// <summary>
        /// Gibt alle Rechnungen zurück
        /// </summary>
        /// <returns>Invoices</returns>
        [SwaggerOperation(Summary = "Gibt alle Rechnungen zurück", Tags = new[] { "Stripe" })]
        [SwaggerResponse(200, "Rechnungen", typeof(SwaggerDataResponse<object>))]
        [Route("invoices")]
        [HttpGet]
        public async Task<IActionResult> getInvoices()
        {
            // No filter is sent, so PaymentService alone determines which invoices are returned.
            QueryResponse<StripeInvoice[]> result = await PaymentSrv.GetInvoices();
            return result.handleQueryResponse();
        }
    }
}
