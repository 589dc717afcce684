/*
 * Copies an address and its contacts from the tables reached through db.Fremd into the adressen
 * and Ansprechpartner tables reached through db.Ticket, linking local rows to source rows via
 * Fremd_ID. adresse_uebernehmen decides which IDs to use, adresse_aktualisieren creates or
 * overwrites the local address row and returns its ID, and RefreshAnsprechpartner then inserts,
 * updates and deletes local contacts to mirror the source. Every step appends a note to loStatus,
 * which grows for the life of the instance.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace TelviMex.Core
{

    public class cl_AdressenSync
    {
        public List<string> loStatus = new List<string>();

        public string adresse_uebernehmen(string adresse_fremd, string adresse_intern = "")
        {
            loStatus.Add("Start " + adresse_fremd + "  " + adresse_intern);

            // A source ID of "0" skips all work and returns adresse_intern as passed.
            if(adresse_fremd != "0")
            {
                if (string.IsNullOrEmpty(adresse_intern))
                {
                    adresse_intern = adresse_aktualisieren(adresse_fremd); // interne Adresse ist noch nicht im Pc vorhanden
                }
                else
                {
                    // es wurde wenigstens schon einmal die Adresse geladen
                    var dtAD = db.Ticket.SQLausführen("Select Fremd_ID from adressen where ID=@ID", new SqlParameter() { ParameterName = "ID", Value = adresse_intern });

                    // A known local ID replaces the passed source ID with the one stored in its
                    // Fremd_ID, and a NULL there becomes an empty string through ToString. If the
                    // local row is missing, the passed source ID is kept and only the contacts are
                    // refreshed.
                    if (dtAD.Rows.Count > 0) // wäre auch die fremdAdressID
                    {
                        adresse_fremd = dtAD.AsEnumerable().ElementAtOrDefault(0)["Fremd_ID"].ToString();

                        // A non-empty result means the source still has the address and this call
                        // has already synced it; an empty one returns the local ID without
                        // touching contacts.
                        if (string.IsNullOrEmpty(adresse_aktualisieren(adresse_fremd)))
                            return adresse_intern; // es ist wohl nur ein lokaler Ticket vorhanden

                        adresse_intern = adresse_aktualisieren(adresse_fremd);
                    }


                }


                // Contacts are refreshed whenever a local ID is known, including when the local
                // row lookup above found nothing.
                if (!string.IsNullOrEmpty(adresse_intern))       // Ansprechpartner aktualiseren
                    RefreshAnsprechpartner(adresse_fremd, adresse_intern);
            }


            return adresse_intern;

        }


        private string adresse_aktualisieren(string adresse_fremd)
        {

            string adresse_intern = null;
            loStatus.Add("adresse_aktualisieren");
            // Einmal lesen in die fremd-Tabelle ->Adresse
            var s = "Select Adresse as Fremd_ID, Mandant,Art,Nummer,Suchbegriff,Anrede,Firma1,Firma2,Name,Vorname,Titel, Strasse,Land,Plz,Ort,[Plz-Postfach] as Plz_Postfach, Postfach, Telefon,Telefon2,Telefax,Handy,Bild1, [E-Mail] as EMail,Internet,Lieferstop,(Select Sum(inc_Min) from Auftrag where Art = 12 and storniert=0 and (Start < @Datum or start is null) and (ende > @Datum or ende is null) and (Deaktiviert = 0 or Deaktiviert is null) and Adresse1 = @Adresse)  as WavMinuten from adressen where Adresse=@Adresse";


            // The query aliases source columns to local names, such as Adresse to Fremd_ID and
            // [Plz-Postfach] to Plz_Postfach, and adds WavMinuten: the sum of inc_Min over Auftrag
            // rows of Art 12 for this address that are not cancelled or deactivated and whose
            // start lies before now and end after now, with a NULL bound counting as open.
            var dt_fremd_daten = db.Fremd.SQLausführen(s, new SqlParameter[] { new SqlParameter() { ParameterName = "@Datum", Value = DateTime.Now }, new SqlParameter() { ParameterName = "@Adresse", Value = adresse_fremd } });
            loStatus.Add("adresse_aktualisieren:dt_fremd_daten" + dt_fremd_daten.Rows.Count.ToString());

            // An unknown source address yields an empty string and writes nothing locally.
            if (dt_fremd_daten.Rows.Count == 0)
                return ""; // wenn nix gefunden


            // check ob die interne Adresse-id vorhanden ist


            string internID = "";
            // The first local row with this Fremd_ID is used; if none exists, a row holding only
            // Fremd_ID is inserted and read back to get its generated ID.
            var dt_int = db.Ticket.SQLausführen("Select * from adressen where Fremd_ID=@Fremd_ID", new SqlParameter() { ParameterName = "Fremd_ID", Value = adresse_fremd });
            if (dt_int.Rows.Count > 0)
            {
                //adresse ist schon vorhanden
                internID = Conversions.ToString(dt_int.Rows[0]["ID"]);

            }
            else
            {
                //adresse ist bisher nicht vorhanden, auch keine indexe müssen gepflegt werden
                db.Ticket.SQLausführen("Insert into adressen (Fremd_ID) VALUES (@Fremd_ID)", new SqlParameter() { ParameterName = "Fremd_ID", Value = adresse_fremd }); // wird hier neu angelegt
                dt_int = db.Ticket.SQLausführen("Select * from adressen where Fremd_ID=@Fremd_ID", new SqlParameter() { ParameterName = "Fremd_ID", Value = adresse_fremd }); // nochmals lesen um die neue ID zu erhalten
                internID = Conversions.ToString(dt_int.Rows[0]["ID"]);
            }

            // falls neu wird hier doch eine neu leere Zeile >adressen< geschrieben

            adresse_intern = internID;
            var sql_lokal = "Select ID,Fremd_ID, Mandant,Art,Nummer,Suchbegriff,Anrede,Firma1,Firma2,Name,Vorname,Titel, Strasse,Land,Plz,Ort, Plz_Postfach, Postfach, Telefon,Telefon2,Telefax,Handy,Bild1, EMail,Internet,Lieferstop,WavMinuten from adressen where ID=" + internID;
            var ds = new DataSet();
            db.Ticket.get_Dataset(sql_lokal, ds, "Adressen");
            // Each local column takes the value of the source column with exactly the same name;
            // ID has no counterpart and is kept, and Fremd_ID is rewritten with the same value.
            for (int i = 0, loopTo = ds.Tables[0].Columns.Count - 1; i <= loopTo; i++)
            {
                for (int a = 0, loopTo1 = dt_fremd_daten.Columns.Count - 1; a <= loopTo1; a++)
                {
                    var spalte_lokal = ds.Tables[0].Columns[i].ColumnName;
                    var spalte_fremd = dt_fremd_daten.Columns[a].ColumnName;
                    if (spalte_lokal == null)
                        spalte_lokal = "";
                    if (spalte_lokal == (spalte_fremd ?? ""))
                    {
                        ds.Tables[0].Rows[0][i] = dt_fremd_daten.Rows[0][a];
                        break;
                    }
                }
            }

            loStatus.Add("adresse_aktualisieren startSave");
            // Writes the changed row back using the same select that loaded it.
            db.Ticket.save_Dataset(new[] { sql_lokal }, ds);

            return adresse_intern;
        }

        private void RefreshAnsprechpartner(string adresse_extern, string adresse_intern)
        {
            // Source contacts match local ones when their Zaehler equals the local Fremd_ID.
            var dt_fremd = db.Fremd.SQLausführen("Select * from Ansprechpartner where Adresse=@Adresse", new SqlParameter() { ParameterName = "@Adresse", Value = adresse_extern });
            var dt_intern = db.Ticket.SQLausführen("Select ID,Fremd_ID from Ansprechpartner where Adresse=@Adresse", new SqlParameter() { ParameterName = "Adresse", Value = adresse_intern });

            loStatus.Add("RefreshAnsprechpartner");
            foreach (DataRow dr_f in dt_fremd.Rows)
            {
                var internID = 0;
                foreach (DataRow dr_i in dt_intern.Rows)
                {
                    if (Conversions.ToInteger(dr_f["Zaehler"]) == Conversions.ToInteger(dr_i["Fremd_ID"]))
                    {
                        internID = Conversions.ToInteger(dr_i["ID"]);
                        break;
                    }
                }

                // Unmatched contacts are inserted; matched ones are updated by Fremd_ID alone,
                // which also sets their adresse to this local address.
                if (internID == 0)
                {
                    // Neue Speichern
                    var sql = "Insert Into ansprechpartner (Fremd_ID,adresse,Anrede,Vorname,Name,Telefon,Handy,EMail,Abteilung) VALUES (@Fremd_ID,@Adresse,@Anrede,@Vorname,@Name,@Telefon,@Handy,@EMail,@Abteilung)";
                    db.Ticket.SQLausführen(sql, AnsprechpartnerParameter(dr_f, adresse_intern));
                }
                else
                {
                    // update der vorhanden
                    var sql = "Update ansprechpartner set adresse=@Adresse,Anrede=@Anrede,Vorname=@Vorname,Name=@Name,Telefon=@Telefon,Handy=@Handy,EMail=@EMail,Abteilung=@Abteilung Where Fremd_ID=@Fremd_ID";
                    db.Ticket.SQLausführen(sql, AnsprechpartnerParameter(dr_f, adresse_intern));
                }

            }


            var dt_dels = db.Fremd.SQLausführen("Select Zaehler from Ansprechpartner where Adresse=@Adresse", new SqlParameter() { ParameterName = "@Adresse", Value = adresse_extern });

            // With no source contacts every local contact of the address is deleted; this case is
            // separate because an empty list would make Not In () invalid SQL.
            if(dt_dels.Rows.Count == 0)
            {
                db.Ticket.SQLausführen("Delete from Ansprechpartner where Adresse=@Adresse", new SqlParameter() { ParameterName = "Adresse", Value = adresse_intern });
            } else
            {

                // Example: Zaehler values 5 and 9 give "5,9", so local contacts of this address
                // with any other Fremd_ID are deleted. Field<int> requires Zaehler to be an int
                // column.
                var delliste1 = string.Join(",", dt_dels.AsEnumerable().Select(row => row.Field<int>(("Zaehler"))).ToArray());
                db.Ticket.SQLausführen("Delete from Ansprechpartner where Fremd_ID Not In (" + delliste1 + ") and Adresse=@Adresse", new SqlParameter() { ParameterName = "Adresse", Value = adresse_intern });

            }

        }

        /// <summary>
        /// Builds the parameters shared by insert and update; text fields go through ToString, so
        /// DBNull becomes an empty string, and apostrophes are removed from the e-mail.
        /// </summary>
        private SqlParameter[] AnsprechpartnerParameter(DataRow dr_f, string adresse_intern)
        {
            return new SqlParameter[]
            {
                new SqlParameter() { ParameterName = "Fremd_ID", Value = dr_f["Zaehler"] },
                new SqlParameter() { ParameterName = "Adresse", Value = adresse_intern },
                new SqlParameter() { ParameterName = "Anrede", Value = dr_f["Anrede"].ToString() },
                new SqlParameter() { ParameterName = "Vorname", Value = dr_f["Vorname"].ToString() },
                new SqlParameter() { ParameterName = "Name", Value = dr_f["Name"].ToString() },
                new SqlParameter() { ParameterName = "Telefon", Value = dr_f["Telefon"].ToString() },
                new SqlParameter() { ParameterName = "Handy", Value = dr_f["Handy"].ToString() },
                new SqlParameter() { ParameterName = "EMail", Value = dr_f["EMail"].ToString().Replace("'", "") },
                new SqlParameter() { ParameterName = "Abteilung", Value = dr_f["Abteilung"].ToString() }
            };
        }

    }
}
