/*
 * Reads and writes board templates, each stored as one App_Boards row plus child rows keyed by
 * BoardId in four tables: tags, employees, card-view flags and status view. A template whose
 * UserId is NULL is public; otherwise it belongs to the user id from helper.getIdFromJWT(), which
 * also decides which templates the list query returns. Creation inserts the main row first because
 * its returned id is the BoardId every child row needs. Deletion runs all five table deletes at
 * once. UpdateBoardTemplate changes only the main row, and UpdateBoardTemplateFilter replaces one
 * child table by deleting its rows and inserting new ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Configuration;
using Models;
using Models.Extentions;
using Models.Interfaces;
using Models.Response;
using System.Threading.Tasks;
using Models.Super;

namespace Services
{
    public class BoardTemplateManager(ISQL sql, IConfiguration configuration, Helper helper, TicketSaveManager ticketSaveManager)
    {
        private readonly Helper helper = helper;
        public ISQL Sql { get; set; } = sql;
        public TicketEditInfoManager? TicketEditInfoManager { get; set; }
        public IConfiguration Configuration { get; } = configuration;
        /// <summary>
        /// True only when the "TicketsystemDBTypes" configuration value equals "MSSQL" exactly; a
        /// missing section yields null and so false.
        /// </summary>
        public bool isMSSQL { get; set; } = configuration.GetSection("TicketsystemDBTypes").Value == "MSSQL";

        public TicketSaveManager TicketSaveManager { get; } = ticketSaveManager;

        public async Task<QueryResponse<List<BoardTemplateBase>>> GetBoardTemplates()
        {
            // Returns the caller's own templates plus the public ones (UserId NULL). COALESCE maps
            // NULL to 0, so with user ids above zero the descending order puts the caller's
            // templates before the public ones.
            var boardQuery = @"select ID, Bezeichnung, Icon, UserId from App_Boards where (UserId = @userId or UserId is NULL) order by COALESCE(UserId, 0) DESC";

            var boardQueryResult = await Sql.Select(boardQuery, [new("@userId", this.helper.getIdFromJWT())]);

            // A failed select returns the SQL error message and no list, not a partial one.
            if (!boardQueryResult.Success)
            {
                return new(false, ResponseType.ServerSQLError, boardQueryResult.Message);
            }

            var boardTemplates = new List<BoardTemplateBase>();

            foreach (System.Data.DataRow dataRow in boardQueryResult.Data.Rows)
            {
                boardTemplates.Add(new() {
                    Id = dataRow.DBValue("ID", 0),
                    Name = dataRow.DBValue<string>("Bezeichnung", null),
                    Icon = dataRow.DBValue<string>("Icon", null),
                    Public = dataRow.DBValue("UserId", 0) == 0
                });
            }

            return new(ResponseType.Ok, boardTemplates);
        }

        public async Task<QueryResponse<BoardTemplate>> GetBoardTemplate(int id)
        {
            // The five selects run concurrently, and the results array follows the order written
            // here: 0 main row, 1 tags, 2 employees, 3 card view, 4 status view. The indexes used
            // below depend on this order.
            var results = await Task.WhenAll([
                Sql.Select("select * from App_Boards where ID = @boardId", [new("@boardId", id)]),
                Sql.Select("select s.id, s.Bezeichnung, s.color from Stichworte s join App_Boards_Tags abt on s.ID = abt.TagId where BoardId = @boardId", [new("@boardId", id)]),
                Sql.Select("select m.ID, m.Name, m.Vorname from mitarbeiter m join App_Boards_Employees e on e.UserId = m.ID where e.BoardId = @boardId", [new("@boardId", id)]),
                Sql.Select("select * from App_Boards_Views where BoardId = @boardId", [new("@boardId", id)]),
                Sql.Select("select absv.StatusId, absv.Active, ts.Bezeichnung from App_Boards_Status_View absv join Ticket_Status ts on ts.ID = absv.StatusId where BoardId = @boardId", [new("@boardId", id)]),
            ]);

            // If any of the five queries failed, the message of the first failed one in array
            // order is returned.
            if (!results.All(result => result.Success)) {
                return new(false, ResponseType.ServerSQLError, results.First(t => !t.Success).Message);
            }

            // Only the main row decides NotFound; empty child tables just give empty lists.
            if (results[0].Data.Rows.Count == 0) {
                return new(false, ResponseType.NotFound, "Das von Ihnen angeforderte Template existiert nicht");
            }

            var boardMainRow = results[0].Data.Rows[0];

            // Id comes from the argument rather than the row; adjustColor falls back to false and
            // the text fields to null.
            var boardTemplate = new BoardTemplate() {
                Id = id,
                Name = boardMainRow.DBValue<string>("Bezeichnung", null),
                Icon = boardMainRow.DBValue<string>("Icon", null),
                Public = boardMainRow.DBValue("UserId", 0) == 0,
                Colored = boardMainRow.DBValue("adjustColor", false),
                EditorFilter = boardMainRow.DBValue<string>("editorFilter", null),
                Tags = [],
                Employees = [],
                BoardCardView = [],
                BoardStatusViewSelect = []
            };

            foreach (System.Data.DataRow dataRow in results[1].Data.Rows) {
                boardTemplate.Tags.Add(new()
                {
                    Id = dataRow.DBValue("id", 0),
                    Description = dataRow.DBValue<string>("Bezeichnung", null),
                    Color = dataRow.DBValue<string>("color", null)
                });
            }

            foreach (System.Data.DataRow dataRow in results[2].Data.Rows) {
                boardTemplate.Employees.Add(new()
                {
                    id = dataRow.DBValue("ID", 0),
                    firstName = dataRow.DBValue<string>("Vorname", null),
                    lastName = dataRow.DBValue<string>("Name", null),
                });
            }

            // Expects at least one App_Boards_Views row for the board, which CreateBoardTemplate
            // inserts; only the first row is read.
            var boardCardViewRow = results[3].Data.Rows[0];

            // The eight card-view entries pair a display name with a column, and each flag
            // defaults to true when the column value is missing. CreateBoardTemplate and
            // UpdateBoardTemplateFilter find these flags by the same names, so renaming one here
            // makes those lookups miss and store true.
            boardTemplate.BoardCardView.Add(new() {
                    Name = "Tags",
                    Active = boardCardViewRow.DBValue("Tags", true)
            });

            boardTemplate.BoardCardView.Add(new() {
                Name = "Priorität",
                Active = boardCardViewRow.DBValue("Priority", true)
            });

            boardTemplate.BoardCardView.Add(new() {
                Name = "Ticketnummer",
                Active = boardCardViewRow.DBValue("TicketNumber", true)
            });

            boardTemplate.BoardCardView.Add(new() {
                Name = "Kunde",
                Active = boardCardViewRow.DBValue("Customer", true)
            });

            boardTemplate.BoardCardView.Add(new() {
                Name = "Tätigkeiten",
                Active = boardCardViewRow.DBValue("Activities", true)
            });
            
            boardTemplate.BoardCardView.Add(new() {
                Name = "Mitarbeiter",
                Active = boardCardViewRow.DBValue("Employees", true)
            });

            boardTemplate.BoardCardView.Add(new() {
                Name = "Anhänge",
                Active = boardCardViewRow.DBValue("Attachments", true)
            });

            boardTemplate.BoardCardView.Add(new() {
                Name = "Soll/Ist-Zeit",
                Active = boardCardViewRow.DBValue("TargetCurrentTime", true)
            });

            // Only statuses that have a row in App_Boards_Status_View for this board appear, each
            // with its stored Active flag.
            foreach (System.Data.DataRow dataRow in results[4].Data.Rows) {
                boardTemplate.BoardStatusViewSelect.Add(new()
                {
                    Id = dataRow.DBValue("StatusId", 0),
                    Name = dataRow.DBValue<string>("Bezeichnung", null),
                    Active = dataRow.DBValue("Active", false)
                });
            }

            return new(ResponseType.Ok, boardTemplate);
        }

        public async Task<QueryResponse<BoardTemplate>> CreateBoardTemplate(BoardTemplate boardTemplate)
        {
            // @Setup: Erstelle Board
            // @Setup: Bezeichnung, Icon, UserId
            var insertBoardId = await Sql.Insert("insert into App_Boards (Bezeichnung, Icon, UserId, editorFilter, adjustColor) values (@name, @icon, @userId, @editorFilter, @adjustColor)", [
                new("@name", boardTemplate.Name),
                new("@icon", boardTemplate.Icon),
                new("@editorFilter", boardTemplate.EditorFilter),
                new("@userId", boardTemplate.Public ? DBNull.Value : this.helper.getIdFromJWT()),
                new("@adjustColor", boardTemplate.Colored)
            ]);

            // Stops before any child row is written, so a failed main insert leaves nothing
            // behind.
            if (insertBoardId == -1) {
                return new(false, ResponseType.ServerSQLError, "Unbekannter Fehler beim erstellen der Board Template");
            }

            // Tag and employee links are inserted one after another, and their return values are
            // not checked, so a failed link still ends in Ok.
            if (boardTemplate.Tags.Count > 0) {
                foreach(var tag in boardTemplate.Tags) {
                    await Sql.Insert("insert into App_Boards_Tags (TagId, BoardId) values (@tagId, @boardId)", [
                        new("@tagId", tag.Id),
                        new("@boardId", insertBoardId)
                    ]);
                }
            }

            if (boardTemplate.Employees.Count > 0) {
                foreach(var employee in boardTemplate.Employees) {
                    await Sql.Insert("insert into App_Boards_Employees (UserId, BoardId) values (@employeeId, @boardId)", [
                        new("@employeeId", employee.id),
                        new("@boardId", insertBoardId)
                    ]);
                }
            }

            // Flags are taken from the request by display name; any entry that is absent is stored
            // as true. For example, a list holding only "Kunde" with Active false stores Customer
            // false and the other seven columns true.
            await Sql.Insert("insert into App_Boards_Views (Tags, Priority, TicketNumber, Customer, Activities, Employees, Attachments, TargetCurrentTime, BoardId) values (@tags, @priority, @ticketNumber, @customer, @activities, @employees, @attachments, @targetCurrentTime, @boardId)", [
                new("@tags", boardTemplate.BoardCardView.Find(x => x.Name == "Tags")?.Active ?? true),
                new("@priority", boardTemplate.BoardCardView.Find(x => x.Name == "Priorität")?.Active ?? true),
                new("@ticketNumber", boardTemplate.BoardCardView.Find(x => x.Name == "Ticketnummer")?.Active ?? true),
                new("@customer", boardTemplate.BoardCardView.Find(x => x.Name == "Kunde")?.Active ?? true),
                new("@activities", boardTemplate.BoardCardView.Find(x => x.Name == "Tätigkeiten")?.Active ?? true),
                new("@employees", boardTemplate.BoardCardView.Find(x => x.Name == "Mitarbeiter")?.Active ?? true),
                new("@attachments", boardTemplate.BoardCardView.Find(x => x.Name == "Anhänge")?.Active ?? true),
                new("@targetCurrentTime", boardTemplate.BoardCardView.Find(x => x.Name == "Soll/Ist-Zeit")?.Active ?? true),
                new("@boardId", insertBoardId)
            ]);

            // Status rows are started together and awaited as a group; their returned ids are not
            // inspected.
            var statusQueries = new List<Task<int>>();

            foreach (BoardStatusViewSelect status in boardTemplate.BoardStatusViewSelect) {
                statusQueries.Add(Sql.Insert("insert into App_Boards_Status_View (BoardId, StatusId, Active) values (@boardId, @statusId, @active)", [
                    new("@boardId", insertBoardId),
                    new("@statusId", status.Id),
                    new("@active", status.Active)
                ]));
            }

            await Task.WhenAll(statusQueries);

            // The request object itself gets the new id and is returned as the created template.
            boardTemplate.Id = insertBoardId;

            return new(ResponseType.Ok, boardTemplate);
        }

        public async Task<QueryResponse<object>> DeleteBoardTemplate(int id)
        {
            // All five deletes run concurrently with no order between the main row and its child
            // rows. A failure in one does not stop the others, so an error response can follow a
            // partial deletion.
            var deletes = await Task.WhenAll([
                Sql.UpdateOrDelete("Delete from App_Boards where ID = @boardId", [new("@boardId", id)]),
                Sql.UpdateOrDelete("Delete from App_Boards_Tags where BoardId = @boardId", [new("@boardId", id)]),
                Sql.UpdateOrDelete("Delete from App_Boards_Employees where BoardId = @boardId", [new("@boardId", id)]),
                Sql.UpdateOrDelete("Delete from App_Boards_Views where BoardId = @boardId", [new("@boardId", id)]),
                Sql.UpdateOrDelete("Delete from App_Boards_Status_View where BoardId = @boardId", [new("@boardId", id)])
            ]);

            // Each UpdateOrDelete result is a bool, and any false turns the whole call into a
            // ServerSQLError.
            if (deletes.Any(succeded => !succeded)) {
                return new(false, ResponseType.ServerSQLError, "Fehler beim löschen der Board Templates");
            }

            // Success carries no data.
            return new(ResponseType.Ok, null);
        }

        public async Task<QueryResponse<BoardTemplate>> UpdateBoardTemplate(int id, BoardTemplate boardTemplate)
        {
            // @Setup: Update Board
            List<System.Data.SqlClient.SqlParameter> updateParams =
            [
                new("@boardId", id),
                new("@name", boardTemplate.Name),
                new("@icon", boardTemplate.Icon),
                new("@editorFilter", boardTemplate.EditorFilter),
                new("@userId", boardTemplate.Public ? DBNull.Value : this.helper.getIdFromJWT()),
                new("@adjustColor", boardTemplate.Colored)
            ];

            // Touches only the App_Boards row; tags, employees, card view and status view change
            // only through UpdateBoardTemplateFilter. Setting Public to false makes the caller the
            // owner, even of another user's template.
            var success = await Sql.UpdateOrDelete("Update App_Boards set Bezeichnung = @name, Icon = @icon, editorFilter = @editorFilter, UserId = @userId, adjustColor = @adjustColor where ID = @boardId", updateParams);

            if (!success) {
                return new(false, ResponseType.ServerSQLError, "Fehler beim aktualisieren der Board Template.");
            }

            // Returns the request object as sent; its Id is not set from the id argument.
            return new(ResponseType.Ok, boardTemplate);
        }

        /// <summary>
        /// Replaces one child table of a board: deletes all of its rows, then inserts rows built
        /// from data. T must match the filter: Tags needs List&lt;TicketTag&gt;, Employees
        /// List&lt;Employee&gt;, StatusViewSelect List&lt;BoardStatusViewSelect&gt; and CardView
        /// List&lt;BoardCardView&gt;.
        /// </summary>
        public async Task<QueryResponse<List<T>>> UpdateBoardTemplateFilter<T>(BoardTemplateUpdateFilter filter, int boardId, List<T> data)
        {
            var deleteParams = new List<System.Data.SqlClient.SqlParameter>() { new("@boardId", boardId) };

            var tableName = "";

            // The table name comes only from this switch, so the text joined into the delete
            // statement below is always one of four fixed names. An unknown filter returns
            // ModelStateError before anything is deleted.
            switch (filter) {
                case BoardTemplateUpdateFilter.Tags:
                    tableName = "App_Boards_Tags";
                    break;
                case BoardTemplateUpdateFilter.Employees:
                    tableName = "App_Boards_Employees";
                    break;
                case BoardTemplateUpdateFilter.StatusViewSelect:
                    tableName = "App_Boards_Status_View";
                    break;
                case BoardTemplateUpdateFilter.CardView:
                    tableName = "App_Boards_Views";
                    break;
                default:
                    return new(false, ResponseType.ModelStateError, "Unbekannter Filtertyp");
            }

            var deleteQuery = "delete from " + tableName + " where BoardId = @boardid";

            // The old rows are deleted before any insert starts; if the delete fails, the method
            // returns and nothing is inserted.
            var deleteSuccess = await Sql.UpdateOrDelete(deleteQuery, deleteParams);

            if (!deleteSuccess) {
                return new(false, ResponseType.ServerSQLError, "Fehler beim löschen der alten Tags");
            }

            // Each insert task returns the new row id or -1; all are awaited together at the end.
            var inserts = new List<Task<int>>();

            switch (filter) {
                case BoardTemplateUpdateFilter.Tags:
                    // Matches on the runtime type of data. A list of another type matches no case
                    // and adds no inserts, so the table is left empty and the method still returns
                    // Ok.
                    switch (data) {
                        case List<TicketTag>:
                            // An empty list also leaves the table empty, which removes every tag
                            // from the board.
                            foreach(var item in (data as List<TicketTag>)!) {
                                inserts.Add(Sql.Insert("insert into App_Boards_Tags (TagId, BoardId) values (@tagId, @boardId)", [
                                    new("@tagId", item.Id),
                                    new("@boardId", boardId)
                                ]));
                            }
                            break;
                    }
                    break;
                case BoardTemplateUpdateFilter.Employees:
                    switch (data) {
                        case List<Employee>:
                            foreach(var item in (data as List<Employee>)!) {
                                inserts.Add(Sql.Insert("insert into App_Boards_Employees (UserId, BoardId) values (@userId, @boardId)", [
                                    new("@userId", item.id),
                                    new("@boardId", boardId)
                                ]));
                            }
                            break;
                    }
                    break;
                case BoardTemplateUpdateFilter.StatusViewSelect:
                    switch (data) {
                        case List<BoardStatusViewSelect>:
                            // Each status becomes its own row with its Active flag, the same
                            // layout that CreateBoardTemplate writes.
                            foreach(var item in (data as List<BoardStatusViewSelect>)!) {
                                inserts.Add(Sql.Insert("insert into App_Boards_Status_View (BoardId, StatusId, Active) values (@boardId, @statusId, @active)", [
                                    new("@boardId", boardId),
                                    new("@statusId", item.Id),
                                    new("@active", item.Active)
                                ]));
                            }
                            break;
                    }
                    break;
                case BoardTemplateUpdateFilter.CardView:
                    switch (data) {
                        case List<BoardCardView>:
                            // The card view is stored as a single row for the whole board, not one
                            // row per entry, so the list is reduced to one insert.
                            var cardView = (data as List<BoardCardView>)!;
                            
                            inserts.Add(Sql.Insert("insert into App_Boards_Views (BoardId, Tags, Priority, TicketNumber, Customer, Activities, Employees, Attachments, TargetCurrentTime) values (@boardId, @tags, @priority, @ticketNumber, @customer, @activities, @employees, @attachments, @targetCurrentTime)", [
                                new("@boardId", boardId),
                                new("@tags", cardView.Find(x => x.Name == "Tags")?.Active ?? true),
                                new("@priority", cardView.Find(x => x.Name == "Priorität")?.Active ?? true),
                                new("@ticketNumber", cardView.Find(x => x.Name == "Ticketnummer")?.Active ?? true),
                                new("@customer", cardView.Find(x => x.Name == "Kunde")?.Active ?? true),
                                new("@activities", cardView.Find(x => x.Name == "Tätigkeiten")?.Active ?? true),
                                new("@employees", cardView.Find(x => x.Name == "Mitarbeiter")?.Active ?? true),
                                new("@attachments", cardView.Find(x => x.Name == "Anhänge")?.Active ?? true),
                                new("@targetCurrentTime", cardView.Find(x => x.Name == "Soll/Ist-Zeit")?.Active ?? true)
                            ]));

                            break;
                    }
                    break;
            }

            // Any -1 from an insert yields an error, but the earlier delete is not undone, so the
            // table may keep only the rows whose inserts succeeded.
            if ((await Task.WhenAll(inserts)).Any(r => r == -1)) {
                return new(false, ResponseType.ServerSQLError, "Fehler: Nicht alle Filtereinträge wurden erfolgreich gespeichert");
            }

            // Returns the input list unchanged, without the ids of the inserted rows.
            return new(ResponseType.Ok, data);
        }
    }
}
