/*
 * Builds a ticket board: one column per ticket status, each holding the first ten matching tickets
 * and a per-status total, plus later pages of one column through getTicketsWithOffset. Both
 * loaders assemble SQL text from the same fragment builders (ToIdList, EditorFilterSql,
 * getFormattedDateByFilterString) and run it through the injected ISQL. They map the rows to
 * BoardTicket and then attach employees, tasks and tag ids using three batch queries keyed on the
 * collected ticket ids. isMSSQL is set once from configuration and selects dialect-specific SQL
 * for ordering, row limits and time differences. Other methods write a ticket's position, reorder
 * status columns, list tags and sum logged time against a target time.
 */
using System.Data;
using System.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Models;
using Models.Extentions;
using Models.Interfaces;
using Models.Response;
using static System.Linq.Enumerable;

namespace Services;

public class BoardManager
{
    private readonly Helper helper;

    public ISQL Sql { get; set; }
    public TicketEditInfoManager TicketEditInfoManager { get; set; }
    public IConfiguration Configuration { get; }
    /// <summary>
    /// True only when the TicketsystemDBTypes value is exactly "MSSQL". Any other value, including
    /// a missing section (null), selects the other branch in every query: limit instead of top,
    /// TIMESTAMPDIFF instead of DATEDIFF, and different reads of flag and count columns.
    /// </summary>
    public bool isMSSQL { get; set; }
    public TicketSaveManager TicketSaveManager { get; }

    public BoardManager(ISQL sql, TicketEditInfoManager ticketEditInfoManager, IConfiguration configuration,
        Helper helper, TicketSaveManager ticketSaveManager)
    {
        TicketSaveManager = ticketSaveManager;
        this.helper = helper;
        Configuration = configuration;
        TicketEditInfoManager = ticketEditInfoManager;
        Sql = sql;
        // String == is case-sensitive, so a value such as "mssql" also yields false.
        isMSSQL = (configuration.GetSection("TicketsystemDBTypes").Value == "MSSQL");
    }

