namespace Models.Payment
{
    /// <summary>
    /// A Stripe invoice of the subscription.
    /// </summary>
    public class StripeInvoice
    {
    }
}
