/*
 * Four unnumbered values, so Tags is 0 and CardView is 3.
 */
namespace Models
{
    public enum BoardTemplateUpdateFilter
    {
        Tags,
        Employees,
        StatusViewSelect,
        CardView
    }
}
