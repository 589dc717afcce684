using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Models.Dashboard;
using Models.Extentions;
using Models.Interfaces;
using Models.Response;

namespace Services
{
    /// <summary>
    /// Rows and items of the dashboard and their numbers and graphs. A schema (App_Dashboard) belongs
    /// to one employee (UserId) or, with UserId NULL, to everyone with see_dashboard; its rows
    /// (App_Dashboard_Rows) hold items (App_Dashboard_Items) addressed by their position in the row.
    /// </summary>
    public class DashboardManager
    {
        private readonly Helper helper;

        public ISQL Sql { get; set; }
        public bool isMSSQL { get; set; }

        public DashboardManager(ISQL sql, IConfiguration configuration, Helper helper)
        {
            this.helper = helper;
            Sql = sql;
            // Any value other than "MSSQL", a missing one included, counts as the other database
            // type.
            isMSSQL = configuration.GetSection("TicketsystemDBTypes").Value == "MSSQL";
            // DashboardSQLQueries keeps the flag on the type, so every new manager sets it for all
            // callers of those queries.
            DashboardSQLQueries.isMSSQL = isMSSQL;
        }

        /// <summary>
        /// The schema of the signed-in employee, else the one for all; without either a new one for
        /// all is made. Items holds every item of a row; the slots take the items of FULL, LEFT_TWO and
        /// RIGHT_TWO rows by position (0, 1, 2) in the order DashboardRow declares them.
        /// </summary>
        public async Task<QueryResponse<List<DashboardRow>>> GetDashboardSchema()
        {
            var dashboardId = await GetDashboardId();

            // -1 is GetDashboardId's mark for a failed lookup or a failed insert.
            if (dashboardId == -1)
            {
                return new(false, ResponseType.ServerSQLError, "Fehler beim Laden des Dashboards");
            }

            // Both selects run at once. results[0] holds the rows and results[1] the items, in the
            // order of this array. The join limits the items to rows of this schema.
            var results = await Task.WhenAll([
                Sql.Select("select ID, Bezeichnung, Type, Position from App_Dashboard_Rows where DashboardId = @dashboardId order by Position", [new("@dashboardId", dashboardId)]),
                Sql.Select("select i.* from App_Dashboard_Items i join App_Dashboard_Rows r on r.ID = i.RowId where r.DashboardId = @dashboardId order by i.Position", [new("@dashboardId", dashboardId)])
            ]);

            if (!results.All(result => result.Success))
            {
                return new(false, ResponseType.ServerSQLError, results.First(result => !result.Success).Message);
            }

            // NULL columns read as 0, so a missing type becomes the enum member with value 0. Only
            // AssignedEmployee keeps NULL as null.
            var items = results[1].Data.Rows.Cast<DataRow>().Select(dataRow => (RowId: dataRow.DBValue("RowId", 0), Item: new DashboardItem()
            {
                Id = dataRow.DBValue("ID", 0),
                ItemType = (DashboardItemType)dataRow.DBValue("ItemType", 0),
                functionType = (DashboardItemFunctionType)dataRow.DBValue("FunctionType", 0),
                Position = dataRow.DBValue("Position", 0),
                GraphType = (DashboardGraphType)dataRow.DBValue("GraphType", 0),
                AssignedEmployee = dataRow.DBValue<int?>("AssignedEmployee", null)
            })).ToList();

            var rows = new List<DashboardRow>();

            foreach (DataRow dataRow in results[0].Data.Rows)
            {
                var rowId = dataRow.DBValue("ID", 0);
                var type = (RowType)dataRow.DBValue("Type", 0);
                // Items keep the position order of the query, so Items lists a row's items by
                // position.
                var rowItems = items.Where(i => i.RowId == rowId).Select(i => i.Item).ToList();
                // The cast to DashboardItem? lets FirstOrDefault return null for an empty
                // position, instead of a default item with Position 0. Slots of another row type
                // stay null, so a LEFT_TWO row fills only its own three slots.
                DashboardItem? At(RowType slotType, int position) => type == slotType ? rowItems.Cast<DashboardItem?>().FirstOrDefault(i => i.Value.Position == position) : null;

                // Positions 0 and 1 are the stacked pair and 2 is the single item beside them.
                // That is ItemRight in a LEFT_TWO row and ItemLeft in a RIGHT_TWO row.
                rows.Add(new()
                {
                    Id = rowId,
                    Title = dataRow.DBValue<string>("Bezeichnung", null),
                    Type = type,
                    Position = dataRow.DBValue("Position", 0),
                    Items = rowItems,
                    Item = At(RowType.FULL, 0),
                    ItemLeftTop = At(RowType.LEFT_TWO, 0),
                    ItemLeftBottom = At(RowType.LEFT_TWO, 1),
                    ItemRight = At(RowType.LEFT_TWO, 2),
                    ItemRightTop = At(RowType.RIGHT_TWO, 0),
                    ItemRightBottom = At(RowType.RIGHT_TWO, 1),
                    ItemLeft = At(RowType.RIGHT_TWO, 2)
                });
            }

            return new(ResponseType.Ok, rows);
        }