    /// <summary>
    /// Produces every column with its first ten tickets. The steps are: resolve the user filter,
    /// load the statuses, count the tickets per status, run one page query per status, and then
    /// enrich all collected tickets in three batch lookups. Any failing step before the enrichment
    /// returns that step's error, and the boards built so far are discarded.
    /// </summary>
    public async Task<QueryResponse<List<TicketBoard>>> getBoards(string selectedDate, string tags, string userIds,
        string searchText, string editorFilter)
    {
        // Required because the date fragment is built from this value. An empty or null string
        // would reach the default branch of getFormattedDateByFilterString, which expects two
        // underscore-separated parts.
        if (string.IsNullOrEmpty(selectedDate))
        {
            return new QueryResponse<List<TicketBoard>>(false, ResponseType.BadRequest,
                "Bitte geben Sie ein Datum an.");
        }

        // Orders by -t.sort desc, which means ascending sort with NULL last: sort values 1, 3 and
        // NULL come out as 1, 3, NULL. Ties then go Hoch before Mittel before the rest, and newest
        // LastUpdate comes first. On MSSQL, charindex returns 0 when the word is absent, so
        // ascending charindex('Niedrig') pushes Niedrig tickets last.
        var sortSQL = isMSSQL
            ? "order by -t.sort desc , charindex('Niedrig',t.Prioritaet) , charindex('Mittel',t.Prioritaet) , charindex('Hoch',t.Prioritaet), t.LastUpdate desc"
            : "order by -t.sort desc , t.Prioritaet = 'Hoch' desc , t.Prioritaet = 'Mittel' desc, t.LastUpdate desc";
        // Filters through the nmst alias, which both the count query and the page queries join.
        // The tag ids are reduced to integers by ToIdList before they are spliced in.
        var tagSQL = string.IsNullOrEmpty(tags) ? "" : "and nmst.Stichwort in (" + ToIdList(tags) + ")";
        string userIdsSQL = "";
        // With no user ids given, every mitarbeiter whose Art is not 255 (NULL counts as 0) is
        // used, so the in(...) filter always receives an explicit list.
        if (string.IsNullOrEmpty(userIds))
        {
            var allEmployees = await Sql.Select(
                "select id from mitarbeiter where COALESCE(Art, 0) != 255",
                new List<SqlParameter>());

            if (!allEmployees.Success)
            {
                return new QueryResponse<List<TicketBoard>>(false, ResponseType.InternalServerError,
                    allEmployees.Message);
            }

            // Comma-joins the ids of the rows; for example, ids 3, 7 and 12 become "3,7,12".
            userIdsSQL = string.Join(",", allEmployees.Data.Rows.Cast<DataRow>()
                .Select(row => row.DBValue("id", 0)));
        }
        else
        {
            userIdsSQL = ToIdList(userIds);
        }

        var searchSQL = string.IsNullOrEmpty(searchText) ? "" : "and t.Bezeichnung like @searchText";
        var editorFilterSql = EditorFilterSql(editorFilter);

        // The status list fixes which columns exist and their order. A failure here keeps the
        // response type reported by TicketEditInfoManager.
        var States = await TicketEditInfoManager.getAllTicketStates();
        if (!States.Success)
        {
            return new QueryResponse<List<TicketBoard>>(false, States.ResponseType, States.Message);
        }

        var countDic = new Dictionary<int, int>();
        // Counts distinct tickets per status under the same search, tag and user filters as the
        // page queries, but without the date and editor filters. TicketCount can therefore exceed
        // the tickets that can actually be listed for the column. Only tickets with at least one
        // ticket_bearbeiter row, and whose status is not flagged Geloescht, are counted.
        var countResult = await Sql.Select(
            "select t.Status_ID,COUNT(distinct t.ID) as count from ticket t left join ticket_bearbeiter tb on tb.Ticket = t.ID right join tickets ts on ts.TICKETID = t.ID left join nm_stichworte nmst on nmst.TicketsID = ts.ID left Join Ticket_Status tst on tst.ID = t.Status_ID join(select m.ID as MitarbeiterId, gm.Gruppe as GruppeId from mitarbeiter m left join gruppen_mitarbeiter gm on gm.Mitarbeiter= m.ID)as X on (x.MitarbeiterId = tb.Mitarbeiter or x.GruppeId = tb.Gruppe) " +
            $"where COALESCE(tst.Geloescht,0)=0 and t.Sichtbar = 1 and tb.ID is not null {searchSQL} {tagSQL} and X.MitarbeiterId in({userIdsSQL}) and t.Status_ID is not null Group by t.Status_ID;",
            [new SqlParameter("@searchText", "%" + searchText + "%")]);

        if (!countResult.Success)
        {
            return new QueryResponse<List<TicketBoard>>(false, countResult.ResponseType, countResult.Message);
        }

        foreach (DataRow countResultRow in countResult.Data.Rows)
        {
            // GROUP BY Status_ID yields one row per status, so Dictionary.Add never meets a
            // duplicate key. The count is read through the int/long overload, flagged by !isMSSQL.
            countDic.Add(countResultRow.DBValue<int>("Status_ID", 0),
                countResultRow.DBValue<int, long>("count", !isMSSQL, 0));
        }

        var Boards = new List<TicketBoard>();
        // One board is created per status, in the order the statuses were returned. A status with
        // no counted tickets falls back to the (0, 0) pair, so its TicketCount is 0; for example,
        // with counts {2: 5}, status 4 gets 0.
        foreach (var State in States.Data)
        {
            Boards.Add(new TicketBoard()
            {
                Id = State.Id,
                Label = State.Description,
                Tickets = new List<BoardTicket>(),
                TicketCount =
                    countDic.FirstOrDefault(dic => dic.Key == State.Id, new KeyValuePair<int, int>(0, 0)).Value
            });
        }

        List<string> queries = new();
        // Builds one query per board, capped at ten rows by TOP 10 on MSSQL or LIMIT 10 otherwise.
        // Later rows come from getTicketsWithOffset, which repeats the same SELECT and ORDER BY so
        // that its pages continue this list.
        for (int i = 0; i < Boards.Count; i++)
        {
            // HatSollzeit is 1 when any tickets row for the ticket has sollzeit > 0. The customer
            // shows Firma1 unless it is empty or NULL, in which case Suchbegriff is used. A NULL
            // sort becomes 9999, and GROUP BY collapses the duplicates that the employee and tag
            // joins produce. Under SQL Server, SELECT DISTINCT requires the ORDER BY expressions
            // to be in the select list, which is why minusSort and the charindex columns appear
            // here.
            queries.Add(
                $"SELECT DISTINCT {(isMSSQL ? "top 10" : "")} t.ID,t.Status_ID AS Status, CASE WHEN max_steps.max_id IS NULL THEN 0 ELSE 1 END AS HatSollzeit, t.TicketNr,t.Datum,t.Bezeichnung,t.Abgeschlossen,t.Prioritaet,-t.sort AS minusSort,t.LastUpdate, coalesce(NULLIF(a.Firma1, ''), a.Suchbegriff) as Suchbegriff, cast(COALESCE(t.sort,9999) as int) AS Sort,COUNT(DISTINCT ta.ID) AS Anzahl_Dateien " +
                $"{(isMSSQL ? ",charindex ('Niedrig',t.Prioritaet) as priorityIndexLow, charindex ('Mittel',t.Prioritaet) as priorityIndexMiddle, charindex ('Hoch',t.Prioritaet) as priorityIndexHigh  " : "")}FROM ticket t JOIN ticket_bearbeiter tb ON tb.Ticket=t.ID LEFT JOIN ticket_anhaenge ta ON ta.Ticket_ID=t.ID JOIN adressen a on t.Adresse = a.ID JOIN(SELECT m.ID AS'MitarbeiterId',gm.Gruppe AS'GruppeId' FROM mitarbeiter m LEFT JOIN gruppen_mitarbeiter gm ON gm.Mitarbeiter=m.ID)AS X ON(x.MitarbeiterId=tb.Mitarbeiter OR x.GruppeId=tb.Gruppe) LEFT JOIN ( SELECT TICKETID, MAX(ID) AS max_id  FROM tickets WHERE coalesce(sollzeit, 0) > 0 GROUP BY TICKETID) max_steps ON t.ID = max_steps.TICKETID LEFT JOIN tickets s ON s.TICKETID = t.ID LEFT JOIN nm_stichworte nmst ON nmst.TicketsID = s.ID " +
                $"WHERE t.Sichtbar=1 {searchSQL} AND t.Status_ID={Boards[i].Id} AND X.MitarbeiterId in({userIdsSQL}) {editorFilterSql} {getFormattedDateByFilterString(selectedDate)} {tagSQL} GROUP BY t.ID,t.Status_ID,t.TicketNr,t.Datum,t.Bezeichnung,t.LastUpdate,t.Abgeschlossen,t.sort,t.Prioritaet, a.Firma1, a.Suchbegriff, max_steps.max_id {sortSQL} {(!isMSSQL ? "limit 10" : "")}");
        }

        List<int> ticketIds = new List<int>();
        // The queries run one after another. The first failure returns at once, so the tickets
        // already read for other boards are dropped.
        foreach (var query in queries)
        {
            var result = await Sql.Select(query,
                [new SqlParameter("@searchText", "%" + searchText + "%")]);

            if (!result.Success)
            {
                return new QueryResponse<List<TicketBoard>>(false, result.ResponseType, result.Message);
            }

            foreach (DataRow row in result.Data.Rows)
            {
                // Collects the ids across all boards, so the enrichment below needs three queries
                // in total rather than three per board.
                ticketIds.Add(row.DBValue<int>("ID", 0));
                int StatusID = row.DBValue<int>("Status", 0);
                // Each query filters on a single Status_ID, so the row's Status matches the board
                // that the query was built for.
                var board = Boards.Find(b => { return b.Id == StatusID; });
                if (board.Id > 0)
                {
                    board.Tickets.Add(new BoardTicket(
                        ID: row.DBValue<int>("ID", 0),
                        Status: row.DBValue<int>("Status", 0),
                        Closed: row.DBValue<int, short>("Abgeschlossen", !isMSSQL, 0) == 1,
                        TicketNr: row.DBValue<string>("TicketNr"),
                        Date: row.DBValue<DateTime>("Datum"),
                        Description: row.DBValue<string>("Bezeichnung"),
                        Customer: row.DBValue<string>("Suchbegriff"),
                        LastUpdate: row.DBValue<DateTime>("LastUpdate"),
                        SortNumber: row.DBValue<int, long>("Sort", !isMSSQL, 0),
                        AttachmentCount: row.DBValue<int, long>("Anzahl_Dateien", !isMSSQL, 0),
                        Employees: new List<Models.Super.Person>(),
                        Priority: row.DBValue<string>("Prioritaet"),
                        HasTargetTime: row.DBValue<int>("HatSollzeit", 0) == 1
                    ));
                }
            }
        }

        // The related data is fetched once and distributed per ticket in memory.
        // getTicketEmployees, getTasks and getTagsByTickets return empty lists on failure, so a
        // failed lookup leaves tickets without that data instead of failing the response.
        var employeeList = await getTicketEmployees(ticketIds);

        foreach (var board in Boards)
        {
            foreach (var ticket in board.Tickets)
            {
                ticket.Employees = employeeList.Where(el => el.TicketId == ticket.Id).ToList<Models.Super.Person>();
            }
        }

        var workStepList = await getTasks(ticketIds);

        foreach (var board in Boards)
        {
            foreach (var ticket in board.Tickets)
            {
                // Where keeps the source order, so each ticket's tasks stay in the descending sort
                // order set by getTasks.
                ticket.Tasks = workStepList.Where(task => task.TicketID == ticket.Id).ToList();
            }
        }

        var tagList = await getTagsByTickets(ticketIds);

        foreach (var board in Boards)
        {
            foreach (var ticket in board.Tickets)
            {
                // Keeps only the tag ids (the pair values) that belong to this ticket.
                ticket.tags = tagList.Where(r => r.Key == ticket.Id).Select(r => r.Value).ToList();
            }
        }

        return new QueryResponse<List<TicketBoard>>(ResponseType.Success, Boards);
    }

