/*
 * Holds the signing secret, issuer and expiration settings for tokens.
 */
namespace Services
{
    public class JWT
    {
        public string Secret { get; set; }
        public string Issuer { get; set; }
        public int AccessTokenExpiration { get; set; }
        public int RefreshTokenExpiration { get; set; }
    }
}
