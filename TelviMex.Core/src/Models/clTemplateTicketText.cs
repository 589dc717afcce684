using System;

namespace TelviMex.Core.Models
{
    /// <summary>
    /// One text entry of a sub-ticket.
    /// </summary>
    public class clTemplateTicketText
    {
        public DateTime Datum { get; set; }
        public string VonHeader { get; set; }
        public string HTMLText { get; set; }
        public string PlainText { get; set; }
        /// <summary>
        /// Mitarbeiter is the staff id; MitarbeiterOb carries the matching object and stays null
        /// until set.
        /// </summary>
        public int Mitarbeiter { get; set; }
        public clTemplateMitarbeiter MitarbeiterOb { get; set; }
        public int MailID { get; set; }
    }
}
