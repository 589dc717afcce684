using System;

namespace Models.Payment
{
    /// <summary>
    /// A Stripe invoice of the subscription; Total in cents, InvoicePdf the download link.
    /// </summary>
    public class StripeInvoice
    {
        public string Number { get; set; }
        public DateTime Created { get; set; }
        public long Total { get; set; }
        public string Currency { get; set; }
        public string Status { get; set; }
        public string InvoicePdf { get; set; }
    }
}
