using System;

namespace TelviMex.Core.Models
{
    /// <summary>
    /// A sub-ticket (work step) with its staff, groups, times, texts, activities and attachments.
    /// </summary>
    public class clTemplateUnterticket
    {
        public int ID { get; set; }
        public int Nummer { get; set; }
        public string Bezeichnung { get; set; }
        public int Status { get; set; }
        public int Art { get; set; }
        public string ArtBezeichnung { get; set; }
        /// <summary>
        /// Berechnen and BerechnenProzent are plain ints with no range check here.
        /// </summary>
        public int Berechnen { get; set; }
        public int BerechnenProzent { get; set; }
        public int Adresse { get; set; }
        /// <summary>
        /// Ansprechpartner is the id; AnsprechpartnerFull carries the object and stays null until
        /// set.
        /// </summary>
        public int Ansprechpartner { get; set; }
        public clTemplateAnsprechpartner AnsprechpartnerFull { get; set; }
        public int Kontaktart { get; set; }
        public string KontaktartBezeichnung { get; set; }
        public DateTime LastUpdate { get; set; }
        public DateTime Termin { get; set; }
        public string EmailEmpfaenger { get; set; }
        public string EmailCC { get; set; }
        /// <summary>
        /// The arrays are null until assigned; this class creates none of them.
        /// </summary>
        public int[] Mitarbeiter { get; set; }
        public int[] Gruppen { get; set; }
        public clTemplateTicketsZeiten[] Zeiten { get; set; }
        public clTemplateTicketText[] Texte { get; set; }
        public clTemplateTaetigkeiten[] Taetigkeiten { get; set; }
        public clTemplateTicketsAnhang[] Anhaenge { get; set; }
    }
}
