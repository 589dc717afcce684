namespace TelviMex.Core.Models
{
    /// <summary>
    /// A sub-ticket (work step) with its staff, groups, texts and attachments.
    /// </summary>
    public class clTemplateUnterticket
    {
        public int ID { get; set; }
        public int Art { get; set; }
        public int Berechnen { get; set; }
        public int Adresse { get; set; }
        public int Ansprechpartner { get; set; }
        public int Kontaktart { get; set; }
        public string EmailEmpfaenger { get; set; }
        public string EmailCC { get; set; }
        public int[] Mitarbeiter { get; set; }
        public int[] Gruppen { get; set; }
        public clTemplateTicketText[] Texte { get; set; }
        public clTemplateTicketsAnhang[] Anhaenge { get; set; }
    }
}
