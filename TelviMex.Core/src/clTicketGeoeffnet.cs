/*
 * Tracks which employee has which ticket open, using the GeoeffneteTickets table as a shared list
 * of employee, ticket and time entries. SetTicketGeoeffnet replaces the caller's entry and purges
 * every entry older than 24 hours. GetCurrentMitarbeiterForTicket lists other employees with
 * recent entries for the same ticket. UeberallAbmelden removes all entries of one employee.
 */
using TelviMex.Basic;
using System;
using System.Data;
using System.Text;

namespace TelviMex.Core
{
    public class clTicketGeoeffnet
    {
        public static void SetTicketGeoeffnet(int MbID, int TicketID, bool Geoeffnet)
        {
            // Deleting first leaves at most one entry per employee and ticket, and also clears
            // stale rows of every employee. Calling with Geoeffnet false therefore only removes
            // the entry.
            db.Ticket.SQLausführen($"Delete from GeoeffneteTickets where (MitarbeiterID={MbID} and TicketID={TicketID}) or Datum < @Letzte24Stunden", new System.Data.SqlClient.SqlParameter[]
            {
                new System.Data.SqlClient.SqlParameter()
                {
                    ParameterName = "@Letzte24Stunden",
                    Value = DateTime.Now.AddHours(-24)
                }
            });

            if(Geoeffnet == true)
            {
                db.Ticket.SQLausführen($"Insert Into GeoeffneteTickets (MitarbeiterID,TicketID,Datum) VALUES ({MbID},{TicketID},@Datum)", new System.Data.SqlClient.SqlParameter[]
                {
                    new System.Data.SqlClient.SqlParameter()
                    {
                        ParameterName = "@Datum",
                        Value = DateTime.Now
                    }
                });
            }
            
        }
        public static string GetCurrentMitarbeiterForTicket(int MbID, int TicketID)
        {
            // The caller's own entry is excluded, and entries older than 24 hours are ignored even
            // if no purge has run yet.
            var loTable = db.Ticket.SQLausführen($"Select * from GeoeffneteTickets gt Inner Join Mitarbeiter mb on gt.MitarbeiterID = mb.ID " + 
                $"where gt.TicketID={TicketID} and gt.MitarbeiterID<>{MbID} and gt.Datum > @Letzte24Stunden", new System.Data.SqlClient.SqlParameter[]
                {
                    new System.Data.SqlClient.SqlParameter()
                    {
                        ParameterName = "@Letzte24Stunden",
                        Value = DateTime.Now.AddHours(-24)
                    }
                });

            // An empty string means no other employee has the ticket open. Otherwise the result
            // has one line per entry in the form "Vorname Name - Datum".
            if(loTable.Rows.Count == 0)
            {
                return "";
            }

            var liste = new StringBuilder();
            foreach(DataRow lR in loTable.Rows)
            {
                liste.AppendLine($"{GetSafe.ToStr(lR["Vorname"])} {GetSafe.ToStr(lR["Name"])} - {GetSafe.ToDate(lR["Datum"])}");
            }

            return liste.ToString();
        }
        public static void UeberallAbmelden(int MbID)
        {
            db.Ticket.SQLausführen($"Delete from GeoeffneteTickets where MitarbeiterID={MbID}");
        }
    }
}
