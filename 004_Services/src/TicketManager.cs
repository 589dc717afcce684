using System.Data.SqlClient;
using Models;
using Models.Interfaces;
using Models.Response;

namespace Services
{
    /// <summary>
    /// Reads and writes tickets, worksteps and their contents for the ticket endpoints.
    /// </summary>
    public class TicketManager
    {
        public ISQL Sql { get; }
        public Helper Helper { get; }
        public TicketSaveManager TicketSaveManager { get; }

        public TicketManager(ISQL sql, Helper helper, TicketSaveManager ticketSaveManager)
        {
            Sql = sql;
            Helper = helper;
            TicketSaveManager = ticketSaveManager;
        }

        /// <summary>
        /// Stores a new text entry of a workstep for the calling user, with the sender as
        /// TicketSaveManager.updateWorkstepContent writes it, and stamps the ticket and workstep.
        /// </summary>
        public async Task<QueryResponse<WorkstepContent>> createNewWorkstepContent(WorkstepContent content)
        {
            List<SqlParameter> paramList = new List<SqlParameter>
            {
                new SqlParameter("@ticketId", content.ticketId),
                new SqlParameter("@workstepId", content.workstepId),
                new SqlParameter("@employeeId", Helper.getIdFromJWT()),
                new SqlParameter("@date", DateTime.Now),
                new SqlParameter("@plainText", content.plainText),
                new SqlParameter("@content", content.HtmlText),
                new SqlParameter("@addressFrom", content.from.Type),
                new SqlParameter("@from", content.IsMail ? content.UserText : content.from.Description + " / " + DateTime.Now.ToString()),
                new SqlParameter("@artId", content.art.Id),
                new SqlParameter("@isMail", content.IsMail),
            };
            int id = await Sql.Insert("insert into TicketTexteHTML (TicketID, TicketsID, Mitarbeiter, Datum, PlainText, HTMLText, VonAdresse, Von, Art, Mail) values (@ticketId, @workstepId, @employeeId, @date, @plainText, @content, @addressFrom, @from, @artId, @isMail)", paramList);
            if (id == -1)
            {
                return new QueryResponse<WorkstepContent>(false, ResponseType.error, "Beim Speichern des Textes ist leider ein Fehler aufgetreten.");
            }

            await TicketSaveManager.UpdateLastUpdate(content.ticketId, content.workstepId);
            return new QueryResponse<WorkstepContent>(ResponseType.Created, content);
        }
    }
}
