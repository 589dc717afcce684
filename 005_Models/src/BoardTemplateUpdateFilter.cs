namespace Models
{
    /// <summary>
    /// Selects which part of a board template an update touches. Members have the implicit values 0
    /// to 3.
    /// </summary>
    public enum BoardTemplateUpdateFilter
    {
        TAGS,
        EMPLOYEES,
        STATUS_VIEW_SELECT,
        CARD_VIEW_SELECT
    }
}
