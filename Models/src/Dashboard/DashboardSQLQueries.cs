/*
 * Builds the SQL text behind the dashboard figures in one of two dialects, chosen by the shared
 * static isMSSQL flag. Each property rebuilds its string on every read, so the flag must be set
 * before queries are fetched, and one setting serves the whole process. The array properties
 * return two queries, each yielding one column named count, whose date scope differs per property;
 * the graph properties return one query with seven day columns, DayMinus6 to Today. The employee
 * queries expect a @userId parameter from the caller.
 */
namespace Models.Dashboard
{
    public class DashboardSQLQueries
    {

        /// <summary>
        /// False by default, which selects the CURDATE and INTERVAL forms; true switches to SQL
        /// Server's CONVERT, GETDATE and DATEADD.
        /// </summary>
        public static bool isMSSQL { get; set; } = false;

        /// <summary>
        /// Index 0 counts all open tickets with t.Sichtbar = 1, and index 1 counts only those whose
        /// t.Datum is today.
        /// </summary>
        public static string[] TICKET_NUMBER_OPEN
        {
            get
            {
                string todayCondition= isMSSQL ? "CONVERT(DATE, t.Datum) = CONVERT(DATE, GETDATE())" : "DATE(t.Datum) = CURDATE()";

                // Open means COALESCE(t.Abgeschlossen, 0) = 0 together with a status row whose
                // Abgeschlossen and Rueckmeldung are both 0; because of the left join, a ticket
                // without a status row has NULL there and is not counted.
                return [
                    "select count(t.ID) as count from ticket t left join Ticket_Status ts on t.Status_ID = ts.ID where t.Sichtbar = 1 and (COALESCE(t.Abgeschlossen, 0) = 0 and (ts.Abgeschlossen = 0 and ts.Rueckmeldung = 0));",
                    "select count(t.ID) as count from ticket t left join Ticket_Status ts on t.Status_ID = ts.ID where t.Sichtbar = 1 and (COALESCE(t.Abgeschlossen, 0) = 0 and (ts.Abgeschlossen = 0 and ts.Rueckmeldung = 0)) and "+ todayCondition + ";"
                    ];
            }
        }

        /// <summary>
        /// Index 0 counts all closed tickets, and index 1 counts those whose LastUpdate is today.
        /// </summary>
        public static string[] TICKET_NUMBER_CLOSED
        {
            get
            {
                string todayCondition = isMSSQL ? "CONVERT(DATE, t.LastUpdate) = CONVERT(DATE, GETDATE())" : "DATE(t.LastUpdate) = CURDATE()";
                // Closed means t.Abgeschlossen = 1 or a status with Abgeschlossen = 1 and
                // Rueckmeldung = 0, so a ticket with no status row still counts when its own flag
                // is 1.
                return [
                    "select count(t.ID) as count from ticket t left join Ticket_Status ts on t.Status_ID = ts.ID where t.Sichtbar = 1 and (COALESCE(t.Abgeschlossen, 0) = 1 or (ts.Abgeschlossen = 1 and ts.Rueckmeldung = 0));",
                    "select count(t.ID) as count from ticket t left join Ticket_Status ts on t.Status_ID = ts.ID where t.Sichtbar = 1 and (COALESCE(t.Abgeschlossen, 0) = 1 or (ts.Abgeschlossen = 1 and ts.Rueckmeldung = 0)) and "+todayCondition+";",
                    ];
            }
        }

        /// <summary>
        /// Same pattern as the open count but requires ts.Rueckmeldung = 1; index 1 narrows the
        /// result to tickets whose LastUpdate is today.
        /// </summary>
        public static string[] TICKET_NUMBER_WAITING
        {
            get
            {
                string todayCondition = isMSSQL ? "CONVERT(DATE, t.LastUpdate) = CONVERT(DATE, GETDATE())" : "DATE(t.LastUpdate) = CURDATE()";
                return [
                    "select count(t.ID) as count from ticket t left join Ticket_Status ts on t.Status_ID = ts.ID where t.Sichtbar = 1 and (COALESCE(t.Abgeschlossen, 0) = 0 and (ts.Abgeschlossen = 0 and ts.Rueckmeldung = 1));",
                    "select count(t.ID) as count from ticket t left join Ticket_Status ts on t.Status_ID = ts.ID where t.Sichtbar = 1 and (COALESCE(t.Abgeschlossen, 0) = 0 and (ts.Abgeschlossen = 0 and ts.Rueckmeldung = 1)) and "+todayCondition+";",
                    ];
            }
        }

