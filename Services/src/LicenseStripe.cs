/*
 * Grants licences from the state of a payment subscription rather than per-user bookings. AddUser
 * maps the subscription status from PaymentService to a failure message for each blocked state.
 * isFeatureActive reads feature switches from the subscribed product's metadata, and
 * releaseLicense has nothing to free.
 */
using System;
using Microsoft.Extensions.Configuration;
using Models.Response;
using Models.Interfaces;

namespace Services
{
    public class LicenseStripe : LicenseBase, ILicense
    {
        public new IConfiguration Configuration { get; }
        public new ISQL Sql { get; }
        public new Helper Helper { get; }
        public PaymentService Payment { get; }

        public LicenseStripe(IConfiguration configuration, ISQL sql, Helper helper, PaymentService payment) : base(configuration, sql, helper)
        {
            Configuration = configuration;
            Sql = sql;
            Helper = helper;
            Payment = payment;
        }

        /// <summary>
        /// The result depends only on the subscription, not on userId or userName. Six statuses are
        /// refused, with past_due and unpaid sharing one message; any other status string is
        /// accepted.
        /// </summary>
        public QueryResponse<object> AddUser(int userId, string userName)
        {
            var subscription = Payment.GetSubscription();

            switch (subscription.Status)
            {
                case "past_due":
                    return new QueryResponse<object>(false, "Ihr Lizenz ist leider auf Grund einer überfälligen Zahlung abgelaufen. Bitte gehen Sie ins Kundenportal oder wenden Sie sich an den Support."); 
                case "incomplete_expired":
                    return new QueryResponse<object>(false, "Keine Lizenz. Das Abo wurde in den letzten 24 Stunden nicht bezahlt. Bitte gehen Sie ins Kundenportal oder wenden Sie sich an den Support."); 
                case "unpaid":
                    return new QueryResponse<object>(false, "Ihr Lizenz ist leider auf Grund einer überfälligen Zahlung abgelaufen. Bitte gehen Sie ins Kundenportal oder wenden Sie sich an den Support."); 
                case "paused":
                    return new QueryResponse<object>(false, "Ihre Lizenz ist zur Zeit Pausiert. Bitte gehen Sie ins Kundenportal oder wenden Sie sich an den Support um diese wieder zu aktivieren."); 
                case "canceled":
                    return new QueryResponse<object>(false, "Ihre Lizenz ist leider abgelaufen. Bitte gehen Sie ins Kundenportal oder wenden Sie sich an den Support um diese wieder zu aktivieren."); 
                case "incomplete":
                    return new QueryResponse<object>(false, "Ihr Zahlungsmethode is leider nicht Vollständig. Bitte gehen Sie ins Kundenportal oder wenden Sie sich an den Support um diese wieder zu aktivieren."); 
                default:
                    return new QueryResponse<object>(true); //ISVALID      
            }    
        }

        public bool isFeatureActive(Features feature)
        {
            var productFeatures = Payment.getProductBySubscription().Metadata;
            // The key is the enum member's name, whereas License uses the member's position.
            productFeatures.TryGetValue(Enum.GetName(typeof(Features), feature), out var featureValue);

            // A missing key leaves featureValue null and gives false; only the text true in any
            // letter case counts as on, so True passes but yes or 1 do not.
            return !String.IsNullOrEmpty(featureValue) && featureValue.ToLower() == "true" ? true : false;  
        }

        /// <summary>
        /// Always succeeds, so removeDeviceFromDbByUid never fails at the release step under this
        /// licence type.
        /// </summary>
        public override bool releaseLicense(int userId, string userName)
        {
            return true;
        }
    }
}
