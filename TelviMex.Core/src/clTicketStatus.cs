/*
 * Reads, writes and soft-deletes the rows of Ticket_Status and lists the status definitions.
 * Durations are stored as whole or fractional minutes and handled as TimeSpan values in code. Load
 * returns non-deleted statuses in Sort order. Save inserts rows with ID 0 and updates the others,
 * and Delete only sets the Geloescht flag, so deleted rows stay in the table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using TelviMex.Core.Models;

namespace TelviMex.Core
{
    public class clTicketStatus
    {
       
        public List<clTemplateTicketStatus> Load()
        {
            // A NULL Geloescht counts as not deleted, so only rows flagged with 1 are left out.
            DataTable dt = db.Ticket.SQLausführen("Select * from Ticket_Status where Geloescht <> 1 or Geloescht is null order by Sort", false);

            List<clTemplateTicketStatus> statusList = new List<clTemplateTicketStatus>();
            int index = 0;
            foreach (DataRow R in dt.Rows)
            {
                clTemplateTicketStatus S = new clTemplateTicketStatus();
                S.ID = GetSafe.ToInt(R["ID"]);
                S.Bezeichnung = GetSafe.ToStr(R["Bezeichnung"]);
                S.Status = GetSafe.ToInt(R["Status"]);
                S.Sort = GetSafe.ToInt(R["Sort"]);

                // A NULL column leaves the TimeSpan unset. Otherwise the value is read as minutes,
                // so 90 becomes 1 h 30 min.
                if (R["AutomatischAbschliessen"] != DBNull.Value)
                {
                    S.AutomatischAbschliessen = TimeSpan.FromMinutes(GetSafe.ToInt(R["AutomatischAbschliessen"]));
                }

                if (R["Reaktionszeit"] != DBNull.Value)
                {
                    S.Reaktionszeit = TimeSpan.FromMinutes(GetSafe.ToInt(R["Reaktionszeit"]));
                }

                statusList.Add(S);
                index++;
            }

            return statusList;
        }
    
        /// <summary>
        /// Returns false for a null or empty list and true otherwise; individual statements report
        /// no result. The ID generated for a newly inserted status is not read back into S.
        /// </summary>
        public bool Save(List<clTemplateTicketStatus> statusList)
        {
            if (statusList == null ||
                statusList.Count == 0)
                return false;

            foreach (var S in statusList)
            {
                string BefehlSQL = "";
                if (S.ID == 0)
                {
                    BefehlSQL = "INSERT INTO Ticket_Status (Bezeichnung, Status, Sort, AutomatischAbschliessen, Reaktionszeit) VALUES (@Bezeichnung, @Status, @Sort, @AutomatischAbschliessen, @Reaktionszeit)";
                }
                else
                {
                    BefehlSQL =
                        "UPDATE Ticket_Status SET " +
                        "Bezeichnung=@Bezeichnung, Status=@Status, Sort=@Sort, " +
                        $"AutomatischAbschliessen=@AutomatischAbschliessen, Reaktionszeit=@Reaktionszeit WHERE ID={S.ID}";
                }


                List<SqlParameter> para = new List<SqlParameter>();
                para.Add(new SqlParameter("@Bezeichnung", S.Bezeichnung));
                para.Add(new SqlParameter("@Status", S.Status));
                para.Add(new SqlParameter("@Sort", S.Sort));
                if (S.AutomatischAbschliessen.HasValue)
                {
                    // TotalMinutes is a double, so a duration that is not a whole number of
                    // minutes is sent as a fraction; for example, 90 seconds is sent as 1.5.
                    para.Add(new SqlParameter("@AutomatischAbschliessen", S.AutomatischAbschliessen.Value.TotalMinutes));
                }
                else
                {
                    para.Add(new SqlParameter("@AutomatischAbschliessen", DBNull.Value));
                }

                if (S.Reaktionszeit.HasValue)
                {
                    para.Add(new SqlParameter("@Reaktionszeit", S.Reaktionszeit.Value.TotalMinutes));
                }
                else
                {
                    para.Add(new SqlParameter("@Reaktionszeit", DBNull.Value));
                }

                db.Ticket.SQLausführen(BefehlSQL,para.ToArray());
            }

            return true;
        }

        public void Delete(clTemplateTicketStatus ts)
        {
            // A soft delete: the row stays in the table and is filtered out by Load through its
            // Geloescht test.
            db.Ticket.SQLausführen($"Update Ticket_Status set Geloescht=1 where ID={ts.ID}",false);
        }

        public clTemplateTicketStatusDefinition[] GetTicketStatusDefinitonen()
        {
            // Returns every definition row, unfiltered and in the order the database delivers
            // them.
            DataTable dt = db.Ticket.SQLausführen("Select * from Ticket_StatusDefinition", false);

            List<clTemplateTicketStatusDefinition> StatusDefinitionList = new List<clTemplateTicketStatusDefinition>();
            foreach (DataRow R in dt.Rows)
            {
                clTemplateTicketStatusDefinition tStatus = new clTemplateTicketStatusDefinition();
                tStatus.ID = GetSafe.ToInt(R["ID"]);
                tStatus.Bezeichnung = GetSafe.ToStr(R["Bezeichnung"]);

                StatusDefinitionList.Add(tStatus);
            }

            return StatusDefinitionList.ToArray();
        }

    }
}
