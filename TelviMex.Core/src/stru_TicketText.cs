using System;

namespace TelviMex.Core
{
    /// <summary>
    /// One row of TicketTexteHTML as written by cl_TicketTexteDatenbank.
    /// </summary>
    public struct stru_TicketText
    {
        public int ID { get; set; }
        public int TicketID { get; set; }
        public int TicketsID { get; set; }
        public int Mitarbeiter { get; set; }
        public DateTime Datum { get; set; }
        public string PlainText { get; set; }
        public string HTMLText { get; set; }
        public int VonAdresse { get; set; }
        public string Von_Header { get; set; }
        public int Taetigkeit { get; set; }
        public TicketTextArt Art { get; set; }
        public int Uebernommen { get; set; }
        public int AnhangID { get; set; }
        public bool Mail { get; set; }
        public int MailID { get; set; }
    }
}
