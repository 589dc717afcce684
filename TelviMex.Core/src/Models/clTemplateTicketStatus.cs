using System;

namespace TelviMex.Core.Models
{
    /// <summary>
    /// A ticket state; the two durations are stored as whole minutes and are unset when NULL.
    /// </summary>
    public class clTemplateTicketStatus
    {
        public int ID { get; set; }
        public string Bezeichnung { get; set; }
        public int Status { get; set; }
        public int Sort { get; set; }
        public TimeSpan? AutomatischAbschliessen { get; set; }
        public TimeSpan? Reaktionszeit { get; set; }
    }
}
