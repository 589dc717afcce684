namespace TelviMex.Core.Models
{
    /// <summary>
    /// An attachment of a sub-ticket; Data is written to the attachment folder when set.
    /// </summary>
    public class clTemplateTicketsAnhang
    {
        public byte[] Data { get; set; }
        public string Identifikation { get; set; }
        public string Bezeichnung { get; set; }
        public int Mail { get; set; }
        public bool AnhangInMail { get; set; }
    }
}
