namespace TelviMex.Core.Models
{
    /// <summary>
    /// The company record of the Mandant table.
    /// </summary>
    public class clTemplateMandant
    {
        /// <summary>
        /// All fields are plain strings, PLZ included, so leading zeros are kept.
        /// </summary>
        public string Firma { get; set; }
        public string Strasse { get; set; }
        public string PLZ { get; set; }
        public string Ort { get; set; }
        public string Land { get; set; }
        public string Bild { get; set; }
        public string Telefon { get; set; }
        public string Email { get; set; }
        public string URL { get; set; }
    }
}
