/*
 * Keeps the Blacklist table of blocked mail senders, whose rows match by a sender text in
 * absender, by a link to an address record in AdresseID, or both. GetList reads the rows for
 * display, while AddAdressToBlocklist, UpdateBlocklist and the two Remove methods change them.
 * IsBlocked checks an incoming sender against the table. Every method talks to the database
 * directly through Ticket.SQLausführen, so the class holds no state and its methods can be called
 * in any order.
 */
using TelviMex.Basic.Daten;
using static TelviMex.Core.db;
using Limilabs.Mail.Headers;
using Microsoft.VisualBasic.CompilerServices;

using System.Data;
using System.Data.SqlClient;

namespace TelviMex.Mail
{
    public class BlocklistManager
    {

        /// <summary>
        /// Builds one entry per row of a UNION ALL. The first part returns every blocklist row; it
        /// is a left join, so rows without an address stay. The second part adds one row per
        /// contact person with a non-empty email for each linked address, and these rows reuse the
        /// blocklist ID. Both parts leave out addresses with Art 255, and a missing Art counts as
        /// 0, so such addresses stay in.
        /// </summary>
        public clBlocklist[] GetList()
        {
            DataTable dt = Ticket.SQLausführen("SELECT b.ID,b.Absender,b.comment,b.AdresseID,ad.Nummer,ad.Suchbegriff FROM Blacklist b left join adressen ad on b.AdresseID=ad.ID Where COALESCE(ad.Art,0) <> 255 UNION ALL Select b.ID, ap.EMail as Absender, b.comment , b.AdresseID, ad.Nummer, ap.EMail as Suchbegriff  from ansprechpartner ap Inner Join adressen ad on ap.adresse =ad.ID Inner Join Blacklist b on b.AdresseID =ad.ID where COALESCE(ad.Art,0) <> 255 And COALESCE(ap.EMail,'') <> ''", false);
            clBlocklist[] list = new clBlocklist[dt.Rows.Count];
            for (var i = 0; i <= dt.Rows.Count - 1; i++)
            {
                list[i] = new clBlocklist();
                list[i].ID = Conversions.ToInteger(dt.Rows[i]["id"]);
                list[i].Absender = GetSafe.Str(dt.Rows[i]["absender"]);
                list[i].Comment = GetSafe.Str(dt.Rows[i]["comment"]);
                list[i].AdressID = GetSafe.Int(dt.Rows[i]["AdresseID"]);
                // For linked entries the shown sender becomes "Adresse: " plus Suchbegriff. In
                // contact rows Suchbegriff is the contact's email, so an address with two contacts
                // yields three lines that all carry the same ID.
                if(list[i].AdressID > 0)
                {
                    list[i].Absender = "Adresse: " + GetSafe.Str(dt.Rows[i]["Suchbegriff"]);
                }
            }

            return list;
        }
        /// <summary>
        /// Inserts a row only when none exists for this address, so repeated calls still leave a
        /// single row.
        /// </summary>
        public void AddAdressToBlocklist(int adressID)
        {
            var dt = Ticket.SQLausführen("SELECT * FROM Blacklist WHERE AdresseID = @AdresseID", new SqlParameter { ParameterName = "@AdresseID", Value = adressID });
            if (dt.Rows.Count ==0)
            {
                Ticket.SQLausführen("INSERT INTO Blacklist (AdresseID) VALUES (@AdresseID)", new SqlParameter { ParameterName = "@AdresseID", Value = adressID });  
            }
            
        }

        /// <summary>
        /// Deletes by row ID. Contact rows from GetList share their parent's ID, so removing one of
        /// them removes the whole blocklist entry.
        /// </summary>
        public void RemoveBlocklist(int id)
        {
            Ticket.SQLausführen("DELETE FROM Blacklist WHERE id = @id", new SqlParameter { ParameterName = "@id", Value = id });
        }

        /// <summary>
        /// Removes every blocklist row linked to the address, whatever its absender.
        /// </summary>
        public void RemoveBlocklistByAdressID(int adressID)
        {
            Ticket.SQLausführen("DELETE FROM Blacklist WHERE AdresseID = @AdresseID", new SqlParameter { ParameterName = "@AdresseID", Value = adressID });
        }

        /// <summary>
        /// Checks three ways in turn and stops at the first hit: first an absender equal to the
        /// full sender or its domain part, then the main email of a blocked address, then the email
        /// of any contact person of a blocked address. A null sender is never blocked.
        /// </summary>
        public bool IsBlocked(string sender)
        {
            if (sender is null)
                return false;
            var s = new SqlParameter { ParameterName = "@sender", Value = sender };
            var senderDomain = sender;
            if (sender.Contains("@"))
            {
                // The domain part keeps the first at sign and everything after it, so domain
                // entries must be stored starting with @. A sender without @ is used unchanged for
                // both parameters.
                senderDomain = sender.Substring(sender.IndexOf("@"));
            }
            var sD = new SqlParameter { ParameterName = "@senderDomain", Value = senderDomain };

            var query = "SELECT * FROM Blacklist WHERE absender = @sender OR absender = @senderDomain";
            var dt = Ticket.SQLausführen(query, new SqlParameter[] { s,sD });
            if (dt.Rows.Count == 0)
            {
                dt = Ticket.SQLausführen("SELECT * FROM Blacklist b inner join adressen a on b.AdresseID=a.ID WHERE a.EMAIL = @sender", new SqlParameter[] { s }); 
                if(dt.Rows.Count == 0)
                {
                    dt = Ticket.SQLausführen("SELECT * FROM Blacklist b inner join adressen a on b.AdresseID=a.ID inner Join Ansprechpartner ap on a.ID=ap.Adresse WHERE ap.EMAIL = @sender", new SqlParameter[] { s });
                }
            }
            return
dt.Rows.Count > 0;
        }

        /// <summary>
        /// An ID of 0 marks a new entry, and its sender, address link and comment are inserted. Any
        /// other ID updates only sender and comment, so AdresseID stays as stored. The method
        /// returns true in both cases, and database errors are not caught here.
        /// </summary>
        public bool UpdateBlocklist(clBlocklist entry)
        {
            if (entry.ID == 0)
            {
                // The parameters are bound by name, so listing them in a different order from the
                // columns has no effect.
                Ticket.SQLausführen("INSERT INTO Blacklist (absender,AdresseID, comment) VALUES (@absender,@AdresseID, @comment)", new SqlParameter { ParameterName = "@absender", Value = entry.Absender }, new SqlParameter { ParameterName = "@comment", Value = entry.Comment }, new SqlParameter { ParameterName = "@AdresseID", Value = entry.AdressID });
            }
            else
            {
                Ticket.SQLausführen("UPDATE Blacklist SET absender = @absender, comment = @comment WHERE id = @id", new SqlParameter { ParameterName = "@absender", Value = entry.Absender }, new SqlParameter { ParameterName = "@comment", Value = entry.Comment }, new SqlParameter { ParameterName = "@id", Value = entry.ID });
            }

            return true;
        }
    }
}