        /// <summary>
        /// Number is the first figure of the type's queries. Percent: for open, closed and waiting
        /// tickets the share of today's among them, for edited tickets and booked minutes the change
        /// against yesterday; null when it would divide by 0. Without an employee the signed-in one counts.
        /// </summary>
        public async Task<QueryResponse<DashboardItem>> GetDashboardItemNumber(DashboardItemFunctionType functionType, int? employeeId = null)
        {
            // Only the five number types have queries. Every other type, graph types included,
            // ends in BadRequest.
            string[] queries = functionType switch
            {
                DashboardItemFunctionType.TICKET_NUMBER_OPEN => DashboardSQLQueries.TICKET_NUMBER_OPEN,
                DashboardItemFunctionType.TICKET_NUMBER_CLOSED => DashboardSQLQueries.TICKET_NUMBER_CLOSED,
                DashboardItemFunctionType.TICKET_NUMBER_WAITING => DashboardSQLQueries.TICKET_NUMBER_WAITING,
                DashboardItemFunctionType.TICKET_NUMBER_EDITING => DashboardSQLQueries.TICKET_NUMBER_EDITING,
                DashboardItemFunctionType.TIME_NUMBER_EMPLOYEE => DashboardSQLQueries.TIME_NUMBER_EMPLOYEE,
                _ => null
            };

            if (queries == null)
            {
                return new(false, ResponseType.BadRequest, "Angegebener Typ ist nicht erlaubt");
            }

            var userId = employeeId ?? helper.getIdFromJWT();
            // All queries of the type run at once with the same @userId. Task.WhenAll keeps their
            // order, so figures[i] belongs to queries[i].
            var results = await Task.WhenAll(queries.Select(query => Sql.Select(query, [new("@userId", userId)])));

            if (!results.All(result => result.Success))
            {
                return new(false, ResponseType.ServerSQLError, results.First(result => !result.Success).Message);
            }

            // Each query must return at least one row with a column count, and NULL counts as 0.
            // Both percent branches read figures[1], so every query array needs at least two
            // entries.
            var figures = results.Select(result => result.Data.Rows[0]["count"] is DBNull ? 0 : Convert.ToInt32(result.Data.Rows[0]["count"])).ToArray();
            // Edited tickets and minutes compare today with yesterday: 12 today and 8 yesterday
            // give (12 - 8) * 100 / 8 = 50.0. The other types give today's share of the total: 5
            // of 20 open gives 25.0.
            var againstYesterday = functionType is DashboardItemFunctionType.TICKET_NUMBER_EDITING or DashboardItemFunctionType.TIME_NUMBER_EMPLOYEE;

            // AssignedEmployee repeats the argument, so it stays null when the signed-in employee
            // was counted.
            return new(ResponseType.Ok, new DashboardItem()
            {
                ItemType = DashboardItemType.NUMBER,
                functionType = functionType,
                Number = figures[0],
                Percent = againstYesterday
                    ? (figures[1] == 0 ? null : (figures[0] - figures[1]) * 100.0 / figures[1])
                    : (figures[0] == 0 ? null : figures[1] * 100.0 / figures[0]),
                AssignedEmployee = employeeId
            });
        }

