using System;

namespace TelviMex.Core.Models.Ticketberichte
{
    /// <summary>
    /// The time report of one address for a period.
    /// </summary>
    public class clTemplateTicketbericht
    {
        public string Datum { get; set; }
        public DateTime DatumVon { get; set; }
        public DateTime DatumBis { get; set; }
        public clTemplateAdresse Adresse { get; set; }
        public clTemplateTicketberichtZeiten[] Zeiten { get; set; }
    }
}
