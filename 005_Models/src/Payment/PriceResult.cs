namespace Models.Payment
{
    /// <summary>
    /// A Stripe price of the subscription's product.
    /// </summary>
    public class PriceResult
    {
    }
}
