/*
 * Manages ticket attachments on disk and in the Ticket_Anhaenge table: multipart upload, rendering
 * HTML to a PDF report, adding article rows, downloading and deleting. Files are stored in one
 * folder per ticket under the attachment path from PublicSettings, and each disk access maps a
 * path through replacePathByAppsettings, while addFileToDatabase stores the path unmapped, so
 * every read maps it again. Uploads and reports follow the same order: resolve the ticket folder,
 * reject names that leave it or that already exist, write the file, insert the row, then call
 * TicketSaveManager.UpdateLastUpdate. Articles reuse the same table and insert method with type
 * "Artikel", storing the article id where files store a path.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Models;
using Models.Response;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Data;
using Models.Extentions;
using Microsoft.AspNetCore.Http.Features;
using PuppeteerSharp;
using PuppeteerSharp.Media;
using TelviMex.Basic;
using Models.Article;
using TelviMex.Basic.DTO.Settings;

namespace Services
{
    public class Files
    {
        public AppSettingsHelper AppSettingsHelper { get; }
        public Models.Interfaces.ISQL Sql { get; }
        public TicketSaveManager TicketSaveManager { get; }

        public Files(AppSettingsHelper appSettingsHelper, Models.Interfaces.ISQL sql, TicketSaveManager ticketSaveManager)
        {
            AppSettingsHelper = appSettingsHelper;
            Sql = sql;
            TicketSaveManager = ticketSaveManager;
        }

        /// <summary>
        /// Only the first multipart section is read; any further sections in the body are ignored.
        /// The ticketid and workstepId query values must be integers, because int.Parse throws when
        /// they are missing or malformed.
        /// </summary>
        public async Task<QueryResponse<int>> saveFile(HttpContext httpContext)
        {
            var reader = new MultipartReader(GetBoundary(httpContext.Request.ContentType), httpContext.Request.Body);
            var section = await reader.ReadNextSectionAsync();
            if (section == null)
            {
                return new QueryResponse<int>(false, ResponseType.Warning, "Es wurde keine Datei übergeben.");
            }
            var encodedFileName = GetFileName(section.ContentDisposition);
            var ticketId = int.Parse((string)httpContext.Request.Query["ticketid"]);
            var workstepId = int.Parse((string)httpContext.Request.Query["workstepId"]);
            // The client sends the file name as Base64 of its UTF-8 bytes, so non-ASCII names
            // survive the header; invalid Base64 makes Convert throw.
            var filename = Encoding.UTF8.GetString(Convert.FromBase64String(encodedFileName));

            var buffer = new byte[1024 * 8];
            var bytesRead = 0;

            var savingPath = replacePathByAppsettings(PublicSettings.Instance.AnhaengePfad.Pfad);
            if (!Directory.Exists(savingPath))
            {
                return new QueryResponse<int>(false, ResponseType.Error, "Falscher oder kein Pfad zur AFS-Ticketsystem-Desktopversion hinterlegt. Bitte wenden Sie sich an Ihren Systemadministrator. Pfad: " + savingPath);
            }
            
            // Each ticket gets its own subfolder named by the ticket id, such as "<attachment
            // path>/12".
            var newFilePath = Path.Combine(savingPath, ticketId.ToString());
            // This rejects names that resolve outside the ticket folder, for example one
            // containing "..\" segments.
            if (!IsInsideFolder(newFilePath, Path.Combine(newFilePath, filename)))
            {
                return new QueryResponse<int>(false, ResponseType.Warning, "Der Dateiname ist ungültig.");
            }
            if (File.Exists(Path.Combine(newFilePath, filename)))
            {
                return new QueryResponse<int>(false, ResponseType.Conflict, "Die hochgeladene Datei existiert bereits ");
            }

            // The folder is created only after both checks pass, so rejected uploads leave no
            // empty folder behind.
            Directory.CreateDirectory(newFilePath);
            // CreateNew fails if the file appeared after the existence check, so two uploads of one
            // name never write into the same file.
            using (var stream = new FileStream(Path.Combine(newFilePath, filename), FileMode.CreateNew))
            {
                // The body is copied in 8 KB chunks until ReadAsync returns 0; the last pass
                // writes zero bytes, which changes nothing.
                do
                {
                    bytesRead = await section.Body.ReadAsync(buffer, 0, buffer.Length);
                    stream.Write(buffer, 0, bytesRead);
                } while (bytesRead > 0);
            }

            var insertedId = await addFileToDatabase(ticketId, workstepId, filename);
            // If the insert fails, the written file stays on disk without a database row.
            if (insertedId == -1)
            {
                return new QueryResponse<int>(false, ResponseType.Error, "Beim Speichern der Datei ist ein Fehler aufgetreten. Bitte versuchen Sie es erneut.");
            }
            await TicketSaveManager.UpdateLastUpdate(ticketId);

            return new QueryResponse<int>(ResponseType.Created, insertedId);
        }
        /// <summary>
        /// Splits the content type on spaces and takes the first token that starts with
        /// "boundary=". For multipart/form-data; boundary="abc" the token boundary="abc" yields
        /// "abc" once the surrounding quotes are removed. First throws if no such token exists.
        /// </summary>
        private string GetBoundary(string contentType)
        {
            var boundary = contentType.Split(' ').Where(entry => entry.StartsWith("boundary=")).First().Substring("boundary=".Length);
            if (boundary.Length >= 2 && boundary[0] == '"' && boundary[boundary.Length - 1] == '"')
            {
                boundary = boundary.Substring(1, boundary.Length - 2);
            }
            return boundary;
        }
        /// <summary>
        /// Both paths are made absolute, and the folder gets exactly one trailing separator, so
        /// "C:\A\12\" does not match a sibling such as "C:\A\123\x". "C:\A\12\..\13\x" resolves to
        /// "C:\A\13\x" and is rejected. The comparison ignores case.
        /// </summary>
        private static bool IsInsideFolder(string folder, string filePath)
        {
            var fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(filePath);
            return fullPath.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Takes the single semicolon part containing "filename=", keeps the text after its last
        /// "filename=" and trims the quotes. SingleOrDefault throws if two parts match, and a
        /// header without such a part makes the following Split fail on null.
        /// </summary>
        private string GetFileName(string contentDisposition)
        {
            return contentDisposition.Split(';').SingleOrDefault(part => part.Contains("filename=")).Split("filename=").Last().Trim('"');
        }
        /// <summary>
        /// Writes one Ticket_Anhaenge row and returns what Sql.Insert returns; callers treat -1
        /// (saveFile, reports) or any value of 0 or less (addArticle) as failure. For a "Datei" row
        /// the stored path is the unmapped attachment path plus ticket id and file name; for other
        /// types the article id is stored instead.
        /// </summary>
        private async Task<int> addFileToDatabase(int ticketId, int workstepId, string fileName, string type = "Datei", double quantity = 1d, bool toCalculate = false, int articleId = 0)
        {
            var parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@ticketId", ticketId));
            parameters.Add(new SqlParameter("@workstepId", workstepId));
            parameters.Add(new SqlParameter("@filename", fileName));
            parameters.Add(new SqlParameter("@type", type));
            var anhangspfad = PublicSettings.Instance.AnhaengePfad.Pfad;
            parameters.Add(new SqlParameter("@path", (type == "Datei" ? Path.Combine(anhangspfad, ticketId.ToString(), fileName) : articleId.ToString())));
            parameters.Add(new SqlParameter("@date", DateTime.Now));
            // Quantity and the calculate flag are stored only for "Artikel" rows; file rows get
            // NULL in both columns.
            parameters.Add(new SqlParameter("@quantity", (type == "Artikel" ? (object)quantity : System.DBNull.Value)));
            parameters.Add(new SqlParameter("@toCalculate", (type == "Artikel" ? (object)toCalculate : System.DBNull.Value)));
            var sqlString = "insert into Ticket_Anhaenge( Ticket_ID, Tickets_ID, Bezeichnung, Identifikation, Beschreibung, Datum, Anzahl, Berechnen) values(@ticketId, @workstepId, @type ,@path, @filename, @date, @quantity, @toCalculate)";
            var insertedId = await this.Sql.Insert(sqlString, parameters);

            return insertedId;
        }
        /// <summary>
        /// The row is deleted before the file, so a file that is missing or cannot be removed never
        /// keeps the row alive, and a failed row delete leaves the file untouched.
        /// </summary>
        public async Task<QueryResponse<object>> deleteAttachment(int id)
        {
            // The delete statement gets its own parameter list, separate from the one used by the
            // select.
            var paramList = new List<SqlParameter>();
            paramList.Add(new SqlParameter("@id", id));

            var parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@id", id));
            QueryResponse<DataTable> attachmentResult = await this.Sql.Select("select Identifikation from Ticket_Anhaenge where id = @id", parameters);
            if (!attachmentResult.Success)
            {
                return new QueryResponse<object>(false, Models.Response.ResponseType.Error, attachmentResult.Message);
            }

            if (attachmentResult.Data.Rows.Count == 0)
            {
                return new QueryResponse<object>(false, Models.Response.ResponseType.NoContent, "Die ausgewählte Datei konnte nicht gefunden werden");
            }

            string path = (string)attachmentResult.Data.Rows[0]["Identifikation"];
            if (!await this.Sql.UpdateOrDelete("Delete from Ticket_Anhaenge where id = @id", paramList))
            {
                return new QueryResponse<object>(false, Models.Response.ResponseType.Error, "Beim Löschen der Datei ist leider ein Fehler aufgetreten. Bitter versuchen Sie es erneut.");
            }

            // The stored path is mapped through the settings before the existence check and the
            // delete; an empty path skips the file step, while the row is already gone.
            if (!string.IsNullOrEmpty(path) && System.IO.File.Exists(replacePathByAppsettings(path)))
            {
                System.IO.File.Delete(replacePathByAppsettings(path));
            }
            return new QueryResponse<object>(ResponseType.Success, "");
        }
        /// <summary>
        /// A customerId of 0 means no customer filter; any other value limits the lookup to tickets
        /// reachable through that contact person. On success the dictionary maps the stored
        /// description, used as the download name, to an open read-only stream that the caller must
        /// dispose.
        /// </summary>
        public async Task<Models.Response.QueryResponse<Dictionary<string, FileStream>>> downloadFile(int id, int customerId = 0)
        {
            var parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@id", id));
            parameters.Add(new SqlParameter("@customerId", customerId));
            // A customer gets only the files of the released tickets of the contact person's address, as the customer access policy allows them.
            QueryResponse<DataTable> attachmentResult = await this.Sql.Select("Select Identifikation, Beschreibung from Ticket_Anhaenge where id = @id" + (customerId == 0 ? "" : " and Ticket_ID in (select t.ID from ticket t join ansprechpartner ap on ap.adresse = t.Adresse where ap.ID = @customerId and t.Sichtbar = 1 and t.OnlineFreigabe = 1)"), parameters);
            if (!attachmentResult.Success)
            {
                return new QueryResponse<Dictionary<string, FileStream>>(false, Models.Response.ResponseType.Error, attachmentResult.Message);
            }
            else if (attachmentResult.Data.Rows.Count == 0)
            {
                return new QueryResponse<Dictionary<string, FileStream>>(false, Models.Response.ResponseType.NoContent, $"Datei konnte nicht gefunden werden (Datenbank)");
            }

            // The path in the row is unmapped, so it is mapped here before it is opened.
            string path = replacePathByAppsettings((string)attachmentResult.Data.Rows[0]["Identifikation"]);
            string description = (string)attachmentResult.Data.Rows[0]["Beschreibung"];
            if (!File.Exists(path))
            {
                return new QueryResponse<Dictionary<string, FileStream>>(false, Models.Response.ResponseType.NoContent, $"Datei konnte nicht gefunden werden ({path})");
            }
            // FileShare.Read lets other readers open the file while this stream is open.
            FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            var files = new Dictionary<string, FileStream>();
            files.Add(description, file);
            return new QueryResponse<Dictionary<string, FileStream>>(ResponseType.Success, files);
        }
        /// <summary>
        /// Adds an article to a workstep as a Ticket_Anhaenge row of type "Artikel".
        /// Article.Description becomes the row's description, and article.Id is stored in place of
        /// a path.
        /// </summary>
        public async Task<QueryResponse<int>> addArticle(ArticleBase article, int ticketId, int workstepId)
        {
            var articleId = await addFileToDatabase(ticketId, workstepId, article.Description, "Artikel", article.Quantity, article.ToCalculate, article.Id);
            if (articleId <= 0)
            {
                return new QueryResponse<int>(false, Models.Response.ResponseType.Error, "Beim Hinzufügen des Artikels ist leider ein Fehler aufgetreten. Bitte versuchen Sie es erneut.");
            }

            return new QueryResponse<int>(ResponseType.Created, articleId);
        }

        /// <summary>
        /// Throws when the path is empty instead of returning a response, so callers see an
        /// exception. When both FilePathReplace settings are set, every occurrence of OldPath is
        /// replaced: with "D:\Files" and "E:\Files", "D:\Files\12\a.pdf" becomes
        /// "E:\Files\12\a.pdf". If either setting is empty, the path is returned unchanged.
        /// </summary>
        private string replacePathByAppsettings(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new Exception("Anhängepfad ist leer. Eventuelle Urlsache: settings.dat konnte nicht aus \"" + AppSettingsHelper.ReadAppSetting<string>("TicketsystemDesktopPath", "") + "\\Einstellungen\" geladen werden.");
            }
            var oldPath = AppSettingsHelper.ReadAppSetting<string>("FilePathReplace:OldPath", "");
            var newPath = AppSettingsHelper.ReadAppSetting<string>("FilePathReplace:NewPath", "");

            if (oldPath != "" && newPath != "")
            {
                path = path.Replace(oldPath, newPath);
            }
            
            return path;
        }

        /// <summary>
        /// Renders the report HTML to a PDF in the ticket folder and registers it like an uploaded
        /// file. Unlike saveFile, the ticket folder is created before the name checks, so a
        /// rejected name can leave an empty folder.
        /// </summary>
        public async Task<QueryResponse<int>> createTicketReportOnWeb(TicketReportRequest report)
        {
            var savingPath = replacePathByAppsettings(PublicSettings.Instance.AnhaengePfad.Pfad);
            var newFilePath = Path.Combine(savingPath, report.ticketId.ToString());
            if (!Directory.Exists(newFilePath))
            {
                Directory.CreateDirectory(newFilePath);
            }

            var filePath = Path.Combine(newFilePath, report.FileName);
            if (!IsInsideFolder(newFilePath, filePath))
            {
                return new QueryResponse<int>(false, ResponseType.Warning, "Der Dateiname ist ungültig.");
            }
            if (File.Exists(filePath))
            {
                return new QueryResponse<int>(false, ResponseType.Conflict, "Die hochgeladene Datei existiert bereits ");
            }

            // A headless Chromium is started from a fixed path for each report; await using closes
            // the page and browser when the method returns, after the database insert.
            await using var browser = await Puppeteer.LaunchAsync(new LaunchOptions { Headless = true, ExecutablePath = "/usr/bin/chromium", Args = ["--no-sandbox"] });
            await using var page = await browser.NewPageAsync();

            await page.SetContentAsync(report.Html);
            // Waits for document.fonts.ready so that web fonts have loaded before the PDF is
            // printed.
            await page.EvaluateExpressionHandleAsync("document.fonts.ready");
            await page.GetContentAsync();

            // The PDF goes straight to filePath with backgrounds printed, a 1.05 scale, a page of
            // 8.2 by 11.6 inches and 25px margins on each side.
            await page.PdfAsync(filePath, new PdfOptions
            {
                PrintBackground = true,
                Scale = (decimal)1.05,
                Format = new PaperFormat((decimal)8.2, (decimal)11.6),
                MarginOptions = new MarginOptions
                {
                    Top = "25px",
                    Bottom = "25px",
                    Left = "25px",
                    Right = "25px",
                },
            });

            // The report is registered with its file name as the description, just like an upload,
            // and failure is detected by the same -1 check.
            var insertedId = await addFileToDatabase(report.ticketId, report.workstepId, report.FileName);
            if (insertedId == -1)
            {
                return new QueryResponse<int>(false, ResponseType.Error, "Beim Speichern der Datei ist ein Fehler aufgetreten. Bitte versuchen Sie es erneut.");
            }
            await TicketSaveManager.UpdateLastUpdate(report.ticketId);

            return new QueryResponse<int>(ResponseType.Created, insertedId);
        }
    }
}
