/*
 * Numbered from 1, so a zero value is neither NUMBER nor GRAPH.
 */
namespace Models.Dashboard
{
    public enum DashboardItemType
    {
        NUMBER = 1,
        GRAPH = 2
    }
}
