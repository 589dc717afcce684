/*
 * Works out a date range from the stored report settings, finds every address that has ticket
 * times or phone calls without a ticket in that range, and builds one time report per address.
 * LoadBerichte picks the range and passes it to LoadAll. LoadAll queries the addresses and calls
 * GetBericht for each one in turn. GetBericht loads the address and a combined list of ticket
 * times and phone calls, with durations rounded up in SQL, and sorts the list by date. The end
 * date counts as a whole day because both queries compare against the day after it.
 */
using TelviMex.Basic;
using TelviMex.Basic.Daten;
using TelviMex.Core.Models;
using TelviMex.Core.Models.Ticketberichte;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

namespace TelviMex.Core
{
    /// <summary>
    /// Builds per-customer time reports from ticket times and from phone calls that are not linked
    /// to a ticket.
    /// </summary>
    public class TicketberichtManager
    {
        /// <summary>Lädt einstellungsgemäß die Berichte</summary>

        public async Task<clTemplateTicketbericht[]> LoadBerichte()
        {
            var loEinstellungen = clEinstellungenTicketbericht.Load();

            DateTime loDatumVon, loDatumBis;

            // Each branch yields whole days with the time cut off. An unmatched period value falls
            // back to today, the same as Heute.
            switch (loEinstellungen.Zeitraum)
            {
                case clEinstellungenTicketbericht.Zeitraeume.Heute:
                    // Start and end are the same date here. The one-day extension in LoadAll still
                    // covers the whole of today.
                    loDatumVon = DateTime.Now.Date;
                    loDatumBis = DateTime.Now.Date;
                    break;

                case clEinstellungenTicketbericht.Zeitraeume.Woche:
                    loDatumVon = DateTime.Now.Date;
                    // The week runs Monday to Sunday. On Wednesday 2024-05-15 this gives
                    // 2024-05-13 to 2024-05-19. On a Monday or Sunday the matching loop does not
                    // run.
                    while(loDatumVon.DayOfWeek != DayOfWeek.Monday)
                    {
                        loDatumVon = loDatumVon.AddDays(-1).Date;
                    }

                    loDatumBis = DateTime.Now.Date;
                    while (loDatumBis.DayOfWeek != DayOfWeek.Sunday)
                    {
                        loDatumBis = loDatumBis.AddDays(1).Date;
                    }
                    break;

                case clEinstellungenTicketbericht.Zeitraeume.Monat:
                    // First to last day of the current month. For February 2024 that is the 1st to
                    // the 29th.
                    loDatumVon = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).Date;
                    loDatumBis = loDatumVon.AddMonths(1).AddDays(-1).Date;
                    break;

                // The user's dates are used as given. If the start lies after the end, both
                // queries return no rows and the result is empty.
                case clEinstellungenTicketbericht.Zeitraeume.frei:
                    loDatumVon = loEinstellungen.FreiStart.Date;
                    loDatumBis = loEinstellungen.FreiEnde.Date;
                    break;
                default:
                    loDatumVon = DateTime.Now.Date;
                    loDatumBis = DateTime.Now.Date;
                    break;
            }

            // The inclusive end date is passed on, and LoadAll adds the extra day itself.
            return await this.LoadAll(loDatumVon, loDatumBis);
        }

