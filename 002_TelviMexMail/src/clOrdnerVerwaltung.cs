using System.Collections.Generic;
using System.Data;
using TelviMex.Core;

namespace TelviMex.Mail
{
    /// <summary>
    /// Reads the folders of a mailbox (Emailordner) with their filter rows (Emailordner_Filter).
    /// </summary>
    public class clOrdnerVerwaltung
    {
        public cl_Mail_Postfach_Ordner[] GetFolders(cl_Mail_Postfach Postfach)
        {
            var ordner = new List<cl_Mail_Postfach_Ordner>();
            foreach (DataRow r in db.Ticket.SQLausführen("Select ID, Bezeichnung, Sort from Emailordner where Postfach=" + Postfach.ID + " order by Sort", false).Rows)
            {
                var o = new cl_Mail_Postfach_Ordner() { ID = GetSafe.ToInt(r["ID"]), Bezeichnung = GetSafe.ToStr(r["Bezeichnung"]), Sort = GetSafe.ToInt(r["Sort"]) };
                var filter = new List<cl_Mail_Postfach_Ordner_FilterAdressen>();
                foreach (DataRow f in db.Ticket.SQLausführen("Select ID, Absender, Betreff from Emailordner_Filter where EmailordnerID=" + o.ID, false).Rows)
                    filter.Add(new cl_Mail_Postfach_Ordner_FilterAdressen() { ID = GetSafe.ToInt(f["ID"]), Emailadresse = GetSafe.ToStr(f["Absender"]), Betreff = GetSafe.ToStr(f["Betreff"]) });
                o.E_Mail_Filter = filter.ToArray();
                ordner.Add(o);
            }
            return ordner.ToArray();
        }
    }
}
