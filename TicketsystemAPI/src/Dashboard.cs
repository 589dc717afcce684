/*
 * Exposes a dashboard under api/Dashboard: reading its row schema, computing number and graph
 * items by function type, and creating, updating or deleting rows and the items at positions
 * inside them. Each action awaits one DashboardManager call and converts the returned
 * QueryResponse through handleQueryResponse. Items are addressed by a row id plus a position, so
 * creating and deleting an item use the same route with different verbs. The see_dashboard role
 * set on the class guards all actions.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Models.Dashboard;
using Models.Response;
using Services;
using Swashbuckle.AspNetCore.Annotations;
using Models.Swagger;

namespace TicketsystemAPI.Controllers;
/// <summary>
/// Routing and versioning work as on the other controllers. The class-level Authorize applies to
/// each action, since none adds its own attribute.
/// </summary>
[Route("api/[controller]")]
[ApiController]
[ApiVersion("1.0")]
[Authorize(Roles = "see_dashboard")]
public class Dashboard : ControllerBase
{
    /// <summary>
    /// Set once in the constructor; every action delegates to it.
    /// </summary>
    public DashboardManager DashboardManager { get; }
    public Helper Helper { get; }


    /// <summary>
    /// Erzeugt ein Dashboard von Erlaubnis des Benutzers;
    /// </summary>
    /// <param name="dashboardManager"></param>
	public Dashboard(DashboardManager dashboardManager, Helper helper)
    {
        this.DashboardManager = dashboardManager;
        this.Helper = helper;
    }


    /// <summary>
    /// Gibt das Schema zu einem Dashboard zurück, zu erst wird es für den angemeldeten Benutzer gesucht, sollte es nicht gefunden werden wird für alle gesucht, wird kein passendes Schema gefunden wird eine neue Schema für alle mit Erlaubnis ge
    /// </summary>
    /// <returns></returns>
    [HttpGet]
    [SwaggerOperation(Summary = "Gibt das Dashboardschema zurück", Tags = new[] { "Dashboard" })]
    [SwaggerResponse(200, "Das Dashboardschema", typeof(SwaggerDataResponse<List<DashboardRow>>))]
    public async Task<IActionResult> GetDashboardSchema()
    {
        // The action passes no user or id, so any choice of schema for the signed-in user, or the
        // fallback described above, is made inside the manager.
        QueryResponse<List<DashboardRow>> response = await this.DashboardManager.GetDashboardSchema();
        return response.handleQueryResponse();
    }

    /// <summary>
    /// Gibt alle Informationen zu einem Item zurück;
    /// </summary>
    [HttpGet("item/number/{functionType}")]
    [SwaggerOperation(Summary = "Gibt ein NumberItem zurück anhand des Typs", Tags = new[] { "Dashboard" })]
    [SwaggerResponse(200, "Das Item", typeof(SwaggerDataResponse<DashboardItem>))]
    [SwaggerResponse(400, "Angegebener Typ ist nicht erlaubt", typeof(SwaggerErrorResponse))]
    public async Task<IActionResult> GetDashboardItemNumber([FromRoute, SwaggerParameter("Typ des Items", Required = true)] DashboardItemFunctionType functionType)
    {
        // functionType binds from the route as a DashboardItemFunctionType. A segment that does
        // not bind to that enum yields a model state error, which [ApiController] answers with 400
        // before the manager runs. The controller itself does no type check, so a rejection of a
        // bound but disallowed type comes from the manager's result.
        QueryResponse<DashboardItem> response = await this.DashboardManager.GetDashboardItemNumber(functionType);
        return response.handleQueryResponse();
    }

    /// <summary>
    /// Gibt alle Informationen zu einem Item zurück;
    /// </summary>
    [HttpGet("item/number/{functionType}/{employeeId}")]
    [SwaggerOperation(Summary = "Gibt ein NumberItem zurück anhand des Typs und und dem Mitarbeiter", Tags = new[] { "Dashboard" })]
    [SwaggerResponse(200, "Das Item", typeof(SwaggerDataResponse<DashboardItem>))]
    [SwaggerResponse(400, "Angegebener Typ ist nicht erlaubt", typeof(SwaggerErrorResponse))]
    public async Task<IActionResult> GetDashboardItemNumber([FromRoute, SwaggerParameter("Typ des Items", Required = true)] DashboardItemFunctionType functionType,
        [FromRoute, SwaggerParameter("Id des Benutzers für den die Item angezeigt werden soll", Required = true)] int employeeId)
    {
        // This overload is chosen by the longer route: GET item/number/{type}/3 reaches it with
        // employeeId 3, while item/number/{type} reaches the one above, which passes no employee
        // to the manager.
        QueryResponse<DashboardItem> response = await this.DashboardManager.GetDashboardItemNumber(functionType, employeeId);
        return response.handleQueryResponse();
    }

    /// <summary>
    /// Gibt alle Informationen zu einem Item zurück;
    /// </summary>
    [HttpGet("item/graph/{functionType}")]
    [SwaggerOperation(Summary = "Gibt ein GraphItem zurück anhand des Typs und und dem Mitarbeiter", Tags = new[] { "Dashboard" })]
    [SwaggerResponse(200, "Das Item", typeof(SwaggerDataResponse<DashboardItem>))]
    [SwaggerResponse(400, "Angegebener Typ ist nicht erlaubt", typeof(SwaggerErrorResponse))]
    public async Task<IActionResult> GetDashboardItemGraph([FromRoute, SwaggerParameter("Typ des Items", Required = true)] DashboardItemFunctionType functionType)
    {
        // Graph counterpart of the number action without an employee; binding and the 400 for an
        // unbindable type behave the same way.
        QueryResponse<DashboardItem> response = await this.DashboardManager.GetDashboardItemGraph(functionType);
        return response.handleQueryResponse();
    }

    /// <summary>
    /// Gibt alle Informationen zu einem Item zurück;
    /// </summary>
    [HttpGet("item/graph/{functionType}/{employeeId}")]
    [SwaggerOperation(Summary = "Gibt ein GraphItem zurück anhand des Typs", Tags = new[] { "Dashboard" })]
    [SwaggerResponse(200, "Das Item", typeof(SwaggerDataResponse<DashboardItem>))]
    [SwaggerResponse(400, "Angegebener Typ ist nicht erlaubt", typeof(SwaggerErrorResponse))]
    public async Task<IActionResult> GetDashboardItemGraph([FromRoute, SwaggerParameter("Typ des Items", Required = true)] DashboardItemFunctionType functionType,
        [FromRoute, SwaggerParameter("Id des Benutzers für den die Item angezeigt werden soll", Required = true)] int employeeId)
    {
        // Forwards employeeId as the second argument, mirroring the number overload. The two graph
        // routes differ only by that trailing segment.
        QueryResponse<DashboardItem> response = await this.DashboardManager.GetDashboardItemGraph(functionType, employeeId);
        return response.handleQueryResponse();
    }

    /// <summary>
    /// Erstellt eine neue Row in einem Schema;
    /// </summary>
    [HttpPost("row")]
    [SwaggerOperation(Summary = "Erstellt eine neue Row", Tags = new[] { "Dashboard" })]
    [SwaggerResponse(201, "Row wurde erfolgreich erstellt", typeof(SwaggerDataResponse<DashboardRow>))]
    public async Task<IActionResult> AddDashboardRow([FromBody, SwaggerRequestBody("Row zum Erstellen", Required = true)] DashboardRow row)
    {  
        // The posted row is handed to CreateRow unchanged, with no check here. The 201 documented
        // above comes from the manager's QueryResponse.
        QueryResponse<DashboardRow> response = await this.DashboardManager.CreateRow(row);

        return response.handleQueryResponse();
    }
    
    /// <summary>
    /// No id appears in the route, so the row to change is identified from the body.
    /// UpdateDashboardRow receives the whole object even though the action name speaks of renaming.
    /// </summary>
    [HttpPut("row")]
    [SwaggerOperation(Summary = "Aktualisiert eine Row", Tags = new[] { "Dashboard" })]
    [SwaggerResponse(200, "Row wurde erfolgreich aktualisiert", typeof(SwaggerDataResponse<DashboardRow>))]
    public async Task<IActionResult> RenameDashboardRow([FromBody, SwaggerRequestBody("Row wurde erfolreich geupdatet", Required = true)] DashboardRow row)
    {  
        QueryResponse<DashboardRow> response = await this.DashboardManager.UpdateDashboardRow(row);

        return response.handleQueryResponse();
    }

    /// <summary>
    /// Löscht eine Row;
    /// </summary>
    [HttpDelete("row/{rowId}")]
    [SwaggerOperation(Summary = "Löscht eine Row", Tags = new[] { "Dashboard" })]
    [SwaggerResponse(200, "Row wurde erfolgreich gelöscht", typeof(SwaggerDataResponse<object?>))]
    public async Task<IActionResult> DeleteDashboardRow([FromRoute, SwaggerParameter("ID der Row zum Löschen", Required = true)] int rowId)
    {
        // Only the route id is sent. Whether items in the row are removed along with it is decided
        // by DeleteDashboardRow.
        QueryResponse<object?> response = await this.DashboardManager.DeleteDashboardRow(rowId);
        return response.handleQueryResponse();
    }

    /// <summary>
    /// Erstellt eine Item in einer Row;
    /// </summary>
    [HttpPost("row/{rowId}/{position}/item")]
    [SwaggerOperation(Summary = "Erstellt ein Item für eine Row", Tags = new[] { "Dashboard" })]
    [SwaggerResponse(201, "Item wurde erfolgreich erstellt", typeof(SwaggerDataResponse<DashboardItem>))]
    public async Task<IActionResult> DashboardItem(
        [FromRoute, SwaggerParameter("ID der Row zu der Item hinzugefügt werden soll", Required = true)] int rowId,
        [FromRoute, SwaggerParameter("Position der Item zum Hinzufügen", Required = true)] int position,
        [FromBody, SwaggerRequestBody("Item zum Erstellen", Required = true)] DashboardItem item)
    {
        // Row id and position come from the route and the item from the body. The manager takes
        // them in the order item, rowId, position, which differs from the route order, so POST
        // row/4/2/item calls CreateDashboardItem(item, 4, 2).
        QueryResponse<DashboardItem> response = await this.DashboardManager.CreateDashboardItem(item, rowId, position);
        return response.handleQueryResponse();
    }

    /// <summary>
    /// Löscht eine Item in einer Row;
    /// </summary>
    [HttpDelete("row/{rowId}/{position}/item")]
    [SwaggerOperation(Summary = "Löscht ein Item in einer Row", Tags = new[] { "Dashboard" })]
    [SwaggerResponse(200, "Item wurde gelöscht")]
    public async Task<IActionResult> DeleteItem(
        [FromRoute, SwaggerParameter("Id der Row aus der Item gelöscht werden soll", Required = true)] int rowId,
        [FromRoute, SwaggerParameter("Position des Items die gelöscht werden soll.", Required = true)] int position)
    {
        // Uses the same route as item creation but with DELETE, so an item is identified only by
        // row id and position, never by an item id. DELETE row/4/2/item calls
        // DeleteDashboardItem(4, 2).
        QueryResponse<object?> response = await this.DashboardManager.DeleteDashboardItem(rowId, position);
        return response.handleQueryResponse();
    }
}
