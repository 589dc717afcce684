using System;

namespace TelviMex.Core.Models
{
    /// <summary>
    /// A ticket with its sub-tickets, as loaded by clTicketLaden and saved by clTicketSpeichern.
    /// </summary>
    public class clTemplateTicket
    {
        public int ID { get; set; }
        public int Status { get; set; }
        public string TicketNr { get; set; }
        public string Prioritaet { get; set; }
        public bool Abgeschlossen { get; set; }
        public DateTime Datum { get; set; }
        public int AdresseID { get; set; }
        public clTemplateAdresse Adresse { get; set; }
        public int LetzterBearbeiter { get; set; }
        public string Bezeichnung { get; set; }
        public clTemplateUnterticket[] Unterticket { get; set; }
    }
}
