/*
 * Builds the ticket overview list. LoadUebersicht composes one SQL query against db.Ticket for up
 * to 100 visible, not finished tickets, newest update first. It can narrow the query to one
 * employee, one address or a search term, then maps each result row into a clTemplateTicketliste.
 * The SQL text for the employee name column depends on db.Ticket.art, so the same query can run
 * against two SQL dialects. clTemplateTicketliste only holds the columns this overview copies.
 */
using TelviMex.Basic;
using TelviMex.Core.Models;
using System;
using System.Collections.Generic;

namespace TelviMex.Core
{
    public class clLoadTicketliste
    {
        public clTemplateTicketliste[] LoadUebersicht(int MBID, int Adresse = 0, string suche = "")
        {
            string sqlconcat = "";
            string sqlbit = "";
            // When db.Ticket.art is "ms", first and last name are joined with +; otherwise CONCAT
            // is used. The chosen fragment is spliced into the select list below as
            // zug_Mitarbeiter.
            if ((db.Ticket.art == "ms"))
            {
                sqlconcat = "(m.Vorname + ' ' + m.Name)";
                sqlbit = "cast(t.Abgeschlossen as bit)";
                sqlbit = "t.Abgeschlossen ";
            }
            else
            {
                sqlconcat = "CONCAT(m.Vorname , ' ' , m.Name)";
                sqlbit = "CAST(t.Abgeschlossen as INT)";
                sqlbit = "t.Abgeschlossen";
            }

            List<System.Data.SqlClient.SqlParameter> sqlParameters = new List<System.Data.SqlClient.SqlParameter>();

            string loFilter = "";
            // MBID wins over Adresse. For example, MBID=5 and Adresse=9 yield only the
            // ticket_bearbeiter subquery for employee 5. With both at zero or below, no extra
            // filter is added.
            if ((MBID > 0))
            {
                loFilter = $"and t.ID in (select ticket from ticket_bearbeiter where Mitarbeiter = {MBID} and Ticket=t.ID) ";
            }
            else if ((Adresse > 0))
            {
                loFilter = $"and t.Adresse={Adresse} ";
            }

            // The term must not be null, since Replace is called on it directly; quotes are
            // stripped before it is passed as a parameter.
            suche = suche.Replace("'", "");
            suche = suche.Replace("\"", "");

            // A term that is empty after stripping adds no filter. Otherwise it must match
            // TicketNr exactly or appear inside Bezeichnung; for example, "abc" becomes "%abc%"
            // for the LIKE.
            if (!string.IsNullOrEmpty(suche))
            {
                sqlParameters.Add(new System.Data.SqlClient.SqlParameter("@Suche", suche));
                sqlParameters.Add(new System.Data.SqlClient.SqlParameter("@SucheLike", "%" + suche + "%"));
                loFilter += "and (t.TicketNr=@Suche or t.Bezeichnung like @SucheLike) ";
            }

            // A ticket is excluded if it is finished by its own flag, has Status 100, has the
            // waiting priority text, or its Ticket_Status row is marked finished or awaiting
            // reply. NULL passes every test as open. loFilter must begin with "and" because it is
            // appended right after the closing parenthesis of these conditions.
            string loSql = "select Top 100 t.ID as TicketID,t.Bezeichnung,a.Suchbegriff,t.Prioritaet,t.LastUpdate,t.Datum,ta.Bezeichnung as Art,t.Status," + sqlconcat + " as zug_Mitarbeiter, " + sqlbit + " as Offen,a.Nummer from ticket t " + " left outer join Adressen a on t.Adresse = a.ID " + "  left outer join Mitarbeiter m on t.Mitarbeiter = m.ID " + " left outer join Ticket_Art ta on t.Art = ta.ID " + "left outer join Ticket_Status ts on t.Status_ID = ts.ID where (((t.Abgeschlossen <> 1 or t.Abgeschlossen Is Null) and (t.Status <> 100 or t.Status Is Null) and (t.Prioritaet <> 'Warten auf Rückmeldung' or t.Prioritaet is null)) and ((ts.Abgeschlossen <> 1 or ts.Abgeschlossen is null) and (ts.Rueckmeldung <> 1 or ts.Rueckmeldung is null)) ) " + loFilter + "and t.Sichtbar=1 order by t.LastUpdate desc";
            System.Data.DataTable loTable = db.Ticket.SQLausführen(loSql, sqlParameters.ToArray());
            var liste = new List<clTemplateTicketliste>();
            // One entry per row, so the array keeps the query's LastUpdate-descending order and
            // holds at most 100 items.
            foreach (System.Data.DataRow lR in loTable.Rows)
            {
                var ltb = new clTemplateTicketliste();
                ltb.ID = GetSafe.ToInt(lR["TicketID"]);
                ltb.Betreff = GetSafe.ToStr(lR["Bezeichnung"]);
                ltb.Art = GetSafe.ToStr(lR["Art"]);
                ltb.LastUpdate = GetSafe.ToDate(lR["LastUpdate"]);
                ltb.LetzterBearbeiter = GetSafe.ToStr(lR["zug_Mitarbeiter"]);
                ltb.AdresseSuchbegriff = GetSafe.ToStr(lR["Suchbegriff"]);
                liste.Add(ltb);
            }

            return liste.ToArray();
        }
    }

    /// <summary>
    /// Row holder for one overview line; every value comes from the mapping in LoadUebersicht.
    /// </summary>
    public class clTemplateTicketliste
    {
        private int _iD;
        public int ID
        {
            get { return _iD; }
            set { _iD = value; }
        }

        private string _betreff;
        public string Betreff
        {
            get { return _betreff; }
            set { _betreff = value; }
        }

        private string _adresseSuchbegriff;
        public string AdresseSuchbegriff
        {
            get { return _adresseSuchbegriff; }
            set { _adresseSuchbegriff = value; }
        }

        private string _art;
        public string Art
        {
            get { return _art; }
            set { _art = value; }
        }

        private string _letzterBearbeiter;
        public string LetzterBearbeiter
        {
            get { return _letzterBearbeiter; }
            set { _letzterBearbeiter = value; }
        }

        private DateTime _lastUpdate;
        public DateTime LastUpdate
        {
            get { return _lastUpdate; }
            set { _lastUpdate = value; }
        }
    }
}