        /// <summary>
        /// Lädt alle Berichte im eingestellten Zeitraum
        /// </summary>
        public async Task<clTemplateTicketbericht[]> LoadAll(DateTime Start, DateTime ende)
        {
            // The first half takes the ticket's address for each time entry in range. The second
            // half takes the address of phone log entries that have no ticket, meaning Ticket_ID
            // is null or below 1. A time entry whose ticket row is missing yields a null address,
            // which the loop below drops.
            string loSqlGetAllAdresses = $"Select\r\n" +
                $"            t.Adresse\r\n" +
                $"            from ticket_zeiten tz\r\n" +
                $"            Left Outer Join Tickets ts on tz.Tickets_ID = ts.ID\r\n" +
                $"            left outer Join Ticket t on tz.Ticket_ID = t.ID\r\n" +
                $"            where tz.Datum_von > @Start and tz.Datum_von < @Ende\r\n" +
                $"            UNION\r\n" +
                $"            Select tl.Adresse\r\n" +
                $"            from Telefon_log tl \r\n" +
                $"            where COALESCE(tl.Ticket_ID,0) < 1 and tl.Datum_von > @Start and tl.Datum_von < @Ende";

            var loTableAdressIDs = await TelviMex.Basic.Daten.db.Ticket.SelectAsync(loSqlGetAllAdresses, new SqlParameter[]
            {
                new SqlParameter()
                {
                    // Datum_von must lie strictly between the two bounds. For an end of 2024-05-19
                    // the upper bound is 2024-05-20 00:00, so the whole of the 19th counts.
                    ParameterName = "@Start",
                    Value = Start
                },
                new SqlParameter()
                {
                    ParameterName = "@Ende",
                    Value = ende.AddDays(1)
                }
            });

            List<clTemplateTicketbericht> loTicketBerichte = new List<clTemplateTicketbericht>();

            // UNION already removes duplicates, but the Any check also skips them. Address IDs of
            // zero or below, including null, are ignored. Each address is loaded one after
            // another.
            foreach(DataRow lR in loTableAdressIDs.Rows) 
            {
                int loAdressID = GetSafe.ToInt(lR["Adresse"]);
                if(loAdressID > 0 && !loTicketBerichte.Any(x => x.Adresse?.ID == loAdressID))
                {
                    // GetBericht receives the same inclusive end and adds the day again for its
                    // own query.
                    loTicketBerichte.Add(await this.GetBericht(loAdressID, Start, ende));
                }
            }

            // The address query has no ORDER BY, so reports come in the order the database returns
            // the rows.
            return loTicketBerichte.ToArray();
        }

