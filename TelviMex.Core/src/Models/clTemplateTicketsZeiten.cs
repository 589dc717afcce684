using System;

namespace TelviMex.Core.Models
{
    /// <summary>
    /// One time entry (ticket_zeiten) with its staff member and billing interval in minutes.
    /// </summary>
    public class clTemplateTicketsZeiten
    {
        /// <summary>
        /// The value of ticket_zeiten.Berechnet; the server leaves entries with 2 out of its time sums.
        /// </summary>
        public enum ZeitZuBerechnen
        {
        }

        public int ID { get; set; }
        public int TicketID { get; set; }
        public int TicketsID { get; set; }
        public int TelLogID { get; set; }
        public DateTime Start { get; set; }
        public DateTime Ende { get; set; }
        public int Intervall { get; set; }
        public double IntervallArt { get; set; }
        public ZeitZuBerechnen Berechnen { get; set; }
        public clTemplateMitarbeiter Mitarbeiter { get; set; }
        public int Adresse { get; set; }
        public int Art { get; set; }
        public string Notiz { get; set; }
    }
}
