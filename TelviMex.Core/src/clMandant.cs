/*
 * Reads and writes the tenant record in the Mandant table. LoadMandant takes the first row, or
 * fills every field with its own field name (Bild empty) when the table has no rows, so callers
 * always get a filled object. SaveMandant first checks whether any row exists and then either
 * updates or inserts, passing every value as a parameter.
 */
using System.Runtime;
using TelviMex.Core.Models;

namespace TelviMex.Core
{
    public class clMandant
    {
        public clTemplateMandant LoadMandant()
        {
            var lsTable = db.Ticket.SQLausführen("Select * from Mandant");
            var lsMandant = new clTemplateMandant();

            // Only row 0 is read; any further rows are ignored.
            if(lsTable.Rows.Count > 0)
            {
                lsMandant.Firma = GetSafe.ToStr(lsTable.Rows[0]["Firma"]);
                lsMandant.Strasse = GetSafe.ToStr(lsTable.Rows[0]["Strasse"]);
                lsMandant.PLZ = GetSafe.ToStr(lsTable.Rows[0]["PLZ"]);
                lsMandant.Ort = GetSafe.ToStr(lsTable.Rows[0]["Ort"]);
                lsMandant.Land = GetSafe.ToStr(lsTable.Rows[0]["Land"]);
                lsMandant.Bild = GetSafe.ToStr(lsTable.Rows[0]["Bild"]);

                lsMandant.Telefon = GetSafe.ToStr(lsTable.Rows[0]["Telefon"]);
                lsMandant.Email = GetSafe.ToStr(lsTable.Rows[0]["Email"]);
                lsMandant.URL = GetSafe.ToStr(lsTable.Rows[0]["URL"]);
            }
            else
            {
                // With no stored record, each text field shows its own label as a placeholder,
                // while Bild stays empty instead of getting a label.
                lsMandant.Firma = "Firma";
                lsMandant.Strasse = "Strasse";
                lsMandant.PLZ = "PLZ";
                lsMandant.Ort = "Ort";
                lsMandant.Land = "Land";
                lsMandant.Bild = "";

                lsMandant.Telefon = "Telefon";
                lsMandant.Email = "Email";
                lsMandant.URL = "URL";
            }

            return lsMandant;
        }

        public void SaveMandant(clTemplateMandant mandant)
        {
            var sql = "Select * from Mandant";
            var rows = db.Ticket.SQLausführen(sql);
            // The UPDATE has no WHERE clause, so every existing row receives the same values. With
            // no rows, the INSERT creates the first one.
            if (rows.Rows.Count > 0)
            {
                sql = "UPDATE Mandant SET Firma=@Firma, Strasse=@Strasse, PLZ=@PLZ, Ort=@Ort, Land=@Land, Bild=@Bild," +
                      " Telefon=@Telefon, Email=@Email, URL=@URL";
            }
            else
            {
                sql = "INSERT INTO Mandant (Firma, Strasse, PLZ, Ort, Land, Bild, Telefon, Email, URL)" +
                      " VALUES (@Firma, @Strasse, @PLZ, @Ort, @Land, @Bild, @Telefon, @Email, @URL)";
            }

            // The parameter names match both statements, so one array serves either branch.
            var sqlParameters = new System.Data.SqlClient.SqlParameter[]
            {
                new System.Data.SqlClient.SqlParameter("@Firma", mandant.Firma),
                new System.Data.SqlClient.SqlParameter("@Strasse", mandant.Strasse),
                new System.Data.SqlClient.SqlParameter("@PLZ", mandant.PLZ),
                new System.Data.SqlClient.SqlParameter("@Ort", mandant.Ort),
                new System.Data.SqlClient.SqlParameter("@Land", mandant.Land),
                new System.Data.SqlClient.SqlParameter("@Bild", mandant.Bild),
                new System.Data.SqlClient.SqlParameter("@Telefon", mandant.Telefon),
                new System.Data.SqlClient.SqlParameter("@Email", mandant.Email),
                new System.Data.SqlClient.SqlParameter("@URL", mandant.URL)
            };

            db.Ticket.SQLausführen(sql, sqlParameters);
        }
    }
}
