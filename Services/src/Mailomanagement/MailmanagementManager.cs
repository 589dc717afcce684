/*
 * Runs a caller-supplied query with the address ID bound as @adresse and returns the first column
 * of the first row as a string.
 */
using Models.Mailmanagement;
using Models.Extentions;
using Models.Response;
using Models.Interfaces;
using System.Data.SqlClient;
using System.Threading.Tasks;
using System;
using System.Text.RegularExpressions;

namespace Services.Mailomanagement
{
    public class MailmanagementManager
    {
        public MailmanagementManager(ISQL sQL)
        {
            SQL = sQL;
        }

        public ISQL SQL { get; }

        public async Task<QueryResponse<string>> GetCardDatatable(MailmanagementCardRequest body)
        {

            // Accepts text that begins with SELECT in any case, allowing leading whitespace, and
            // contains no semicolon except one at the very end. For example, "select a; delete" is
            // rejected.
            if (!Regex.IsMatch(body.Sql, @"^\s*SELECT\b[^;]*;?\s*$", RegexOptions.IgnoreCase))
            {
                return new QueryResponse<string>(false, ResponseType.Forbidden, "Nur SELECT Anfragen sind erlaubt");
            }

            var response = await SQL.Select(body.Sql, new() {
                new SqlParameter("@adresse",body.AddressId)
            });


            if (!response.Success) return new QueryResponse<string>(false, response.Message);
            if (response.Data.Rows.Count == 0) return new QueryResponse<string>(false, ResponseType.NoContent ,"Keine Daten gefunden");

            // Only the first cell is returned, and a DBNull cell becomes an empty string.
            return new QueryResponse<string>(ResponseType. Success , response.Data.Rows[0][0].ToString());
            
        }
    }
}
