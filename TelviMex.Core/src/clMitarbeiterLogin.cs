using System;
using System.Data.SqlClient;
using System.Linq;
using TelviMex.Basic;
using TelviMex.Core.Models;

namespace TelviMex.Core
{
    public class clMitarbeiterLogin
    {
        /// <summary>
        /// Hier wird die Anmeldung des Mitarbeiters per Benutzername und Passwort durchgeführt.
        /// In der return wird ein gefülltes clTemplateMitarbeiter mit dem Anmeldestatus zurückgegeben.
        /// </summary>
        /// <param name="Anmeldename"></param>
        /// <param name="Passwort"></param>
        /// <returns></returns>
        public clTemplateMitarbeiter Anmelden(string Anmeldename, string Passwort)
        {
            clTemplateMitarbeiter MA = new clTemplateMitarbeiter();
            
            // An empty name or password skips the query and returns an empty template.
            if (!String.IsNullOrEmpty(Anmeldename) & !String.IsNullOrEmpty(Passwort))
            {
                ///Proof ob Anmeldename existiert
                System.Data.DataTable daten = db.Ticket.SQLausführen("select ID,ID as MitarbeiterID,Vorname,Name,Passwort from mitarbeiter where Anmeldename=@Anmeldename", new SqlParameter("@Anmeldename", Anmeldename));

                // With duplicate login names only the first row counts.
                if (daten.Rows.Count > 0)
                {
                    if (daten.Rows[0]["Passwort"] != DBNull.Value)
                    {
                        // The employee data is filled before the password check, so a failed login
                        // still returns the record, just without AnmeldungErfolgreich set.
                        MA = new clTemplateMitarbeiter(daten.Rows[0]);
                        string pw = daten.Rows[0]["Passwort"].ToString();

                        // A stored value starting with "~X" is compared as "~X" plus the
                        // uppercased MD5 hash of "USERPW" and the password; any other value is
                        // compared as plain text.
                        if (pw.StartsWith("~X")) // Absichern, viele Clients haben noch nicht als Default den MD5 Hash genutzt.
                        {
                            if (("~X" + clMD5.GetMd5Hash("USERPW" + Passwort).ToUpper() ?? "") == (pw ?? ""))
                            {
                                MA.AnmeldungErfolgreich = true;
                            }
                        }
                        else
                        {
                            if ((pw ?? "") == (Passwort ?? ""))
                            {
                                MA.AnmeldungErfolgreich = true;
                            }
                        }
                    }
                }           
            }
            return MA;
        }
    }
}