    /// <summary>
    /// Loads ten more tickets for one column, starting after offset rows; an offset of 10 returns
    /// rows 11 to 20 of the same ordering that getBoards uses. A boardId of 0 is rejected. Unlike
    /// getBoards, selectedDate is not checked before it is used.
    /// </summary>
    public async Task<QueryResponse<List<BoardTicket>>> getTicketsWithOffset(int boardId, string selectedDate,
        int offset, string tags, string userIds, string searchText, string editorFilter)
    {
        if (boardId == 0)
        {
            return new QueryResponse<List<BoardTicket>>(false, ResponseType.BadRequest,
                "Bitte geben Sie einen Status an");
        }

        var sortSQL = isMSSQL
            ? "order by -t.sort desc , charindex('Niedrig',t.Prioritaet) , charindex('Mittel',t.Prioritaet) , charindex('Hoch',t.Prioritaet), t.LastUpdate desc"
            : "order by -t.sort desc , t.Prioritaet = 'Hoch' desc , t.Prioritaet = 'Mittel' desc, t.LastUpdate desc";
        // These fragments are built exactly as in getBoards, so that a page continues the same
        // filtered list.
        var tagSQL = string.IsNullOrEmpty(tags) ? "" : "and nmst.Stichwort in (" + ToIdList(tags) + ")";
        var searchSQL = string.IsNullOrEmpty(searchText) ? "" : "and t.Bezeichnung like @searchText";
        var editorFilterSql = EditorFilterSql(editorFilter);
        string userIdsSQL = "";
        if (string.IsNullOrEmpty(userIds))
        {
            var allEmployees = await Sql.Select(
                "select id from mitarbeiter where COALESCE(Art, 0) != 255",
                new List<SqlParameter>());

            if (!allEmployees.Success)
            {
                return new QueryResponse<List<BoardTicket>>(false, ResponseType.InternalServerError,
                    allEmployees.Message);
            }

            userIdsSQL = string.Join(",", allEmployees.Data.Rows.Cast<DataRow>()
                .Select(row => row.DBValue("id", 0)));
        }
        else
        {
            userIdsSQL = ToIdList(userIds);
        }

        // The SELECT matches getBoards, but the row limit comes from OFFSET/FETCH with @offset and
        // @limit parameters instead of TOP or LIMIT.
        string query =
            $"SELECT DISTINCT t.ID,t.Status_ID AS Status, CASE WHEN max_steps.max_id IS NULL THEN 0 ELSE 1 END AS HatSollzeit, t.TicketNr,t.Datum,t.Bezeichnung,t.Abgeschlossen,t.Prioritaet,-t.sort AS minusSort,t.LastUpdate, coalesce(NULLIF(a.Firma1, ''), a.Suchbegriff) as Suchbegriff, cast(COALESCE(t.sort,9999) as int) AS Sort,COUNT(DISTINCT ta.ID) AS Anzahl_Dateien " +
            $"{(isMSSQL ? ",charindex ('Niedrig',t.Prioritaet) as priorityIndexLow, charindex ('Mittel',t.Prioritaet) as priorityIndexMiddle, charindex ('Hoch',t.Prioritaet) as priorityIndexHigh  " : "")}FROM ticket t JOIN ticket_bearbeiter tb ON tb.Ticket=t.ID LEFT JOIN ticket_anhaenge ta ON ta.Ticket_ID=t.ID JOIN adressen a on t.Adresse = a.ID JOIN(SELECT m.ID AS'MitarbeiterId',gm.Gruppe AS'GruppeId' FROM mitarbeiter m LEFT JOIN gruppen_mitarbeiter gm ON gm.Mitarbeiter=m.ID)AS X ON(x.MitarbeiterId=tb.Mitarbeiter OR x.GruppeId=tb.Gruppe) LEFT JOIN ( SELECT TICKETID, MAX(ID) AS max_id  FROM tickets WHERE coalesce(sollzeit, 0) > 0 GROUP BY TICKETID) max_steps ON t.ID = max_steps.TICKETID LEFT JOIN tickets s ON s.TICKETID = t.ID LEFT JOIN nm_stichworte nmst ON nmst.TicketsID = s.ID " +
            $"WHERE t.Sichtbar=1 {searchSQL} AND t.Status_ID={boardId} AND X.MitarbeiterId in({userIdsSQL}) {editorFilterSql} {getFormattedDateByFilterString(selectedDate)} {tagSQL} GROUP BY t.ID,t.Status_ID,t.TicketNr,t.Datum,t.Bezeichnung,t.LastUpdate,t.Abgeschlossen,t.sort,t.Prioritaet, a.Firma1, a.Suchbegriff, max_steps.max_id {sortSQL} OFFSET @offset ROWS FETCH NEXT @limit ROWS ONLY";

        var tickets = new List<BoardTicket>();
        var tableResult = await Sql.Select(query,
            [new SqlParameter("@offset", offset), new SqlParameter("@limit", 10), new SqlParameter("@searchText", "%" + searchText + "%")]);

        if (!tableResult.Success)
        {
            return new QueryResponse<List<BoardTicket>>(false, tableResult.ResponseType, tableResult.Message);
        }

        List<int> ticketIds = new();
        foreach (DataRow row in tableResult.Data.Rows)
        {
            ticketIds.Add(row.DBValue<int>("ID", 0));
        }

        // The employees are looked up before the tickets are built, so they are attached in the
        // constructor instead of in a later pass.
        var employeeList = await getTicketEmployees(ticketIds);

        foreach (DataRow row in tableResult.Data.Rows)
        {
            tickets.Add(new BoardTicket(
                ID: row.DBValue<int>("ID", 0),
                Status: row.DBValue<int>("Status", 0),
                Closed: row.DBValue<int, short>("Abgeschlossen", !isMSSQL, 0) == 1,
                TicketNr: row.DBValue<string>("TicketNr"),
                Date: row.DBValue<DateTime>("Datum"),
                Description: row.DBValue<string>("Bezeichnung"),
                Customer: row.DBValue<string>("Suchbegriff"),
                LastUpdate: row.DBValue<DateTime>("LastUpdate"),
                SortNumber: row.DBValue<int, long>("Sort", !isMSSQL, 0),
                AttachmentCount: row.DBValue<int, long>("Anzahl_Dateien", !isMSSQL, 0),
                Employees: employeeList.Where(el => el.TicketId == row.DBValue<int>("ID", 0)).ToList<Models.Super.Person>(),
                Priority: row.DBValue<string>("Prioritaet"),
                HasTargetTime: row.DBValue<int>("HatSollzeit", 0) == 1
            ));
        }

        var workStepList = await getTasks(ticketIds);
        foreach (var ticket in tickets)
        {
            ticket.Tasks = workStepList.Where(task => task.TicketID == ticket.Id).ToList();
        }

        var tagList = await getTagsByTickets(ticketIds);

        foreach (var ticket in tickets)
        {
            ticket.tags = tagList.Where(r => r.Key == ticket.Id).Select(r => r.Value).ToList();
        }

        return new QueryResponse<List<BoardTicket>>(ResponseType.Success, tickets);
    }

