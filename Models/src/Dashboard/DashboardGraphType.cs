/*
 * Numbered from 1, so a zero value is neither LINES nor BARS.
 */
namespace Models.Dashboard
{
    public enum DashboardGraphType
    {
        LINES = 1,
        BARS = 2
    }
}
