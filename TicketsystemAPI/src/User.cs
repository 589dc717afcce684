/*
 * Exposes HTTP endpoints under api/user, for API versions 1.0 and 1.1, covering login, token
 * renewal, device removal, password recovery and customer online access. Each action passes its
 * bound body, route or query values to one of three injected services. It then turns the
 * QueryResponse it gets back into an IActionResult with handleQueryResponse, so the services
 * decide status and payload. Access rules come from the Authorize attribute on each action. The
 * Swagger attributes only document the expected responses.
 */
using TelviMex.Basic;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Models;
using Models.Email;
using Models.Interfaces;
using Models.Response;
using Models.Swagger;
using Models.User;
using Services;
using Swashbuckle.AspNetCore.Annotations;

namespace TicketsystemAPI.Controllers;
/// <summary>
/// Each action's route is appended to this prefix, so login resolves to api/user/login.
/// </summary>
[Route("api/user")]
[ApiController]
[ApiVersion("1.0")]
[ApiVersion("1.1")]
public class User : ControllerBase
{

    /// <summary>
    /// The constructor sets these three services once through dependency injection, and they have
    /// no setters; the actions only call into them.
    /// </summary>
    public UserManager UserManager { get; }
    public ILicense License { get; }
    public AddressManager AddressManager { get; }

    public User(UserManager userManager, ILicense license, AddressManager addressManager)
    {
        this.UserManager = userManager;
        this.License = license;
        this.AddressManager = addressManager;
    }

    [SwaggerOperation(Summary = "Anmdelden eines Benutzers", Tags = new[] { "Authentifizierung" })]
    [SwaggerResponse(200, "Access und Refreshtoken", typeof(SwaggerDataResponse<LoginResponse>))]
    [SwaggerResponse(400, "Fehlende Body attribute", typeof(SwaggerErrorResponse))]
    [SwaggerResponse(403, "type -> devices = Zu viele Geräte mit dem Benutzer verknüft; license = Fehler bei der Lizensierung", typeof(LoginLicenceResponse))]
    [SwaggerResponse(404, "Passwort oder Benutzer falsch", typeof(SwaggerErrorResponse))]
    [HttpPost("login")]
    public async Task<IActionResult> Login([FromBody][SwaggerRequestBody("Anmeldedaten", Required = true)] LoginRequest loginData, [FromQuery][SwaggerParameter("Mailmanagement", Required = false)] bool isMailmanagement = false)
    {
        // When the query parameter is absent, isMailmanagement is false, so ordinary logins need
        // not send it; the manager receives it together with the credentials.
        QueryResponse<object> login = await this.UserManager.Login(loginData, isMailmanagement);
        return login.handleQueryResponse();
    }

    [SwaggerOperation(Summary = "Anmdelden eines Kunden", Tags = new[] { "Kunde" })]
    [SwaggerResponse(200, "Access und Refreshtoken", typeof(SwaggerDataResponse<LoginResponse>))]
    [SwaggerResponse(400, "Fehlende Body attribute", typeof(SwaggerErrorResponse))]
    [SwaggerResponse(404, "Passwort oder Benutzer falsch", typeof(SwaggerErrorResponse))]
    [HttpPost("login/customer")]
    public async Task<IActionResult> LoginCustomer([FromBody][SwaggerRequestBody("Anmeldedaten", Required = true)] LoginRequest loginData)
    {
        // Uses the same LoginRequest shape as the employee login, but a separate manager method
        // and no mailmanagement flag.
        QueryResponse<object> login = await this.UserManager.loginCustomer(loginData);
        return login.handleQueryResponse();
    }

    [SwaggerOperation(Summary = "Neuen Accesstoken mit Refreshtoken holen", Tags = new[] { "Authentifizierung" })]
    [SwaggerResponse(200, "Neuer Accesstoken", typeof(SwaggerDataResponse<string>))]
    [SwaggerResponse(403, "type -> devices = Zu viele Geräte mit dem Benutzer verknüft; license = Fehler bei der Lizensierung", typeof(LoginLicenceResponse))]
    [HttpGet("login/renew")]
    [Authorize(Roles = "employee,customer,mailmanagement")]
    public async Task<IActionResult> renewLogin()
    {
        // renewToken receives no arguments, so nothing from this action identifies the token or
        // caller; only the three listed roles get past the Authorize check.
        QueryResponse<string> login = await this.UserManager.renewToken();
        return login.handleQueryResponse();
    }