    /// <summary>
    /// Returns one BoardEmployee per (employee, ticket) pair of direct assignments; DISTINCT
    /// removes repeated pairs. Because the join is on tb.Mitarbeiter, a ticket_bearbeiter row that
    /// only names a Gruppe contributes no employee. The ids are ints joined into the in(...) list.
    /// </summary>
    private async Task<List<BoardEmployee>> getTicketEmployees(List<int> ticketIds)
    {
        // An empty list returns early, since "in ()" would not be valid SQL. getTasks and
        // getTagsByTickets use the same guard.
        if (ticketIds.Count == 0)
        {
            return new List<BoardEmployee>();
        }

        List<BoardEmployee> employeeList = new List<BoardEmployee>();
        var result = await Sql.Select(
            "select DISTINCT m.ID, m.Name, m.Vorname, tb.Ticket from ticket_bearbeiter tb join mitarbeiter m on m.ID=tb.Mitarbeiter where tb.Ticket in (" +
            String.Join(",", ticketIds) + ")",
            new List<SqlParameter>());

        if (!result.Success)
        {
            return employeeList;
        }

        foreach (DataRow row in result.Data.Rows)
        {
            employeeList.Add(new BoardEmployee(
                ID: row.DBValue<int>("ID", 0),
                Firstname: row.DBValue<string>("Vorname"),
                Lastname: row.DBValue<string>("Name"),
                Ticket: row.DBValue<int>("Ticket", 0)
            ));
        }

        return employeeList;
    }

