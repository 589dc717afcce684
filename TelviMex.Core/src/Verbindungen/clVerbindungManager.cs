/*
 * Reads and writes the entries of the VerbindungenNeu table that belong to one address. Entries
 * are either connections (Art 1) or folders (Art 0), and ParentID links them into a tree. GetList
 * loads the entries and creates a first entry named after the address when there are none. It also
 * clears each item's Changes, so SaveChanges later writes back only the items edited since loading
 * and clears their Changes again. Every query runs through db.Ticket.SQLausführen.
 */
using System;
using System.Collections.Generic;
using System.Data;               // für Datensätze
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using TelviMex.Core.Verbindungen.Model;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace TelviMex.Core.Verbindungen
{
    public class clVerbindungManager
    {
        /// <summary>
        /// Returns all entries of the address, sorted by Sort and then ID, as mVerbindungenListe
        /// items.
        /// </summary>
        public List<mVerbindungenListe> GetList(int AdressID)
        {
            var dtVerbindungen = db.Ticket.SQLausführen($"Select * from VerbindungenNeu where AdresseID={AdressID} Order By Sort,ID",false);
            // An address with no entries yet gets one seeded row, so callers always receive at
            // least one item.
            if(dtVerbindungen.Rows.Count == 0)
            {
                // The seed row's name is Suchbegriff, or Firma1 when that is NULL; Rows[0] needs
                // the address row to exist, otherwise this line throws.
                var bezeichnung = GetSafe.ToStr(db.Ticket.SQLausführen($"Select COALESCE(Suchbegriff, Firma1) as Bezeichnung from adressen where ID={AdressID}", false).Rows[0][0]);
                db.Ticket.SQLausführen("Insert Into verbindungenNeu (AdresseID,Bezeichnung) VALUES " + 
                    $"({AdressID},@Bezeichnung)",new SqlParameter[] { new SqlParameter { ParameterName = "@Bezeichnung", Value = bezeichnung } });
                // The table is read again so the seeded row comes back with the ID the database
                // gave it.
                dtVerbindungen = db.Ticket.SQLausführen($"Select * from VerbindungenNeu where AdresseID={AdressID}", false);
            }

            var Data = new List<mVerbindungenListe>();
            foreach(DataRow mc in dtVerbindungen.Rows)
            {
                var ml = new mVerbindungenListe();
                ml.ID = GetSafe.ToInt(mc["ID"]);
                ml.Art = GetSafe.ToInt(mc["Art"]);
                ml.AdresseID = GetSafe.ToInt(mc["AdresseID"]);
                ml.Bezeichnung = GetSafe.ToStr(mc["Bezeichnung"]);
                ml.Inhalt = GetSafe.ToStr(mc["Inhalt"]);
                // A NULL Sort or ParentID leaves the property at its default, so Parent then has
                // no value.
                if (mc["Sort"] != DBNull.Value)
                    ml.Sort = GetSafe.ToInt(mc["Sort"]);
                if (mc["ParentID"] != DBNull.Value)
                    ml.Parent = GetSafe.ToInt(mc["ParentID"]);
                // A freshly loaded item starts with no recorded changes, so SaveChanges skips it
                // until it is edited.
                ml.Changes.Clear();
                Data.Add(ml);
            }

            return Data;
        }

        public int GetCountVerbindungen(int AdressID)
        {
            // Only Art 1 rows are counted, so folders (Art 0) are not included.
            var result = GetSafe.ToInt(db.Ticket.SQLausführen("Select Count(*) from VerbindungenNeu v " +
                $"Where v.AdresseID={AdressID} and v.Art=1",false).Rows[0][0]);
            return result;
        }

        public int CreateConnection(int AdresseID,int ParentID)
        {
            // Adds a connection (Art 1) under ParentID with the placeholder name 'Neue
            // Verbindung'.
            var result = db.Ticket.SQLausführen("Insert Into VerbindungenNeu (AdresseID,Art,ParentID,Bezeichnung) VALUES " +
                $"({AdresseID},1,{ParentID},'Neue Verbindung')", false);
            // The first cell of the returned table is taken as the new ID; an empty result gives
            // 0.
            if (result.Rows.Count > 0)
                return Conversions.ToInteger(result.Rows[0][0]);
            else
                return 0;
        }

        public int CreateFolder(int AdresseID, int ParentID, string Bezeichnung)
        {
            // Adds a folder (Art 0); the name goes in as a parameter and the result is read the
            // same way as in CreateConnection.
            var result = db.Ticket.SQLausführen("Insert Into VerbindungenNeu (AdresseID,Bezeichnung,ParentID,Art) VALUES " +
                $"({AdresseID},@Bezeichnung,{ParentID},0)", new SqlParameter[] { new SqlParameter { ParameterName = "@Bezeichnung", Value = Bezeichnung } });
            if (result.Rows.Count > 0)
                return Conversions.ToInteger(result.Rows[0][0]);
            else
                return 0;
        }

        public void Loeschen(int ID)
        {
            // Only the row with this ID is deleted; rows whose ParentID points to it are not
            // changed by this statement.
            db.Ticket.SQLausführen($"Delete from VerbindungenNeu where ID={ID}",false);
        }

        public void SaveChanges(mVerbindungenListe[] Liste)
        {
            foreach(var item in Liste)
            {
                // Items without recorded changes are not written.
                if(item.Changes.Count > 0)
                {
                    var parentID = new SqlParameter { ParameterName = "@ParentID" };
                    // A Parent without a value is stored as SQL NULL.
                    if (!item.Parent.HasValue)
                        parentID.Value = DBNull.Value;
                    else
                        parentID.Value = item.Parent;
                    // Only ParentID, Bezeichnung, Inhalt and Sort are written; Art and AdresseID
                    // keep their stored values.
                    db.Ticket.SQLausführen("Update VerbindungenNeu Set ParentID=@ParentID, Bezeichnung=@Bezeichnung," + 
                        $"Inhalt=@Inhalt,Sort=@Sort Where ID={item.ID}", new SqlParameter[] {
                            parentID,
                            new SqlParameter{ParameterName="@Bezeichnung",Value = item.Bezeichnung},
                            new SqlParameter{ParameterName="@Inhalt",Value = item.Inhalt},
                            new SqlParameter{ParameterName="@Sort",Value = item.Sort}
                        });
                    // Clearing after the write keeps a repeated SaveChanges call from writing the
                    // same item again.
                    item.Changes.Clear();
                }
            }
        }

    }
}
