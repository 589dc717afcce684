using System;

namespace Models
{
    /// <summary>
    /// A text entry of a workstep (table TicketTexteHTML). art is the kind of entry, from the
    /// sender (Type: kind of sender, Description: name); a mail keeps UserText as its sender.
    /// </summary>
    public class WorkstepContent
    {
        public int id { get; set; }
        public DateTime date { get; set; }
        public int taskId { get; set; }
        public string HtmlText { get; set; }
        public string plainText { get; set; }
        public int ticketId { get; set; }
        public int workstepId { get; set; }
        public Art art { get; set; }
        public Art from { get; set; }
        public bool IsMail { get; set; }
        public string UserText { get; set; }
    }
}