    /// <summary>
    /// Tasks belong to steps (tickets rows), and the steps belong to the ticket. The join through
    /// ts therefore maps each task to its ticket via TICKETID and keeps the step id as WorkstepId.
    /// Rows are ordered by sort, highest first.
    /// </summary>
    private async Task<List<WTask>> getTasks(List<int> ticketIds)
    {
        if (ticketIds.Count == 0)
        {
            return new List<WTask>();
        }

        var result = await Sql.Select(
            "SELECT tae.ID, tae.Bezeichnung, tae.Abgeschlossen, ts.TICKETID, tae.TicketsID, tae.sort  FROM taetigkeiten tae left join tickets ts on ts.ID=tae.TicketsID where ts.TICKETID in (" +
            String.Join(",", ticketIds) + ") order by Sort desc",
            new List<SqlParameter>());

        var list = new List<WTask>();
        if (!result.Success)
        {
            return list;
        }

        foreach (DataRow row in result.Data.Rows)
        {
            list.Add(new WTask()
            {
                ID = row.DBValue<int>("ID"),
                Description = row.DBValue<string>("Bezeichnung"),
                Checked = isMSSQL
                    ? row.DBValue<bool>("Abgeschlossen")
                    : row.DBValue<int, short>("Abgeschlossen", !isMSSQL, 0) == 1,
                TicketID = row.DBValue<int>("TICKETID"),
                WorkstepId = row.DBValue<int>("TicketsID"),
                OrderNumber = row.DBValue<int>("sort")
            });
        }

        return list;
    }

