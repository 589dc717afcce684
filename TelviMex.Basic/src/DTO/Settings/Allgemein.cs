namespace TelviMex.Basic.DTO.Settings
{
    /// <summary>
    /// General settings group, holding TicketNr as text and the ParlamentMOD flag.
    /// </summary>
    public class Allgemein
    {
        public string TicketNr { get; set; }
        public bool ParlamentMOD { get; set; }
    }
}
