namespace TelviMex.Core.Models
{
    /// <summary>
    /// An activity (task) of a sub-ticket with its time entries.
    /// </summary>
    public class clTemplateTaetigkeiten
    {
        public string Bezeichnung { get; set; }
        public bool Abgeschlossen { get; set; }
        public int Sort { get; set; }
        public clTemplateTicketsZeiten[] Zeiten { get; set; }
    }
}
