namespace Models.Swagger
{
    /// <summary>
    /// Data of a successful login.
    /// </summary>
    public class LoginResponse
    {
        public string token { get; set; }
        public string refreshToken { get; set; }
    }
}