    /// <summary>
    /// Returns (ticket id, tag id) pairs. The WHERE on t.ID discards join rows whose step or ticket
    /// does not resolve, so only tags reachable through a ticket's steps remain.
    /// </summary>
    private async Task<List<KeyValuePair<int, int>>> getTagsByTickets(List<int> ticketIds)
    {
        if (ticketIds.Count == 0)
        {
            return new List<KeyValuePair<int, int>>();
        }

        var result = await Sql.Select(
            "SELECT t.ID as tID ,sw.ID as swID FROM stichworte sw RIGHT JOIN nm_stichworte nm ON nm.Stichwort=sw.ID LEFT JOIN tickets ts ON ts.ID=nm.TicketsID LEFT JOIN ticket t ON t.ID=ts.TICKETID WHERE t.ID in(" +
            String.Join(",", ticketIds) + ")",
            new List<SqlParameter>());

        var rowsList = new List<KeyValuePair<int, int>>();
        if (!result.Success)
        {
            return rowsList;
        }

        foreach (DataRow row in result.Data.Rows)
        {
            rowsList.Add(new KeyValuePair<int, int>(row.DBValue<int>("tID"), row.DBValue<int>("swID")));
        }

        return rowsList;
    }

    /// <summary>
    /// Writes the ticket's sort, status and closed flag in one statement, which is how a card is
    /// moved within or between columns. A ticketId of 0 is rejected before any database call.
    /// </summary>
    public async Task<QueryResponse<object>> updateTicketPosition(int ticketId, int newPosition, int status,
        bool closed)
    {
        if (ticketId == 0)
        {
            return new QueryResponse<object>(false, ResponseType.BadRequest, "Es wurde keine Ticket-Id angegeben.");
        }

        var success = await Sql.UpdateOrDelete(
            "Update ticket set sort = @sort, Status_ID = @status, Abgeschlossen = @closed where ID = @ticketId",
            [new SqlParameter("@ticketId", ticketId), new SqlParameter("@sort", newPosition),
                new SqlParameter("@status", status), new SqlParameter("@closed", closed)]);

        // Runs before the success check, so it is called whether or not the update above
        // succeeded.
        await TicketSaveManager.UpdateLastUpdate(ticketId, 0);

        if (!success)
        {
            return new QueryResponse<object>(false, ResponseType.InternalServerError,
                "Beim Updaten der Position ist leider ein Fehler aufgetreten. Bitte versuchen Sie es später erneut.");
        }

        return new QueryResponse<object>(ResponseType.Success, null);
    }