        /// <summary>
        /// lädt für einen Bestimmten Zeitraum einen Bericht für eine Adresse
        /// </summary>
        public async Task<clTemplateTicketbericht> GetBericht(int AdresseID, DateTime Start, DateTime ende)
        {
            var loBericht = new clTemplateTicketbericht();
            // Datum is the creation day as a short date string in the current culture. DatumVon
            // and DatumBis hold the requested range, with the inclusive end.
            loBericht.Datum = DateTime.Now.ToShortDateString();
            loBericht.DatumVon = Start;
            loBericht.DatumBis = ende;

            var loTableAdresse = await TelviMex.Basic.Daten.db.Ticket.SelectAsync("Select * from adressen where ID=" + AdresseID.ToString());

            // Only the first row is used to fill the address. When no row exists the report is
            // still built, with Adresse null.
            if (loTableAdresse.Rows.Count > 0)
            {
                loBericht.Adresse = new clTemplateAdresse();
                // The address stays null when the ID is not found.
                loBericht.Adresse = (clTemplateAdresse)SYRINEXHelper.FillClass(loBericht.Adresse, loTableAdresse, 0);
            }

            // The interval a duration is rounded up to: none, or one below 1 minute, counts as 1.
            string loZeitIntervall = "Case when COALESCE(tz.CustomInterval,ta.Intervall,1) < 1 then 1 else COALESCE(tz.CustomInterval,ta.Intervall,1) end";
            // Phone rows use only the activity type's interval, because a phone entry has no
            // custom interval of its own.
            string loTelefonIntervall = "Case when COALESCE(ta.Intervall,1) < 1 then 1 else COALESCE(ta.Intervall,1) end";

            // Duration is computed in two steps. Seconds become minutes rounded up, then the
            // minutes are rounded up to a multiple of the interval. Example: 430 s gives 7.17,
            // rounded up to 8 minutes; with an interval of 15, CEILING(8/15) = 1, so 15 minutes.
            // The phone part drops rows whose rounded duration is below 1, such as calls with
            // equal start and end. Ticket time rows have no such filter. UNION also merges fully
            // identical rows.
            string loSqlGetAllTimes = "Select\r\n" +
                "t.TicketNr as TicketNr,\r\n" +
                "t.ID as TicketID,\r\n" +
                "ta.Bezeichnung as Art,\r\n" +
                "ts.Berechnen,\r\n" +
                "CONCAT(mb.Vorname,' ', mb.Name) as MitarbeiterName,\r\n" +
                "t.id as ID,\r\n" +
                "CONCAT(t.Bezeichnung,' ', ts.Bezeichnung) as Bezeichnung, tz.Datum_von,  tz.Datum_bis, \r\n" +
                "CEILING(\r\n" +
                "CEILING (DATEDIFF (SECOND ,tz.Datum_von,tz.Datum_bis) / 60.0) / \r\n" +
                loZeitIntervall + ") * " + loZeitIntervall + "\r\n" +
                "as DauerMinuten\r\n" +
                "from ticket_zeiten tz\r\n" +
                "Left Outer Join Tickets ts on tz.Tickets_ID = ts.ID\r\n" +
                "left outer Join Ticket t on tz.Ticket_ID = t.ID\r\n" +
                "left Outer Join Ticket_Art ta on ta.ID = ts.Typ\r\n" +
                "left outer join mitarbeiter mb on tz.Mitarbeiter = mb.ID\r\n" +
                "where tz.Datum_von > @Start and tz.Datum_von < @Ende and t.Adresse = @Adresse\r\n" +
                "UNION\r\n" +
                "Select 'Telefonat' as TicketNr, \r\n" +
                "0 as TicketID,\r\n" +
                "ta.Bezeichnung as Art, ta.Berechnen,\r\n" +
                "CONCAT(mb.Vorname,' ', mb.Name) as MitarbeiterName,\r\n" +
                "tl.ID, \r\n" +
                "COALESCE(tl.Bemerkung_Ueberschrift,tl.Bemerkung) as Bezeichnung,\r\n" +
                "tl.Datum_von, tl.Datum_bis,\r\n" +
                "CEILING(\r\n" +
                "CEILING(DATEDIFF (SECOND ,tl.Datum_von,tl.Datum_bis) / 60.0) / \r\n" +
                loTelefonIntervall + ") * " + loTelefonIntervall + "\r\n" +
                "as DauerMinuten\r\n" +
                "from Telefon_log tl \r\n" +
                "Left Outer join tickets ts on tl.Tickets_ID = ts.ID \r\n" +
                "left Outer Join Ticket_Art ta on ta.ID = tl.TicketArt\r\n" +
                "Left Outer Join mitarbeiter mb on mb.ID = tl.Mitarbeiter\r\n" +
                "where COALESCE(tl.Ticket_ID,0) < 1 and tl.Datum_von > @Start and tl.Datum_von < @Ende and tl.Adresse = @Adresse\r\n" +
                "and CEILING(\r\n" +
                "CEILING (DATEDIFF (SECOND ,tl.Datum_von,tl.Datum_bis) / 60.0) / \r\n" +
                loTelefonIntervall + ") * " + loTelefonIntervall + " >= 1";

            // For "my", DATEDIFF is renamed to timestampdiff. The arguments keep the DATEDIFF
            // order of unit, start, end.
            if(db.Ticket.art == "my")
            {
                loSqlGetAllTimes = loSqlGetAllTimes.Replace("DATEDIFF", "timestampdiff");
            }

            // @Adresse limits ticket rows through the ticket's address and phone rows through the
            // log's own address.
            var loTableTimes = await TelviMex.Basic.Daten.db.Ticket.SelectAsync(loSqlGetAllTimes, new SqlParameter[]
            {
                new SqlParameter()
                {
                    ParameterName = "@Start",
                    Value = Start
                },
                new SqlParameter()
                {
                    ParameterName = "@Ende",
                    Value = ende.AddDays(1)
                },
                new SqlParameter()
                {
                    ParameterName = "@Adresse",
                    Value = AdresseID
                }
            });

            var liste = new List<clTemplateTicketberichtZeiten>();
            foreach (DataRow lR in loTableTimes.Rows)
            {
                // TicketsID is filled from the TicketID column. For ticket rows this is the main
                // ticket's ID (t.ID), not the sub-ticket's.
                var lt = new clTemplateTicketberichtZeiten();
                // Phone rows carry TicketID 0 and the TicketNr "Telefonat", so the label reads
                // "Telefonat: remark".
                lt.TicketsID = GetSafe.ToInt(lR["TicketID"]);
                lt.Bezeichnung = GetSafe.ToStr(lR["TicketNr"]) + ": " + GetSafe.ToStr(lR["Bezeichnung"]);
                lt.Datum = GetSafe.ToDate((lR["Datum_von"]));
                // Dauer carries the rounded minutes, not the raw span, so the example above
                // becomes 15 minutes.
                lt.Dauer = TimeSpan.FromMinutes(GetSafe.ToInt(lR["DauerMinuten"]));
                lt.Art = GetSafe.ToStr(lR["Art"]);
                lt.MitarbeiterName = GetSafe.ToStr(lR["MitarbeiterName"]);
                liste.Add(lt);
            }

            // Rows with the same start date keep the order the query returned them in.
            loBericht.Zeiten = liste.OrderBy(x => x.Datum).ToArray();

            // LoadAll checks for duplicates with Adresse?.ID, so a report with a null address does
            // not throw there.
            return loBericht;
        }
    }
}
