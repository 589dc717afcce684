using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using TelviMex.Core;

namespace TelviMex.Mail
{
    /// <summary>
    /// Reads the folders of a mailbox (Emailordner); the import reads their filters (Emailordner_Filter) itself.
    /// </summary>
    public class clOrdnerVerwaltung
    {
        public cl_Mail_Postfach_Ordner[] GetFolders(cl_Mail_Postfach Postfach)
        {
            var ordner = new List<cl_Mail_Postfach_Ordner>();
            foreach (DataRow r in db.Ticket.SQLausführen("Select ID, Bezeichnung, Sort from Emailordner where Postfach=@Postfach order by Sort", new SqlParameter("@Postfach", Postfach.ID)).Rows)
                ordner.Add(new cl_Mail_Postfach_Ordner() { ID = GetSafe.ToInt(r["ID"]), Bezeichnung = GetSafe.ToStr(r["Bezeichnung"]), Sort = GetSafe.ToInt(r["Sort"]) });
            return ordner.ToArray();
        }
    }
}
