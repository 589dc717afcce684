using System;

namespace TelviMex.Core.Models
{
    /// <summary>
    /// A ticket with its sub-tickets, as saved by clTicketSpeichern.
    /// </summary>
    public class clTemplateTicket
    {
        public int ID { get; set; }
        public DateTime Datum { get; set; }
        public int AdresseID { get; set; }
        public int LetzterBearbeiter { get; set; }
        public string Bezeichnung { get; set; }
        public clTemplateUnterticket[] Unterticket { get; set; }
    }
}
