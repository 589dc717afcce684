namespace Models.Payment
{
    /// <summary>
    /// A Stripe price asked for by PriceId; UnitAmount (in cents) and Currency are filled in.
    /// </summary>
    public class PriceResult
    {
        public string PriceId { get; set; }
        public long? UnitAmount { get; set; }
        public string Currency { get; set; }
    }
}