        /// <summary>
        /// Unlike the other counts there is no status join: index 0 counts tickets with t.Sichtbar
        /// = 1 and LastUpdate today, and index 1 counts those with LastUpdate yesterday.
        /// </summary>
        public static string[] TICKET_NUMBER_EDITING
        {
            get
            {
                string todayCondition = isMSSQL ? "CONVERT(DATE, t.LastUpdate) = CONVERT(DATE, GETDATE())" : "DATE(t.LastUpdate) = CURDATE()";
                // Yesterday is the current date minus one day in both dialects, compared on the
                // date part only.
                string yesterdayCondition = isMSSQL ? "CONVERT(DATE, t.LastUpdate) = CONVERT(DATE, DATEADD(DAY, -1, GETDATE()))" : "DATE(t.LastUpdate) = CURDATE() - INTERVAL 1 DAY";
                return [
                    "select count(t.ID) as count from ticket t where t.Sichtbar = 1 and "+todayCondition+";",
                    "select count(t.ID) as count from ticket t where t.Sichtbar = 1 and "+yesterdayCondition+";",
                    ];
            }
        }

        public static string[] TIME_NUMBER_EMPLOYEE
        {
            get
            {
                // Each entry is rounded up to whole minutes, then up to a multiple of its interval
                // (CustomInterval, else Ticket_Art.Intervall): 430 seconds gives 8 minutes, and
                // with interval 15, CEILING(8 / 15) = 1, so 15 counts. An interval below 1 divides
                // by 1 but still multiplies by the interval, so 0 yields 0; a NULL interval makes
                // the entry NULL, which SUM ignores, and with no rows count is NULL.
                return [
                    isMSSQL ? "SELECT CAST(SUM(CEILING(CEILING(DATEDIFF(SECOND, tz.Datum_von, tz.Datum_bis) / 60.0) / CASE WHEN COALESCE(tz.CustomInterval, ta.Intervall) < 1 THEN 1 ELSE COALESCE(tz.CustomInterval, ta.Intervall) END) *  COALESCE(tz.CustomInterval, ta.Intervall)) AS INT) AS count FROM ticket_zeiten tz LEFT OUTER JOIN Tickets ts ON tz.Tickets_ID = ts.ID LEFT OUTER JOIN Ticket t ON tz.Ticket_ID = t.ID LEFT OUTER JOIN Ticket_Art ta ON ta.ID = ts.Typ LEFT OUTER JOIN mitarbeiter mb ON tz.Mitarbeiter = mb.ID WHERE CAST(tz.Datum_von AS DATE) = CAST(CURRENT_TIMESTAMP AS DATE) and COALESCE(tz.Berechnet, 0) <> 2 AND tz.Mitarbeiter = @userId AND (tz.Ticket_ID > 0 AND t.Sichtbar = 1);"
                    : "select cast(SUM(CEILING( CEILING (TIMESTAMPDIFF (SECOND ,tz.Datum_von,tz.Datum_bis) / 60.0) / Case when COALESCE(tz.CustomInterval,ta.Intervall) < 1 then 1 else COALESCE(tz.CustomInterval,ta.Intervall) end) * COALESCE(tz.CustomInterval,ta.Intervall) ) as int) as count from ticket_zeiten tz Left Outer Join Tickets ts on tz.Tickets_ID = ts.ID left outer Join Ticket t on tz.Ticket_ID = t.ID left Outer Join Ticket_Art ta on ta.ID = ts.Typ left outer join mitarbeiter mb on tz.Mitarbeiter = mb.ID where  Cast(tz.Datum_von as DATE) = CAST(CURRENT_TIMESTAMP as Date) and tz.Mitarbeiter = @userId and COALESCE(tz.Berechnet, 0) <> 2 and (tz.Ticket_ID > 0 and t.Sichtbar = 1);",
                    isMSSQL ? "SELECT CAST(SUM(CEILING(CEILING(DATEDIFF(SECOND, tz.Datum_von, tz.Datum_bis) / 60.0) / CASE WHEN COALESCE(tz.CustomInterval, ta.Intervall) < 1 THEN 1 ELSE COALESCE(tz.CustomInterval, ta.Intervall) END) *  COALESCE(tz.CustomInterval, ta.Intervall)) AS INT) AS count FROM ticket_zeiten tz LEFT OUTER JOIN Tickets ts ON tz.Tickets_ID = ts.ID LEFT OUTER JOIN Ticket t ON tz.Ticket_ID = t.ID LEFT OUTER JOIN Ticket_Art ta ON ta.ID = ts.Typ LEFT OUTER JOIN mitarbeiter mb ON tz.Mitarbeiter = mb.ID WHERE CAST(tz.Datum_von AS DATE) = CAST(DATEADD(DAY, -1, CURRENT_TIMESTAMP) AS DATE) and COALESCE(tz.Berechnet, 0) <> 2 AND tz.Mitarbeiter = @userId AND (tz.Ticket_ID > 0 AND t.Sichtbar = 1);"
                    : "select cast(SUM(CEILING( CEILING (TIMESTAMPDIFF (SECOND ,tz.Datum_von,tz.Datum_bis) / 60.0) / Case when COALESCE(tz.CustomInterval,ta.Intervall) < 1 then 1 else COALESCE(tz.CustomInterval,ta.Intervall) end) * COALESCE(tz.CustomInterval,ta.Intervall) ) as int) as count from ticket_zeiten tz Left Outer Join Tickets ts on tz.Tickets_ID = ts.ID left outer Join Ticket t on tz.Ticket_ID = t.ID left Outer Join Ticket_Art ta on ta.ID = ts.Typ left outer join mitarbeiter mb on tz.Mitarbeiter = mb.ID where  Cast(tz.Datum_von as DATE) = CAST(CURRENT_TIMESTAMP as Date) - INTERVAL 1 DAY and tz.Mitarbeiter = @userId and COALESCE(tz.Berechnet, 0) <> 2 and (tz.Ticket_ID > 0 and t.Sichtbar = 1);",
                    ];
            }
        }

