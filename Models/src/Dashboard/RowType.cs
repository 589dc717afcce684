/*
 * Four layouts numbered 1 to 4; a zero value matches none of them.
 */
namespace Models.Dashboard
{
    public enum RowType
    {

        ROW = 1,
        FULL = 2,
        LEFT_TWO = 3,
        RIGHT_TWO = 4,
    }
}
