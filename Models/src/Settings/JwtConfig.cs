namespace Models.Settings
{
    /// <summary>
    /// Secret, issuer and token lifetimes of the JSON web tokens.
    /// </summary>
    public class JwtConfig
    {
        public string Secret { get; set; }
        public string Issuer { get; set; }
        public int AccessTokenExpiration { get; set; }
        public int RefreshTokenExpiration { get; set; }
    }
}