    private string getFormattedDateByFilterString(string selectedDate)
    {
        // The second condition admits the whole end day. A between whose upper bound is a bare
        // date stops at that day's midnight, so updates later that day would otherwise be missed.
        string filterSQL = "and (t.LastUpdate between '@Date1' and '@Date2' or cast(t.LastUpdate as Date) = '@Date2')";

        switch (selectedDate)
        {
            case "all":
                return "";
            case "today":
                // Compares only the date part, so any time on the current server day matches.
                return "and cast(t.LastUpdate as Date) = cast('" + DateTime.Now.ToString("yyyy-MM-dd") + "' as Date)";
            case "7Days":
                return filterSQL.Replace("@Date1", DateTime.Now.AddDays(-7).ToString("yyyy-MM-dd"))
                    .Replace("@Date2", DateTime.Now.ToString("yyyy-MM-dd"));
            case "30Days":
                return filterSQL.Replace("@Date1", DateTime.Now.AddDays(-30).ToString("yyyy-MM-dd"))
                    .Replace("@Date2", DateTime.Now.ToString("yyyy-MM-dd"));
            case "3Month":
                return
                    filterSQL.Replace("@Date1",
                            DateTime.Now.AddDays(-90).ToString("yyyy-MM-dd"))
                        .Replace("@Date2", DateTime.Now.ToString("yyyy-MM-dd"));
            case "6Month":
                return filterSQL.Replace("@Date1",
                            DateTime.Now.AddDays(-180).ToString("yyyy-MM-dd"))
                        .Replace("@Date2", DateTime.Now.ToString("yyyy-MM-dd"));
            case "12Month":
                return filterSQL.Replace("@Date1",
                            DateTime.Now.AddDays(-360).ToString("yyyy-MM-dd"))
                        .Replace("@Date2", DateTime.Now.ToString("yyyy-MM-dd"));
            default:
                // Any other value is read as a custom "start_end" range. Without an underscore,
                // arr[1] does not exist, and the indexer throws.
                var arr = selectedDate.Split("_");
                return filterSQL.Replace("@Date1", SanitizeDate(arr[0]))
                    .Replace("@Date2", SanitizeDate(arr[1]));
        }
    }

    /// <summary>
    /// Keeps only digits, '-', ':', ' ' and '.', so quotes, letters and other characters are
    /// removed before the text is placed inside a quoted SQL literal.
    /// </summary>
    private static string SanitizeDate(string date)
    {
        return new string(date.Where(ch => char.IsDigit(ch) || ch == '-' || ch == ':' || ch == ' ' || ch == '.')
            .ToArray());
    }

    /// <summary>
    /// Splits on commas, trims spaces and single quotes, and drops anything that is not an int. For
    /// example, "1, '5',x" becomes "1,5", and input with no valid ids becomes an empty string.
    /// </summary>
    private static string ToIdList(string ids)
    {
        return string.Join(",", ids.Split(',')
            .Select(id => int.TryParse(id.Trim().Trim('\''), out var value) ? (int?)value : null)
            .Where(id => id.HasValue)
            .Select(id => id.Value));
    }

    /// <summary>
    /// The editor filter of a board and of its next pages: only editors, only observers, or all.
    /// </summary>
    private static string EditorFilterSql(string editorFilter)
    {
        // The match is exact and case-sensitive, and any other value, including null, adds no
        // condition. In SQL, NULL <> 1 is not true, so "onlyEditor" also drops rows whose
        // Beobachter is NULL.
        return editorFilter == "onlyEditor" ? "AND tb.Beobachter <> 1"
            : editorFilter == "onlyViewer" ? "AND tb.Beobachter = 1"
            : "";
    }

    /// <summary>
    /// Lists only the stichworte with art 0, highest Sort first. A tag without a colour gets the
    /// fixed default passed to DBValue.
    /// </summary>
    public async Task<QueryResponse<List<TicketTag>>> getTags()
    {
        var result = await Sql.Select(
            "select ID, Bezeichnung, color from stichworte where art = 0 order by Sort desc", []);
        var resultRows = new List<TicketTag>();
        if (!result.Success)
        {
            return new QueryResponse<List<TicketTag>>(false, result.ResponseType, result.Message);
        }

        foreach (DataRow row in result.Data.Rows)
        {
            resultRows.Add(new TicketTag()
            {
                Id = row.DBValue("ID", 0),
                Description = row.DBValue<string>("Bezeichnung"),
                Color = row.DBValue<string>("color", "#6576AD")
            });
        }

        return new QueryResponse<List<TicketTag>>(ResponseType.Success, resultRows);
    }

