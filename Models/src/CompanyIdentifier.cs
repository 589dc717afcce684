namespace Models
{
    /// <summary>
    /// Identifier of the company, derived from the licence key.
    /// </summary>
    public class CompanyIdentifier
    {
        public string companyIdentifier { get; set; }
    }
}
