/*
 * Reads articles from an optional second database, the manager database, and moves article
 * quantities from a ticket attachment row into billing. The constructor decides once whether that
 * connection exists and builds managerSQL for it. getAllArticles uses only managerSQL, while
 * setArticlesToCalculate uses the ticket database in Sql together with Files.addArticle. Both
 * methods report results and errors through QueryResponse values.
 */
using System;
using MailKit;
using Microsoft.Extensions.Configuration;
using System.Data.SqlClient;
using Models.Article;
using System.Data;
using Models.Response;
using Models.Interfaces;
using Models.Extentions;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Text.Json.Nodes;
using System.Linq;

namespace Services
{
    public class ArticleManager
    {
        /// <summary>
        /// Read once in the constructor from TicketsystemDBTypes; it only chooses the second
        /// argument given to DBValue when the Berechnen column is read.
        /// </summary>
        private readonly bool isMSSQL;
        public ISQL Sql { get; }

        private bool hasManagerConnection = false;
        public IConfiguration Configuration { get; }
        public Files Files { get; }
        private ISQL managerSQL { get; }
        public AppSettingsHelper AppSettingsHelper { get; set; }

        public ArticleManager(ISQL sql, IConfiguration configuration, Files files, IServiceProvider serviceProvider, AppSettingsHelper appSettingsHelper)
        {
            this.AppSettingsHelper = appSettingsHelper;
            this.Sql = sql;
            this.Configuration = configuration;
            this.Files = files;
            this.isMSSQL = this.Configuration.GetSection("TicketsystemDBTypes").Value == "MSSQL";
            var managerType = this.Configuration.GetSection("ManagerDBTypes").Value;
            // With no manager type configured the constructor stops here, so managerSQL stays
            // unset and hasManagerConnection stays false, which makes getAllArticles answer
            // NoManagerConnection.
            if (managerType == "" || managerType == null)
            {
                return;
            }
            string managerConnectionString = this.AppSettingsHelper.ReadAppSetting<string>("ConnectionStrings:manager");

            // When Encrypted is true the stored string is expected as hex IV, a colon, then hex
            // ciphertext; a failed decryption yields null, and that null is then used as the
            // connection string.
            if (this.AppSettingsHelper.ReadAppSetting<bool>("Encrypted", false))
            {
                managerConnectionString = AppSettingsHelper.GetDecryptedAppSetting(managerConnectionString);
            }
            this.hasManagerConnection = true;

            // Any other type value, for example a misspelled one, also gets an MSSQL connection.
            this.managerSQL = managerType switch
            {
                "MSSQL" => new MSSQL(managerConnectionString, serviceProvider),
                "MYSQL" => new MYSQL(managerConnectionString, serviceProvider),
                _ => new MSSQL(managerConnectionString, serviceProvider),
            };
        }

        /// <summary>
        /// Pages through articles whose description, EAN or article number contains searchText. A
        /// limit of zero or less becomes 20, so searchText "12" with limit 0 and offset 40 searches
        /// for "%12%" and returns at most rows 41 to 60 in description order.
        /// </summary>
        public async Task<QueryResponse<ArticleBase[]>> getAllArticles(string searchText, int limit = 0, int offset = 0)
        {
            // The mandant comes from ManagerMandant and is 1 when that setting is missing or
            // cannot be read.
            List<SqlParameter> paramList = new() {
                new SqlParameter("@limit", limit > 0 ? limit : 20),
                new SqlParameter("@offset", offset),
                new SqlParameter("@searchText", "%" + searchText + "%"),
                new SqlParameter("@mandant", AppSettingsHelper.ReadAppSetting("ManagerMandant", 1))
            };

            var query = """
            select Artikel, Artikelnummer, EANNummer, Bezeichnung, VK1, VK2
            from Artikel
            where (art = 0 or art = 10) and (Bezeichnung like @searchText or EANNummer like @searchText or Artikelnummer like @searchText) and Mandant = @mandant
            order by Bezeichnung asc
            OFFSET @offset ROWS FETCH NEXT @limit ROWS ONLY
            """;

            if (!hasManagerConnection)
            {
                return new QueryResponse<ArticleBase[]>(false, ResponseType.NoManagerConnection, "Es wurde leider keine SYRINEX-Manager-Anbindung gefunden. Bitte konfigurieren Sie den Server.");
            }

            List<ArticleBase> articleList = new();
            var queryResult = await managerSQL.Select(query, paramList);
            if (!queryResult.Success)
            {
                return new QueryResponse<ArticleBase[]>(false, ResponseType.InternalServerError, queryResult.Message);
            }

            // Missing values fall back to 0 for the id and 0d for both prices; the string columns
            // are read without an explicit fallback.
            foreach (DataRow row in queryResult.Data.Rows)
            {
                articleList.Add(new ArticleBase()
                {
                    Id = row.DBValue("Artikel", 0),
                    Number = row.DBValue<string>("Artikelnummer"),
                    Description = row.DBValue<string>("Bezeichnung"),
                    EAN = row.DBValue<string>("EANNummer"),
                    Vk1 = row.DBValue("VK1", 0d),
                    Vk2 = row.DBValue("VK2", 0d)
                });
            }

            return new QueryResponse<ArticleBase[]>(ResponseType.Success, articleList.ToArray());
        }

