namespace Models.User
{
    /// <summary>
    /// Credentials of a login, also used to set a new password.
    /// </summary>
    public class LoginRequest
    {
        public string username { get; set; }
        public string password { get; set; }
        public string deviceDescription { get; set; }
    }
}