        /// <summary>
        /// Seven counts of rows in the log table, one per day from six days ago to today, matched
        /// on the date part of Datum.
        /// </summary>
        public static string TICKET_GRAPH_OPEN
        {
            get
            {
                if (isMSSQL) return "SELECT SUM(CASE WHEN CONVERT(DATE, Datum) = CONVERT(DATE, DATEADD(DAY, -6, GETDATE())) THEN 1 ELSE 0 END) AS DayMinus6, SUM(CASE WHEN CONVERT(DATE, Datum) = CONVERT(DATE, DATEADD(DAY, -5, GETDATE())) THEN 1 ELSE 0 END) AS DayMinus5, SUM(CASE WHEN CONVERT(DATE, Datum) = CONVERT(DATE, DATEADD(DAY, -4, GETDATE())) THEN 1 ELSE 0 END) AS DayMinus4, SUM(CASE WHEN CONVERT(DATE, Datum) = CONVERT(DATE, DATEADD(DAY, -3, GETDATE())) THEN 1 ELSE 0 END) AS DayMinus3, SUM(CASE WHEN CONVERT(DATE, Datum) = CONVERT(DATE, DATEADD(DAY, -2, GETDATE())) THEN 1 ELSE 0 END) AS DayMinus2, SUM(CASE WHEN CONVERT(DATE, Datum) = CONVERT(DATE, DATEADD(DAY, -1, GETDATE())) THEN 1 ELSE 0 END) AS DayMinus1, SUM(CASE WHEN CONVERT(DATE, Datum) = CONVERT(DATE, GETDATE()) THEN 1 ELSE 0 END) AS Today FROM log;";
                return "SELECT SUM(CASE WHEN DATE(Datum) = CURDATE() - INTERVAL 6 DAY THEN 1 ELSE 0 END) AS DayMinus6, SUM(CASE WHEN DATE(Datum) = CURDATE() - INTERVAL 5 DAY THEN 1 ELSE 0 END) AS DayMinus5, SUM(CASE WHEN DATE(Datum) = CURDATE() - INTERVAL 4 DAY THEN 1 ELSE 0 END) AS DayMinus4, SUM(CASE WHEN DATE(Datum) = CURDATE() - INTERVAL 3 DAY THEN 1 ELSE 0 END) AS DayMinus3, SUM(CASE WHEN DATE(Datum) = CURDATE() - INTERVAL 2 DAY THEN 1 ELSE 0 END) AS DayMinus2, SUM(CASE WHEN DATE(Datum) = CURDATE() - INTERVAL 1 DAY THEN 1 ELSE 0 END) AS DayMinus1, SUM(CASE WHEN DATE(Datum) = CURDATE() THEN 1 ELSE 0 END) AS Today FROM log;";
            }
        }

