namespace TelviMex.Core.Models
{
    /// <summary>
    /// The contact person of a sub-ticket.
    /// </summary>
    public class clTemplateAnsprechpartner
    {
        /// <summary>
        /// All three values must be given at construction; there is no parameterless constructor.
        /// </summary>
        public clTemplateAnsprechpartner(int id, string vorname, string name)
        {
            ID = id;
            Vorname = vorname;
            Name = name;
        }

        public int ID { get; set; }
        public string Vorname { get; set; }
        public string Name { get; set; }
    }
}
