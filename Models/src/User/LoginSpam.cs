namespace Models.User
{
    /// <summary>
    /// A failed login attempt.
    /// </summary>
    public class LoginSpam
    {
    }
}
