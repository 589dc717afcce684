/*
 * Loads time bookings from ticket_zeiten filtered by ticket, sub-ticket, date range, address or
 * activity. Each public method only builds a WHERE fragment for the shared LoadTimes query.
 * LoadTimes joins the employee, the sub-ticket and its ticket type, resolves the interval for each
 * row and maps every row to a clTemplateTicketsZeiten. With ZeitBerechnen set, it adds fallbacks
 * to the booking's own TicketArt and derives the address from the phone log or the ticket.
 */
using TelviMex.Core.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace TelviMex.Core
{
    public class clZeitenLaden
    {
   
        public clTemplateTicketsZeiten[] LoadTimesTicket(int TicketID, bool ZeitBerechnen = false)
        {
            return LoadTimes($"tz.Ticket_ID={TicketID}", null, ZeitBerechnen);
        }

        public clTemplateTicketsZeiten[] LoadTimesTickets(int TicketsID, bool ZeitBerechnen = false)
        {
            return LoadTimes($"tz.Tickets_ID={TicketsID}", null, ZeitBerechnen);
        }

        public clTemplateTicketsZeiten[] LoadTimesZeitraum(DateTime Von, DateTime bis, bool ZeitBerechnen = false)
        {
            // Both bounds are inclusive and only the start time Datum_von is compared, so a
            // booking that starts inside the range is returned even if it ends after it.
            return LoadTimes("tz.Datum_von >= @DatumVon and tz.Datum_von <= @DatumBis",new SqlParameter[] { new SqlParameter() { ParameterName ="DatumVon", Value =Von }, new SqlParameter() { ParameterName = "DatumBis", Value = bis } }, ZeitBerechnen);
        }

        public clTemplateTicketsZeiten[] LoadTimesAdresse(int AdressID, bool ZeitBerechnen = false)
        {
            return LoadTimes("tz.Adresse=" + AdressID, null, ZeitBerechnen);
        }

        public clTemplateTicketsZeiten[] LoadTimesTaetigkeiten(int TaetigkeitID, bool ZeitBerechnen = false)
        {
            return LoadTimes("tz.Taetigkeit_ID=" + TaetigkeitID, null, ZeitBerechnen);
        }

        private clTemplateTicketsZeiten[] LoadTimes(string where, SqlParameter[] Para = null, bool ZeitBerechnen = false)
        {
            // A booking's own CustomInterval takes precedence over the interval of its
            // sub-ticket's type.
            string Intervall = "Case when tz.CustomInterval is null then ta.Intervall else tz.CustomInterval end ";
            string IntervallArt = "ta.Intervall as IntervallArt ";
            string Zeiten_Berechnen = "";
            string Zeiten_FROM = "";

            if (ZeitBerechnen)
            {
                // Adds a fallback when both values are NULL, for example for a booking without a
                // sub-ticket, where the left joins give no ta row. The interval is then taken from
                // the Ticket_Art row named by the booking's own TicketArt column.
                Intervall = $"Case When {Intervall} is Null then " +
                $"(Select Intervall from Ticket_Art ta2 where ta2.ID=tz.TicketArt) " +
                $"Else {Intervall} end ";
                IntervallArt = "Case when ta.Intervall is Null then (Select Intervall from Ticket_Art ta2 where ta2.ID=tz.TicketArt) else ta.Intervall end as IntervallArt ";
                // The address comes from the linked phone log if there is one, otherwise from the
                // ticket. Art is the sub-ticket's type ID, otherwise the booking's TicketArt.
                Zeiten_Berechnen = ",Case when tl.Adresse is Null then t.Adresse else tl.Adresse end as AdresseBerechnet " +
                ",Case when ta.ID Is Null then tz.TicketArt else ta.ID end as Art ";
                Zeiten_FROM = "Left Outer Join Telefon_log tl on tz.Telefon_log = tl.ID " +
                "Left Outer Join Ticket t on tz.Ticket_ID = t.ID ";
            }

            // The inner join on Mitarbeiter drops bookings without a matching employee row. The
            // left joins keep bookings that have no sub-ticket or no type.
            DataTable dtZeiten = db.Ticket.SQLausführen("Select tz.*,mb.ID as MitarbeiterID, mb.Vorname, mb.Name, " +
            Intervall + "as Intervall ," + IntervallArt + Zeiten_Berechnen + "from ticket_zeiten tz " +
            "Inner join Mitarbeiter mb on tz.Mitarbeiter = mb.ID " +
            "Left Outer join tickets ts on ts.ID=tz.Tickets_ID " +
            "Left Outer Join Ticket_Art ta on ts.Typ = ta.ID " + Zeiten_FROM +
            "where " + where, Para);

            List<clTemplateTicketsZeiten> Times = new List<clTemplateTicketsZeiten>();
            foreach (DataRow dr in dtZeiten.Rows)
            {
                clTemplateTicketsZeiten T = new clTemplateTicketsZeiten();
                T.Start = GetSafe.ToDate(dr["Datum_von"]);
                T.Ende = GetSafe.ToDate(dr["Datum_bis"]);
                T.Intervall = GetSafe.ToInt(dr["Intervall"]);
                // The stored Berechnet number is cast directly to the enum, so its values must
                // match the enum members.
                T.Berechnen = (clTemplateTicketsZeiten.ZeitZuBerechnen)GetSafe.ToInt(dr["Berechnet"]);
                T.IntervallArt = GetSafe.ToDbl(dr["IntervallArt"]);
                T.Mitarbeiter = new clTemplateMitarbeiter(dr);
                T.ID = GetSafe.ToInt(dr["ID"]);
                T.TelLogID = GetSafe.ToInt(dr["Telefon_Log"]);
                T.TicketID = GetSafe.ToInt(dr["Ticket_ID"]);
                T.TicketsID = GetSafe.ToInt(dr["Tickets_ID"]);
                // AdresseBerechnet and Art exist in the result only when ZeitBerechnen added them
                // to the select, so reading them otherwise would fail.
                if (ZeitBerechnen)
                {
                    T.Adresse = GetSafe.ToInt(dr["AdresseBerechnet"]);
                    T.Art = GetSafe.ToInt(dr["Art"]);
                }
                T.Notiz = GetSafe.ToStr(dr["Notiz"]);
                Times.Add(T);
            }

            return Times.ToArray();
        }
    }
}