        /// <summary>
        /// Takes article.Quantity units from the attachment row article.IdInWorkstep, adds them to
        /// billing through Files.addArticle for the given ticket and work step, and returns the id
        /// that call reports.
        /// </summary>
        public async Task<QueryResponse<int>> setArticlesToCalculate(ArticleBase article, int ticketId, int workstepId)
        {
            List<SqlParameter> paramList = new() {
                new SqlParameter("@tid", article.IdInWorkstep),
            };

            // The stored Anzahl of this row is the upper limit for how many units can be taken.
            QueryResponse<DataTable> result = await Sql.Select("select ID, Anzahl, Berechnen from Ticket_Anhaenge where id = @tid", paramList);
            if (!result.Success)
            {
                return new(false, ResponseType.InternalServerError, result.Message);
            }

            if (result.Data.Rows.Count == 0)
            {
                return new(false, ResponseType.NotFound, "Der angegebene Artikel konnt leider nicht gefunden werden. Bitte geben Sie einen anderen anderen Artikel an");
            }

            ArticleBase dbArticleData = new()
            {
                Id = result.Data.Rows[0].DBValue("ID", 0),
                Quantity = result.Data.Rows[0].DBValue("Anzahl", 0d),
                ToCalculate = result.Data.Rows[0].DBValue<int, short>("Berechnen", !this.isMSSQL, 0) == 1,
            };

            // A request above the stored quantity is rejected before any write; equal or smaller
            // requests go on.
            if (dbArticleData.Quantity < article.Quantity)
            {
                return new QueryResponse<int>(false, ResponseType.ValidationError, "Die übergebene Anzahl ist hörer als der tatsächliche Anzahl in der Datenbank. Bitte geben Sie eine kleinere Anzahl ein.");
            }

            // The article is added to billing before the row is changed, so a failure of the
            // change below can take the added article out again and no quantity is lost.
            var addResult = await Files.addArticle(article, ticketId, workstepId);
            if (!addResult.Success)
            {
                return new QueryResponse<int>(false, ResponseType.InternalServerError, addResult.Message);
            }

            bool queryResult = false;
            // Example: stored Anzahl 5 and a request of 2 leave 3 in the row; a request of 5
            // leaves 0, so the row is deleted instead. The delete statement ignores the extra
            // @quantity parameter.
            paramList.Add(new SqlParameter("@quantity", dbArticleData.Quantity - article.Quantity));
            if (dbArticleData.Quantity - article.Quantity == 0)
            {
                queryResult = await Sql.UpdateOrDelete("DELETE from Ticket_Anhaenge where id = @tid", paramList);
            }
            else
            {
                queryResult = await Sql.UpdateOrDelete("update Ticket_Anhaenge set Anzahl = @quantity where id = @tid", paramList);
            }

            if (!queryResult)
            {
                // Removes the row with the id returned by addArticle from Ticket_Anhaenge before
                // the error is returned.
                await Sql.UpdateOrDelete("DELETE from Ticket_Anhaenge where id = @addedId", new() { new SqlParameter("@addedId", addResult.Data) });
                return new QueryResponse<int>(false, ResponseType.InternalServerError, "Beim Speichern der neuen Daten ist leider ein Fehler aufgetreten. Bitte versuchen Sie es erneut");
            }

            // Created carries the id returned by addArticle, not the id of the attachment row that
            // was reduced.
            return new QueryResponse<int>(ResponseType.Created, addResult.Data);

        }


    }
}