    /// <summary>
    /// Maps status ids to new sort values in one UPDATE with a CASE expression. For example, {3: 1,
    /// 5: 2} becomes "Case ID when 3 then 1 when 5 then 2 End" with "where ID in (3,5)". Both keys
    /// and values are ints, so only numbers are spliced into the SQL text.
    /// </summary>
    public async Task<QueryResponse<object>> reorderBoards(Dictionary<int, int> boardList)
    {
        string caseOrder = "Case ID ";
        List<int> IDs = new List<int>();
        foreach (KeyValuePair<int, int> pair in boardList)
        {
            IDs.Add(pair.Key);
            caseOrder += $"when {pair.Key} then {pair.Value} ";
        }

        caseOrder += "End ";
        var result =
            await Sql.UpdateOrDelete(
                $"Update ticket_status Set sort = {caseOrder} where ID in ({String.Join(",", IDs)})", []);
        if (!result)
        {
            return new QueryResponse<object>(false, ResponseType.InternalServerError,
                "Beim Updaten der Reihenfolge ist leider ein Fehler aufgetreten. Bitte versuchen Sie es später erneut.");
        }

        return new QueryResponse<object>(ResponseType.Success, null);
    }

    /// <summary>
    /// Sums the logged time of the ticket's latest step that has a SollZeit and returns it next to
    /// that target. statusId is not used in the query and is only echoed in the result.
    /// </summary>
    public async Task<QueryResponse<BoardTargetTimeResponse>> GetTargetTime(int statusId, int ticketId)
    {
        // Measures each time entry in seconds, in the dialect chosen by isMSSQL.
        var timeDiffSQLCalc = isMSSQL ? "DATEDIFF(SECOND, tz.Datum_von, tz.Datum_bis)" : "TIMESTAMPDIFF(SECOND, tz.Datum_von, tz.Datum_bis)";
        
        // Each entry is rounded up to whole minutes and then up to a multiple of the interval
        // (CustomInterval, else the step type's Intervall). An interval below 1 is treated as 1
        // for the division only. For example, 125 s gives 3 min, and with interval 5 that becomes
        // ceil(3/5) = 1, times 5 = 5. Entries with Berechnet = 2 are excluded, and only one step
        // is selected, so at most one group results.
        string selectSQL =
            "SELECT CAST(SUM(CEILING(CEILING(" + timeDiffSQLCalc + " / 60.0) / CASE WHEN COALESCE(tz.CustomInterval, ta.Intervall) < 1 THEN 1 ELSE COALESCE(tz.CustomInterval, ta.Intervall) END) * COALESCE(tz.CustomInterval, ta.Intervall)) AS INT) AS currentTime, ts.SollZeit as targetTime FROM ticket_zeiten tz LEFT OUTER JOIN Tickets ts ON tz.Tickets_ID = ts.ID LEFT OUTER JOIN Ticket t ON tz.Ticket_ID = t.ID LEFT OUTER JOIN Ticket_Art ta ON ta.ID = ts.Typ WHERE t.ID = @ticketId AND(tz.Ticket_ID > 0 AND t.Sichtbar = 1) and COALESCE(tz.Berechnet, 0) <> 2 AND tz.Tickets_ID = (select MAX(ts.ID) from tickets ts where ts.TICKETID = t.ID AND ts.SollZeit is not NULL) GROUP by SollZeit; ";

        var tableResult = await Sql.Select(selectSQL, [new SqlParameter("@ticketId", ticketId)]);

        if (!tableResult.Success)
        {
            return new QueryResponse<BoardTargetTimeResponse>(false, tableResult.ResponseType,
                tableResult.Message);
        }


        // No qualifying entries means no row, and the ticket then reports zero for both the target
        // and the current time instead of an error.
        if (tableResult.Data.Rows.Count > 0)
        {
            return new QueryResponse<BoardTargetTimeResponse>(ResponseType.Success,
                new BoardTargetTimeResponse()
                {
                    StatusId = statusId,
                    TicketId = ticketId,
                    TargetTime = tableResult.Data.Rows[0].DBValue("targetTime", 0),
                    CurrentTime = tableResult.Data.Rows[0].DBValue<int, long>("currentTime", !isMSSQL, 0)
                });
        }
        else
        {
            return new QueryResponse<BoardTargetTimeResponse>(ResponseType.Success,
                new BoardTargetTimeResponse()
                {
                    StatusId = statusId,
                    TicketId = ticketId,
                    TargetTime = 0,
                    CurrentTime = 0
                });
        }
    }
}
