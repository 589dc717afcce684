using System.Data;

namespace TelviMex.Core.Models
{
    /// <summary>
    /// A staff member as joined into texts and times, and the result of clMitarbeiterLogin.
    /// </summary>
    public class clTemplateMitarbeiter
    {
        public clTemplateMitarbeiter()
        {
        }

        /// <summary>
        /// Reads the columns MitarbeiterID, Vorname and Name of the row.
        /// </summary>
        public clTemplateMitarbeiter(DataRow row)
        {
            ID = GetSafe.ToInt(row["MitarbeiterID"]);
            Vorname = GetSafe.ToStr(row["Vorname"]);
            Name = GetSafe.ToStr(row["Name"]);
        }

        public int ID { get; set; }
        public string Vorname { get; set; }
        public string Name { get; set; }
        public bool AnmeldungErfolgreich { get; set; }
    }
}
