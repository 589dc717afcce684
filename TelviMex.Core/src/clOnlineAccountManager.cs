/*
 * Manages online login accounts in the OnlineAccounts table: checking a login, reading the account
 * of an address, creating or updating one and setting its password. Passwords are compared and
 * stored as clMD5.GetMd5Hash values, so LoginAdresse and ChangePasswort have to use the same hash.
 * UserSpeichern checks the name against employees and other accounts before writing and stores a
 * zero address or contact ID as NULL.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;


using TelviMex.Basic;

namespace TelviMex.Core
{
    public class clOnlineAccountManager
    {
        public static bool? WebsiteFreigeschaltet = null;

        public clOnlineAnmeldungResult LoginAdresse(string Username, string passwort)
        {
            var r = new clOnlineAnmeldungResult();
            var pw = clMD5.GetMd5Hash(passwort);
            // Only an active row whose name and hashed password both match counts; with no match
            // every other field of the result keeps its default.
            var dt = db.Ticket.SQLausführen("Select * from OnlineAccounts where Anmeldename=@Anmeldename and Passwort=@Passwort and Aktiv=1", new SqlParameter() { ParameterName = "Anmeldename", Value = Username }, new SqlParameter() { ParameterName = "Passwort", Value = pw });
            if (dt.Rows.Count == 0)
                r.Erfolgreich = false;
            else
            {
                r.Erfolgreich = true;
                r.PasswortNeu = GetSafe.ToBool(dt.Rows[0]["NeuEingeben"]);
                r.AdressID = GetSafe.ToInt(dt.Rows[0]["AdresseID"]);
                r.ID = GetSafe.ToInt(dt.Rows[0]["ID"]);
                r.Anmeldename = Username;
                r.Aktiv = true;
            }
            return r;
        }

        public clOnlineAnmeldungResult GetLoginFromAdress(int AdresseID)
        {
            var r = new clOnlineAnmeldungResult();
            // Only the first account of the address is read; with none, the result keeps ID 0, and
            // Erfolgreich is never set here.
            var dt = db.Ticket.SQLausführen("Select * from OnlineAccounts where AdresseID=" + AdresseID, false);
            if(dt.Rows.Count > 0)
            {
                var row = dt.Rows[0];
                r.ID = GetSafe.ToInt(row["ID"]);
                r.Aktiv = GetSafe.ToBool(row["Aktiv"]);
                r.AdressID = GetSafe.ToInt(row["AdresseID"]);
                r.Anmeldename = GetSafe.ToStr(row["Anmeldename"]);
                r.Passwort = GetSafe.ToStr(row["Passwort"]);
            }
            return r;
        }

        /// <summary>
        /// Hier können Neue gespeichert werden aber auch updaten
        /// Bsp.: vor der Speicherung einfach die ID=0 für Neue Anlage sonst die Org.ID
        /// </summary>
        /// <param name="AdressID"></param>
        /// <param name="APID"></param>
        /// <param name="ID"></param>
        /// <param name="Aktiv"></param>
        /// <param name="UserName"></param>
        /// <param name="NeuFragen"></param>
        /// <returns></returns>
        public int UserSpeichern(int AdressID, int APID, int ID, bool Aktiv, string UserName, bool NeuFragen)
        {
            string sql;
            // ID 0 selects an insert and anything else an update of that row; the password is not
            // touched either way and is set through ChangePasswort.
            if (ID == 0)
                sql = "Insert Into OnlineAccounts (AdresseID,AnsprechpartnerID,Anmeldename,NeuEingeben,Aktiv) VALUES(@AdresseID,@AnsprechpartnerID,@Anmeldename,@NeuEingeben,@Aktiv)";
            else
                sql = "Update OnlineAccounts set AdresseID=@AdresseID,AnsprechpartnerID=@AnsprechpartnerID,Anmeldename=@Anmeldename,NeuEingeben=@NeuEingeben, Aktiv=@Aktiv where ID=" + ID;

            // The name check runs before any write; a clash is logged and 0 is returned, the same
            // value an insert yields when no row comes back.
            if (!UserNameOk(UserName, ID))
            {
                SYRINEXLog.Write("Username bereits vorhanden!", this);
                return 0;
            }


            List<SqlParameter> pa = new List<SqlParameter>();
            // AdressID 0 is stored as NULL, while 42 is stored as 42.
            pa.Add(new SqlParameter() { ParameterName = "AdresseID", Value = NullToDBNull(AdressID) });
            pa.Add(new SqlParameter() { ParameterName = "AnsprechpartnerID", Value = NullToDBNull(APID) });
            pa.Add(new SqlParameter() { ParameterName = "Aktiv", Value = Aktiv });
            pa.Add(new SqlParameter() { ParameterName = "Anmeldename", Value = UserName.Trim() });
            pa.Add(new SqlParameter() { ParameterName = "NeuEingeben", Value = NeuFragen });
            var dt = db.Ticket.SQLausführen(sql, pa.ToArray());
            // After an insert the first cell of the first returned row is taken as the new ID;
            // with no rows ID stays 0.
            if (ID == 0)
            {
                //hier ist die Neue ID zurückgegeben worden...
                if (dt.Rows.Count > 0)
                    ID = Conversions.ToInteger(dt.AsEnumerable().ElementAtOrDefault(0)[0]); // Wird als Insert ausgeführt
            }
            return ID;
        }

        private bool UserNameOk(string UserName, int OrgID)
        {
            
            // A name used by an employee is rejected whatever the account ID, and the name is
            // compared after trimming, just as it is stored.
            var dt = db.Ticket.SQLausführen("Select * from mitarbeiter where Anmeldename=@Anmeldename", new SqlParameter() { ParameterName = "Anmeldename", Value = UserName.Trim() });
            if (dt.Rows.Count > 0)
                return false; // Wenn Username bei den Mitarbeiter vorhanden ist - auszu!

            // Excluding OrgID lets an account keep its own name on update; for a new account OrgID
            // 0 checks every row.
            dt = db.Ticket.SQLausführen("Select * from OnlineAccounts where Anmeldename=@Anmeldename and ID<>" + OrgID, new SqlParameter() { ParameterName = "Anmeldename", Value = UserName.Trim() });
            if (dt.Rows.Count > 0)
                return false;

            return true;
        }

        public void ChangePasswort(int ID, string Passwort, bool PasswortNeu)
        {
            // Hashed the same way as in LoginAdresse, so the account then logs in with the plain
            // text given here.
            var pw = clMD5.GetMd5Hash(Passwort);
            db.Ticket.SQLausführen("Update OnlineAccounts Set Passwort=@Passwort,NeuEingeben=@NeuEingeben Where ID=" + ID,
                new SqlParameter() { ParameterName = "Passwort", Value = pw },
                new SqlParameter() { ParameterName = "NeuEingeben", Value = PasswortNeu });
        }

        private Object NullToDBNull(int Value)
        {
            if (Value == 0)
                return System.DBNull.Value;
            else
                return Value;
        }
    }


    /// <summary>
    /// Plain result holder; Erfolgreich is set only by LoginAdresse, and Passwort only by
    /// GetLoginFromAdress, where it holds the stored hash.
    /// </summary>
    public class clOnlineAnmeldungResult
    {
        public int ID;
        public bool Erfolgreich;
        public bool PasswortNeu;
        public int AdressID;

        public bool Aktiv;
        public string Anmeldename;
        public string Passwort;
    }

}
