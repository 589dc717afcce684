using System;

namespace Models.Payment
{
    /// <summary>
    /// A Stripe invoice of the subscription's customer; Total in cents.
    /// </summary>
    public class StripeInvoice
    {
        public string Number { get; set; }
        public DateTime Created { get; set; }
        public long Total { get; set; }
        public string Currency { get; set; }
        public string Status { get; set; }
    }
}
