/*
 * Loads one employee's time entries for one calendar day from ticket_zeiten, together with the
 * ticket and work step titles, and maps them to TicketTimelineItem objects. The constructor reads
 * the database type once, and getTimeItems uses it to choose the SQL that takes the date part of
 * Datum_von.
 */
using System.Data.SqlClient;
using Models;
using Models.Extentions;
using Models.Interfaces;
using Models.Response;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Services
{
    public class TicketTimelineManager
    {
        public ISQL SQL { get; }
        public TicketTimelineManager(ISQL sQL, AppSettingsHelper appSettingsHelper)
        {
            this.SQL = sQL;
            this.appSettingsHelper = appSettingsHelper;
            // Only "MSSQL" keeps the MSSQL syntax; any other value, or none, switches the date
            // extraction to the Date() syntax.
            isMSSQL = this.appSettingsHelper.ReadAppSetting<string>("TicketsystemDBTypes", "MYSQL") == "MSSQL";
        }

        private readonly AppSettingsHelper appSettingsHelper;
        private readonly bool isMSSQL;


        /// <summary>
        /// The date string is sent as a parameter and compared against the date part of each
        /// entry's start time. This means an entry that starts on the given day is returned even if
        /// it ends on a later day.
        /// </summary>
        public async Task<QueryResponse<List<TicketTimelineItem>>> getTimeItems(int userId, string date)
        {
            List<TicketTimelineItem> items = new List<TicketTimelineItem>();
            string dateOnlyFromSql = isMSSQL ? "Cast(tz.Datum_von as date)" : "Date(tz.Datum_von)";
            // Left joins keep time entries whose ticket or work step no longer exists; for those
            // entries the title columns come back NULL.
            string query = "SELECT tz.ID, tz.Ticket_ID, tz.Tickets_ID, tz.Datum_von, tz.Datum_bis, tz.Notiz, t.Bezeichnung as TicketBezeichnung, ts.Bezeichnung as WorkstepBezeichnung FROM ticket_zeiten tz left join ticket t on t.ID = tz.Ticket_ID left join tickets ts on ts.ID = tz.Tickets_ID " + $"WHERE tz.mitarbeiter = @user AND {dateOnlyFromSql} = @date";

            QueryResponse<System.Data.DataTable> queryResponse = await SQL.Select(query, new List<SqlParameter>()
            {
                new SqlParameter("@user", userId),
                new SqlParameter("@date", date)
            });

            if (!queryResponse.Success)
            {
                return new QueryResponse<List<TicketTimelineItem>>(false, queryResponse.Message);
            }

            // An empty result gives a successful response with an empty list.
            foreach (System.Data.DataRow row in queryResponse.Data.Rows)
            {
                items.Add(new TicketTimelineItem
                {
                    Id = row.DBValue<int>("ID"),
                    TicketId = row.DBValue<int>("Ticket_ID"),
                    WorkstepId = row.DBValue<int>("Tickets_ID"),
                    DateFrom = row.DBValue<DateTime>("Datum_von"),
                    DateTo = row.DBValue<DateTime>("Datum_bis"),
                    Note = row.DBValue<string>("Notiz"),
                    TicketDescription = row.DBValue<string>("TicketBezeichnung"),
                    WorkstepDescription = row.DBValue<string>("WorkstepBezeichnung")
                });

            }
            return new QueryResponse<List<TicketTimelineItem>>(ResponseType.success, items);
        }
    }
}
