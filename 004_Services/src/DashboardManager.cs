namespace Services
{
    /// <summary>
    /// Rows and items of the dashboard and their numbers and graphs.
    /// </summary>
    public class DashboardManager
    {
    }
}
