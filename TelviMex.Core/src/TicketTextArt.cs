namespace TelviMex.Core
{
    /// <summary>
    /// Art column of TicketTexteHTML: 1 normal text, 4 internal note.
    /// </summary>
    public enum TicketTextArt
    {
        Normal = 1,
        Intern = 4
    }
}
