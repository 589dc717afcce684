/*
 * Seven codes numbered 1 to 7; the TICKET_NUMBER and TIME names match DashboardSQLQueries
 * properties.
 */
namespace Models.Dashboard
{
    public enum DashboardItemFunctionType
    {
        TICKET_NUMBER_OPEN = 1,
        TICKET_NUMBER_CLOSED = 2,
        TICKET_NUMBER_WAITING = 3,
        TICKET_NUMBER_EDITING = 4,
        TICKET_GRAPH_EDITING = 5,
        TIME_NUMBER_EMPLOYEE = 6,
        TIME_GRAPH_EMPLOYEE = 7
    }
}