    [SwaggerOperation(Summary = "Geräte und Benutzerverbindung löschen", Tags = new[] { "Authentifizierung" })]
    [SwaggerResponse(200)]
    [HttpDelete("license/devices/{id}")]
    public async Task<IActionResult> deleteDevice([FromRoute][SwaggerParameter("Id des Gerätes welches gelöscht werden soll", Required = true)] int id)
    {
        // The route id binds as an int, so a non-numeric segment fails model binding before
        // removeDeviceFromDB is reached.
        QueryResponse<object> response = await this.License.removeDeviceFromDB(id);

        return response.handleQueryResponse();
    }
    [SwaggerOperation(Summary = "Löscht ein Gerät aus der Datenbank anhand der GeräteUID (UID kommt aus übergebene Token)", Tags = new[] { "Authentifizierung" })]
    [SwaggerResponse(200)]
    [HttpDelete("licenses/devices")]
    [Authorize(Roles = "employee")]
    public async Task<IActionResult> deleteDeviceByUID()
    {
        // No id is bound here because, per the Swagger summary, the device UID comes from the
        // caller's token. The path uses licenses, plural, so it stays distinct from the id-based
        // route.
        QueryResponse<object> response = await this.License.removeDeviceFromDbByUid();

        return response.handleQueryResponse();
    }

    [SwaggerOperation(Summary = "Sendet Mail anhand einer Email adresse", Tags = new[] { "Passwort Wiederherstellen" })]
    [SwaggerResponse(200)]
    [SwaggerResponse(404)]
    [HttpPost("passwordrecovery/sendmail")]
    public async Task<IActionResult> SendPasswordRecoveryMail([FromQuery][SwaggerParameter("Mail des Accounts dessen Passwort zurückgesetzt werden soll")] string mail, [FromQuery][SwaggerParameter("Url des Servers auf die Link in Email verweisen soll")] string url)
    {
        // Both values come from the query string rather than a body and are forwarded unchanged;
        // per the Swagger text, url is the server the mailed link should point to.
        QueryResponse<object> response = await this.UserManager.sendPasswordRecoveryMail(mail, url);

        return response.handleQueryResponse();
    }
    [SwaggerOperation(Summary = "Updatet Passwort des Benutzers in Datenbank", Tags = new[] { "Passwort Wiederherstellen" })]
    [SwaggerResponse(200)]
    [SwaggerResponse(401)]
    [HttpPut("passwordrecovery/update")]
    [Authorize(Roles = "passwordRecovery,passwordRecoveryCustomer")]
    public async Task<IActionResult> updatePassword([FromBody][SwaggerParameter("Passwort welches geupdatet werden soll")] LoginRequest user)
    {
        // Only the password of the bound LoginRequest is forwarded; nothing else from the body
        // identifies the account here.
        QueryResponse<object> response = await this.UserManager.recoverPassword(user.password!);

        return response.handleQueryResponse();
    }

    [SwaggerOperation(Summary = "Setzt oder entfernt den Zugang einer Kontaktperson", Tags = new[] { "Kunde" })]
    [SwaggerResponse(200)]
    [SwaggerResponse(404, "Der angegeben Ansprechpartner wurde nicht gefunden")]
    [SwaggerResponse(403, "Nicht alle erforderlichen angeben in Datenbank (Beispiel keine E-Mail hinterlegt)")]
    [SwaggerResponse(400)]
    [HttpPost("customer/onlineAccess")]
    [Authorize(Roles = "TicketsystemDesktop,employee")]
    public async Task<IActionResult> setCustomerOnlineAccess([FromBody][SwaggerParameter("Passwort welches geupdatet werden soll")] OnlineAccessRequest onlineAccess)
    {
        // Desktop clients and employees may call this; whether access is granted or removed
        // depends on the OnlineAccessRequest contents, which the address manager interprets.
        QueryResponse<object> response = await this.AddressManager.updateOnlinePersmissionByRoute(onlineAccess);

        return response.handleQueryResponse();
    }


    [SwaggerOperation(Summary = "Setzt das Passwort eines Kunden", Tags = new[] { "Kunde" })]
    [SwaggerResponse(200)]
    [SwaggerResponse(401)]
    [HttpPut("customer/credantials")]
    [Authorize(Roles = "passwordCustomer")]
    public async Task<IActionResult> setCustomerPassword([FromBody][SwaggerParameter("Passwort welches geupdatet werden soll")] LoginRequest user)
    {
        // Unlike password recovery, this forwards the whole LoginRequest, and only callers holding
        // the passwordCustomer role reach it.
        QueryResponse<object> response = await this.UserManager.updateCustomerCredentials(user);

        return response.handleQueryResponse();
    }



}