        public static string TIME_GRAPH_EMPLOYEE
        {
            get
            {
                // Unlike the other properties this branch tests !isMSSQL, so this first string is
                // the CURDATE form.
                if (!isMSSQL)
                    return "SELECT SUM(CASE WHEN date_diff = 6 THEN calculated_time ELSE 0 END) AS DayMinus6, SUM(CASE WHEN date_diff = 5 THEN calculated_time ELSE 0 END) AS DayMinus5, SUM(CASE WHEN date_diff = 4 THEN calculated_time ELSE 0 END) AS DayMinus4, SUM(CASE WHEN date_diff = 3 THEN calculated_time ELSE 0 END) AS DayMinus3, SUM(CASE WHEN date_diff = 2 THEN calculated_time ELSE 0 END) AS DayMinus2, SUM(CASE WHEN date_diff = 1 THEN calculated_time ELSE 0 END) AS DayMinus1, SUM(CASE WHEN date_diff = 0 THEN calculated_time ELSE 0 END) AS Today FROM ( SELECT DATE(tz.Datum_von) AS date_von, DATEDIFF(CURDATE(), DATE(tz.Datum_von)) AS date_diff, CEILING( CEILING(TIMESTAMPDIFF(SECOND, tz.Datum_von, tz.Datum_bis) / 60.0) / CASE WHEN COALESCE(tz.CustomInterval, ta.Intervall) < 1 THEN 1 \tELSE COALESCE(tz.CustomInterval, ta.Intervall) END ) * COALESCE(tz.CustomInterval, ta.Intervall) AS calculated_time FROM ticket_zeiten tz LEFT OUTER JOIN Tickets ts ON tz.Tickets_ID = ts.ID LEFT OUTER JOIN Ticket t ON tz.Ticket_ID = t.ID LEFT OUTER JOIN Ticket_Art ta ON ta.ID = ts.Typ LEFT OUTER JOIN mitarbeiter mb ON tz.Mitarbeiter = mb.ID WHERE tz.Mitarbeiter = @userId AND (tz.Ticket_ID > 0 AND t.Sichtbar = 1) AND tz.Datum_von >= CURDATE() - INTERVAL 6 DAY) AS subquery;";
                // DATEDIFF(DAY, ...) counts calendar-day boundaries, so an entry from yesterday
                // evening gets date_diff 1 however few hours have passed.
                return "SELECT SUM(CASE WHEN date_diff = 6 THEN calculated_time ELSE 0 END) AS DayMinus6, SUM(CASE WHEN date_diff = 5 THEN calculated_time ELSE 0 END) AS DayMinus5, SUM(CASE WHEN date_diff = 4 THEN calculated_time ELSE 0 END) AS DayMinus4, SUM(CASE WHEN date_diff = 3 THEN calculated_time ELSE 0 END) AS DayMinus3, SUM(CASE WHEN date_diff = 2 THEN calculated_time ELSE 0 END) AS DayMinus2, SUM(CASE WHEN date_diff = 1 THEN calculated_time ELSE 0 END) AS DayMinus1, SUM(CASE WHEN date_diff = 0 THEN calculated_time ELSE 0 END) AS Today FROM (SELECT CAST(tz.Datum_von AS DATE) AS date_von, DATEDIFF(DAY, tz.Datum_von, GETDATE()) AS date_diff, CEILING( CEILING(DATEDIFF(SECOND, tz.Datum_von, tz.Datum_bis) / 60.0) / CASE WHEN ISNULL(tz.CustomInterval, ta.Intervall) < 1 THEN 1 ELSE ISNULL(tz.CustomInterval, ta.Intervall) END ) * ISNULL(tz.CustomInterval, ta.Intervall) AS calculated_time FROM ticket_zeiten tz LEFT JOIN Tickets ts ON tz.Tickets_ID = ts.ID LEFT JOIN Ticket t ON tz.Ticket_ID = t.ID LEFT JOIN Ticket_Art ta ON ta.ID = ts.Typ LEFT JOIN mitarbeiter mb ON tz.Mitarbeiter = mb.ID WHERE tz.Mitarbeiter = @userId AND (tz.Ticket_ID > 0 AND t.Sichtbar = 1) AND tz.Datum_von >= DATEADD(DAY, -6, GETDATE()) ) AS subquery; ";
            }
        }
    }
}