        /// <summary>
        /// GraphNumbers holds the seven days from six days ago up to today; a day without rows is 0.
        /// </summary>
        public async Task<QueryResponse<DashboardItem>> GetDashboardItemGraph(DashboardItemFunctionType functionType, int? employeeId = null)
        {
            // Only these two graph types have a query; all others end in BadRequest.
            string query = functionType switch
            {
                DashboardItemFunctionType.TICKET_GRAPH_EDITING => DashboardSQLQueries.TICKET_GRAPH_OPEN,
                DashboardItemFunctionType.TIME_GRAPH_EMPLOYEE => DashboardSQLQueries.TIME_GRAPH_EMPLOYEE,
                _ => null
            };

            if (query == null)
            {
                return new(false, ResponseType.BadRequest, "Angegebener Typ ist nicht erlaubt");
            }

            var result = await Sql.Select(query, [new("@userId", employeeId ?? helper.getIdFromJWT())]);

            if (!result.Success)
            {
                return new(false, ResponseType.ServerSQLError, result.Message);
            }

            // The columns of the first row, in query order, become the seven values, and NULL
            // counts as 0. The query must return at least one row.
            return new(ResponseType.Ok, new DashboardItem()
            {
                ItemType = DashboardItemType.GRAPH,
                functionType = functionType,
                GraphNumbers = result.Data.Rows[0].ItemArray.Select(value => value is DBNull ? 0 : Convert.ToDecimal(value)).ToList(),
                AssignedEmployee = employeeId
            });
        }

        /// <summary>
        /// The row goes into the schema GetDashboardSchema shows; its items come through CreateDashboardItem.
        /// </summary>
        public async Task<QueryResponse<DashboardRow>> CreateRow(DashboardRow row)
        {
            // Enum.IsDefined rejects numbers that fit RowType but name no member, such as a stray
            // value from a request body.
            if (!Enum.IsDefined(row.Type))
            {
                return new(false, ResponseType.BadRequest, "Unbekannter Zeilentyp");
            }

            var dashboardId = await GetDashboardId();

            // No insert is tried without a schema, so the one check below covers both failures.
            var insertedId = dashboardId == -1 ? -1 : await Sql.Insert("insert into App_Dashboard_Rows (DashboardId, Bezeichnung, Type, Position) values (@dashboardId, @title, @type, @position)", [
                new("@dashboardId", dashboardId),
                new("@title", (object)row.Title ?? DBNull.Value),
                new("@type", (int)row.Type),
                new("@position", row.Position)
            ]);

            if (insertedId == -1)
            {
                return new(false, ResponseType.ServerSQLError, "Fehler beim Erstellen der Zeile");
            }

            // The new row holds no items yet. Its Position is stored as sent, without a check
            // against other rows.
            row.Id = insertedId;
            row.Items = [];

            return new(ResponseType.Created, row);
        }

        public async Task<QueryResponse<DashboardRow>> UpdateDashboardRow(DashboardRow row)
        {
            if (!Enum.IsDefined(row.Type))
            {
                return new(false, ResponseType.BadRequest, "Unbekannter Zeilentyp");
            }

            // Null means the row exists; otherwise its status and message are passed on.
            var found = await FindRow(row.Id);

            if (found != null)
            {
                return new(false, found.ResponseType, found.Message);
            }

            var success = await Sql.UpdateOrDelete("update App_Dashboard_Rows set Bezeichnung = @title, Type = @type, Position = @position where ID = @rowId", [
                new("@rowId", row.Id),
                new("@title", (object)row.Title ?? DBNull.Value),
                new("@type", (int)row.Type),
                new("@position", row.Position)
            ]);

            if (!success)
            {
                return new(false, ResponseType.ServerSQLError, "Fehler beim Aktualisieren der Zeile");
            }

            return new(ResponseType.Ok, row);
        }

        /// <summary>
        /// Deletes the row with its items.
        /// </summary>
        public async Task<QueryResponse<object>> DeleteDashboardRow(int rowId)
        {
            var found = await FindRow(rowId);

            if (found != null)
            {
                return found;
            }

            // Both deletes run at once, not as one transaction. When one fails, the other may
            // already have taken effect.
            var deletes = await Task.WhenAll([
                Sql.UpdateOrDelete("delete from App_Dashboard_Items where RowId = @rowId", [new("@rowId", rowId)]),
                Sql.UpdateOrDelete("delete from App_Dashboard_Rows where ID = @rowId", [new("@rowId", rowId)])
            ]);

            if (deletes.Any(succeeded => !succeeded))
            {
                return new(false, ResponseType.ServerSQLError, "Fehler beim Löschen der Zeile");
            }

            return new(ResponseType.Ok, null);
        }

