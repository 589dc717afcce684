using TelviMex.Basic;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Models;
using Models.Email;
using Models.Response;
using Services;
using Swashbuckle.AspNetCore.Annotations;

namespace TicketsystemAPI.Controllers;


[Route("api/ticket/email")]
[ApiVersion("1.0")]
[ApiController]
[Authorize(Roles = "employee")]
public class Email : ControllerBase
{
    public EmailManager EmailManager { get; }
    public Files Files { get; }

    public Email(EmailManager emailManager, Files files)
    {
        this.EmailManager = emailManager;
        this.Files = files;
    }


    [SwaggerOperation(Summary = "Gibt alle Postfächer zurück die der Benutzer verwenden darf", Tags = new[] { "E-Mail" })]
    [SwaggerResponse(200, "Postfächer", typeof(List<Mailbox>))]
    [SwaggerResponse(400, "Falsche oder keine Einstellungen gesetzt")]
    [HttpGet("mailboxes")]
    public IActionResult getMailboxes()
    {
        QueryResponse<List<Mailbox>> mailboxes = this.EmailManager.GetMailboxes();
        return mailboxes.handleQueryResponse(false);
    }


    [SwaggerOperation(Summary = "Gibt alle Mail-Vorlagen zurück die der Benutzer verwenden darf", Tags = new[] { "E-Mail" })]
    [SwaggerResponse(200, "Templates", typeof(List<MailTemplate>))]
    [SwaggerResponse(400, "Falsche oder keine Einstellungen gesetzt")]
    [HttpGet("templates")]
    public async Task<IActionResult> getTemplates()
    {
        QueryResponse<List<MailTemplate>> templates = await this.EmailManager.GetMailTemplates();
        return templates.handleQueryResponse();
    }


    [SwaggerOperation(Summary = "Gibt ein Template-HTML anhand einer ID zurück", Tags = new[] { "E-Mail" })]
    [SwaggerResponse(200, "Template als HTML", typeof(string))]
    [SwaggerResponse(404, "Template wurde nicht gefunden")]
    [HttpGet("templates/{id}")]
    public async Task<IActionResult> getTemplate(int id, [FromQuery] int workstepId)
    {
        QueryResponse<string> template = await this.EmailManager.GetTemplate(id, workstepId);
        return template.handleQueryResponse();
    }



    [SwaggerOperation(Summary = "Sucht nach E-Mail-Adressen anhand des Suchtextes", Tags = new[] { "E-Mail" })]
    [SwaggerResponse(200, "Mail Adressen", typeof(List<UserMailAdress>))]
    [HttpGet("addresses")]
    public async Task<IActionResult> getAddresses([FromQuery] string searchtext)
    {
        QueryResponse<List<UserMailAdress>> addresses = await this.EmailManager.getUserMailAdresses(searchtext);
        return addresses.handleQueryResponse();
    }
    [SwaggerOperation(Summary = "Sendet eine E-Mail", Tags = new[] { "E-Mail" })]
    [SwaggerResponse(200, "Mail Adressen", typeof(WorkstepContent))]
    [SwaggerResponse(400, "Falsche oder keine Einstellungen gesetzt")]
    [SwaggerResponse(404, "Postfach wurde nicht gefunden")]
    [HttpPost("send")]
    public async Task<IActionResult> sendMail([FromBody][SwaggerRequestBody("Mail Objekt zum Senden einer Mail")] SendingWorkstepMail mail)
    {
        QueryResponse<WorkstepContent> response = await this.EmailManager.prepareMailSend(mail);
        return response.handleQueryResponse();
    }


}