        /// <summary>
        /// Puts the item at a free position of an existing row.
        /// </summary>
        public async Task<QueryResponse<DashboardItem>> CreateDashboardItem(DashboardItem item, int rowId, int position)
        {
            var found = await FindRow(rowId);

            if (found != null)
            {
                return new(false, found.ResponseType, found.Message);
            }

            // Any item already at this row and position makes the request a Conflict.
            var taken = await FindItem(rowId, position);

            if (!taken.Success)
            {
                return new(false, ResponseType.ServerSQLError, taken.Message);
            }

            if (taken.Data.Rows.Count > 0)
            {
                return new(false, ResponseType.Conflict, "An dieser Position ist bereits ein Item");
            }

            var insertedId = await Sql.Insert("insert into App_Dashboard_Items (RowId, Position, ItemType, FunctionType, GraphType, AssignedEmployee) values (@rowId, @position, @itemType, @functionType, @graphType, @assignedEmployee)", [
                new("@rowId", rowId),
                new("@position", position),
                new("@itemType", (int)item.ItemType),
                new("@functionType", (int)item.functionType),
                new("@graphType", (int)item.GraphType),
                new("@assignedEmployee", (object)item.AssignedEmployee ?? DBNull.Value)
            ]);

            if (insertedId == -1)
            {
                return new(false, ResponseType.ServerSQLError, "Fehler beim Erstellen des Items");
            }

            item.Id = insertedId;
            // The position from the arguments wins over any Position in the body.
            item.Position = position;

            return new(ResponseType.Created, item);
        }

        public async Task<QueryResponse<object>> DeleteDashboardItem(int rowId, int position)
        {
            // The answer is NotFound when nothing sits at that row and position.
            var found = await FindItem(rowId, position);

            if (!found.Success)
            {
                return new(false, ResponseType.ServerSQLError, found.Message);
            }

            if (found.Data.Rows.Count == 0)
            {
                return new(false, ResponseType.NotFound, "Das Item existiert nicht");
            }

            if (!await Sql.UpdateOrDelete("delete from App_Dashboard_Items where RowId = @rowId and Position = @position", [new("@rowId", rowId), new("@position", position)]))
            {
                return new(false, ResponseType.ServerSQLError, "Fehler beim Löschen des Items");
            }

            return new(ResponseType.Ok, null);
        }

        /// <summary>
        /// Id of the signed-in employee's schema, else of the one for all, which is made when missing; -1 on error.
        /// </summary>
        private async Task<int> GetDashboardId()
        {
            // COALESCE(UserId, 0) DESC puts the employee's own schema before the shared one. For
            // user 7 the order is 7, then NULL as 0, so Rows[0] is the employee's own.
            var result = await Sql.Select("select ID from App_Dashboard where (UserId = @userId or UserId is NULL) order by COALESCE(UserId, 0) DESC", [new("@userId", helper.getIdFromJWT())]);

            if (!result.Success)
            {
                return -1;
            }

            if (result.Data.Rows.Count > 0)
            {
                return result.Data.Rows[0].DBValue("ID", 0);
            }

            // Only a shared schema is ever made here. The new ID, or -1 on failure, is returned as
            // is.
            return await Sql.Insert("insert into App_Dashboard (UserId) values (NULL)", []);
        }

        /// <summary>
        /// Null when the row exists, else the failure to answer with.
        /// </summary>
        private async Task<QueryResponse<object>> FindRow(int rowId)
        {
            var result = await Sql.Select("select ID from App_Dashboard_Rows where ID = @rowId", [new("@rowId", rowId)]);

            if (!result.Success)
            {
                return new(false, ResponseType.ServerSQLError, result.Message);
            }

            return result.Data.Rows.Count == 0 ? new(false, ResponseType.NotFound, "Die Zeile existiert nicht") : null;
        }

        private Task<QueryResponse<DataTable>> FindItem(int rowId, int position)
        {
            return Sql.Select("select ID from App_Dashboard_Items where RowId = @rowId and Position = @position", [new("@rowId", rowId), new("@position", position)]);
        }
    }
}
