/*
 * Stores and loads each employee's permission set as XML, encrypted and kept in the Rechte column
 * of the Mitarbeiter table. Saving serializes the array to XML, encrypts it and updates the row.
 * Loading reads the row, decrypts the text, strips NUL bytes, deserializes it and lays the result
 * over the default set from DefaultRechte. The sync and async variants follow the same steps.
 * RechtFür then looks up one permission by name in a loaded array.
 */
using TelviMex.Basic.Daten;
using TelviMex.Basic.DTO;
using TelviMex.Basic.Helper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace TelviMex.Basic.Logic.Rechte
{
    public class cl_RechteCode
    {

        /// <summary>
        /// The first fifteen rights take AllesErlaubt, the last four take its inverse, since these
        /// restrict access rather than grant it.
        /// </summary>
        public cl_Rechte[] DefaultRechte(bool AllesErlaubt)
        {
            // The names are the keys used by RechtFür and by the merge in RightsFromDBToClass.
            // Each must stay unique, because a duplicate name would never receive a stored value:
            // the merge stops at the first match.
            List<cl_Rechte> Rechte = new(){
            new cl_Rechte { Name = "Zugriff auf Einstellungen", Erlaubt = AllesErlaubt },
            new cl_Rechte { Name = "Tickets löschen", Erlaubt = AllesErlaubt },
            new cl_Rechte { Name = "CRM öffnen", Erlaubt = AllesErlaubt },
            new cl_Rechte { Name = "Telefonlog öffnen", Erlaubt = AllesErlaubt },
            new cl_Rechte { Name = "E-Mails öffnen", Erlaubt = AllesErlaubt },
            new cl_Rechte { Name = "Notizen öffnen", Erlaubt = AllesErlaubt },
            new cl_Rechte { Name = "Arbeitszeit öffnen", Erlaubt = AllesErlaubt },
            new cl_Rechte { Name = "Nur eigene Arbeitszeit sehen", Erlaubt = AllesErlaubt },
            new cl_Rechte { Name = "Auswertungscenter öffnen", Erlaubt = AllesErlaubt },
            new cl_Rechte { Name = "Tickets berechnen öffnen", Erlaubt = AllesErlaubt },
            new cl_Rechte { Name = "SmartInfos (Adressinformationen aus Wawi) sehen", Erlaubt = AllesErlaubt },
            new cl_Rechte { Name = "E-Mails löschen", Erlaubt = AllesErlaubt },
            new cl_Rechte { Name = "Stichworte bearbeiten", Erlaubt = AllesErlaubt },
            new cl_Rechte { Name = "Mehrere Tickets gleichzeitig abschließen", Erlaubt = AllesErlaubt },
            new cl_Rechte { Name = "Blockliste bearbeiten", Erlaubt = AllesErlaubt },
        };
            // Example: DefaultRechte(true) gives fifteen rights set to true and the last four set
            // to false, and DefaultRechte(false) gives the reverse.
            if (AllesErlaubt)
            {
                // Inverts the flag for the restriction rights added below.
                AllesErlaubt = false;
            }
            else if (AllesErlaubt == false)
            {
                AllesErlaubt = true;
            }

            Rechte.Add(new cl_Rechte { Name = "Nur eigene Tickets sehen/öffnen", Erlaubt = AllesErlaubt });
            Rechte.Add(new cl_Rechte { Name = "Nur eigene Tickets sehen/öffnen/anlegen", Erlaubt = AllesErlaubt });
            Rechte.Add(new cl_Rechte { Name = "Nur zugewiesene Adressen sehen", Erlaubt = AllesErlaubt });
            Rechte.Add(new cl_Rechte { Name = "Ticketlayout für alle bearbeiten", Erlaubt = AllesErlaubt });
            return Rechte.ToArray();
        }

        public async Task<cl_Rechte[]> GetRechteFromMitarbeiterAsync(int mbID)
        {
            // IDs of zero or below are rejected before any query, so they never reach the
            // database.
            if (mbID <= 0)
                throw new Exception($"Mitarbeiter ID ist {mbID}");

            AES_versschlüsseln AESEingabe = new();

            // Only the first returned row is read, so the ID is expected to match at most one
            // employee.
            DataTable dt_rechte = await Daten.db.Ticket.SelectAsync("Select * from Mitarbeiter where ID=" + mbID.ToString());
            if (dt_rechte.Rows.Count == 0)
                throw new Exception($"Mitarbeiter ID {mbID} nicht gefunden");

            // A NULL rights column means full access: the defaults with everything allowed.
            if (dt_rechte.Rows[0]["Rechte"] is DBNull)
            {
                return DefaultRechte(true);
            }
            else
            {
                return RightsFromDBToClass(dt_rechte);
            }
        }

        /// <summary>
        /// Synchronous twin of GetRechteFromMitarbeiterAsync, with the same checks, exceptions and
        /// results.
        /// </summary>
        public cl_Rechte[] GetRechteFromMitarbeiter(int mbID)
        {
            if (mbID <= 0)
                throw new Exception($"Mitarbeiter ID ist {mbID}");

            DataTable dt_rechte = Daten.db.Ticket.Select("Select * from Mitarbeiter where ID=" + mbID.ToString());
            if (dt_rechte.Rows.Count == 0)
                throw new Exception($"Mitarbeiter ID {mbID} nicht gefunden");

            if (dt_rechte.Rows[0]["Rechte"] is DBNull)
            {
                return DefaultRechte(true);
            }
            else
            {
                return RightsFromDBToClass(dt_rechte);
            }
        }

        /// <summary>
        /// The stored XML is laid over the full default set, so rights missing from storage stay
        /// allowed and stored names not in the defaults are dropped.
        /// </summary>
        private cl_Rechte[] RightsFromDBToClass(DataTable dt_rechte)
        {
            AES_versschlüsseln AESEingabe = new();

            string Rechte;
            // The column holds the encrypted text written by SaveRechteFromMitarbeiter, so the
            // same passphrase is needed to decrypt it here.
            Rechte = dt_rechte.Rows[0]["Rechte"].ToString();
            Rechte = AESEingabe.Entschlüsseln(Rechte, passwort: "<RIGHTS_PASSWORD>");

            // Removes NUL bytes, which GetBuffer padding in SerializeRechte can leave after the
            // XML and which would stop deserialization.
            Rechte = CleanInvalidXmlChars(Rechte);

            // The stored array may have fewer or more entries than the defaults; only entries
            // whose names match are copied.
            var tmp_Rechte = DeserializeRechte(Rechte);

            // create default
            var DefaultRechtSet = DefaultRechte(true);


            // feed with data
            foreach (var t in tmp_Rechte)
            {
                foreach (var d in DefaultRechtSet)
                {
                    // Matching is by exact display name, so renaming a right in DefaultRechte
                    // drops its stored value.
                    if (t.Name == d.Name)
                    {
                        d.Erlaubt = t.Erlaubt;
                        break;
                    }
                }
            }

            // The result always has the 19 default entries in default order, whatever was stored.
            return DefaultRechtSet;
        }

        private string CleanInvalidXmlChars(string originalString)
        {
            // Example: "<a/>" followed by two NUL characters becomes "<a/>". UTF-8 encodes no
            // character other than U+0000 with a zero byte, so only NUL characters are removed.
            var rsp = Encoding.UTF8.GetBytes(originalString).Where(b => b != 0x00).ToArray();
            return Encoding.UTF8.GetString(rsp);
        }

        public async Task<bool> SaveRechteFromMitarbeiterAsync(int mbid, cl_Rechte[] rechte)
        {
            try
            {
                AES_versschlüsseln AESEingabe = new();

                string Rechte = SerializeRechte(rechte);
                // Any failure, including the update, is swallowed and reported only as false.
                Rechte = AESEingabe.Verschlüsseln(Rechte, "<RIGHTS_PASSWORD>");

                // Unlike the load methods, mbid is not range-checked before the update.
                string cmdString =
                    "Update Mitarbeiter set Rechte=@Rechte where ID=" + mbid.ToString();


                await Daten.db.Ticket.UpdateAsync(cmdString, new SqlParameter[] {
                    new() { ParameterName = "@Rechte", Value = Rechte },
                });

                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }



        /// <summary>
        /// Synchronous twin of SaveRechteFromMitarbeiterAsync, with the same steps and the same
        /// true/false result.
        /// </summary>
        public bool SaveRechteFromMitarbeiter(int mbid, cl_Rechte[] rechte)
        {
            try
            {
                AES_versschlüsseln AESEingabe = new();

                string Rechte = SerializeRechte(rechte);
                Rechte = AESEingabe.Verschlüsseln(Rechte, "<RIGHTS_PASSWORD>");

                string cmdString =
                    "Update Mitarbeiter set Rechte=@Rechte where ID=" + mbid.ToString();


                Daten.db.Ticket.Update(cmdString, new SqlParameter[] {
                    new() { ParameterName = "@Rechte", Value = Rechte },
                });

                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }

        private string SerializeRechte(cl_Rechte[] rechte)
        {
            MemoryStream stream = new();
            // The serializer is built for the runtime type cl_Rechte[], which is the same type
            // DeserializeRechte reads, so the two XML formats match.
            XmlSerializer ser = new(rechte.GetType());
            ser.Serialize(stream, rechte);

            // GetBuffer returns the whole internal buffer, including unused zero bytes past the
            // written length.
            string rsp = Encoding.UTF8.GetString(stream.GetBuffer());

            stream.Close();
            return rsp;
        }

        private cl_Rechte[] DeserializeRechte(string xml)
        {
            // The one-element array is created only to obtain the cl_Rechte[] type for the
            // serializer.
            XmlSerializer deser = new(new cl_Rechte[1].GetType());
            cl_Rechte[] tmp;

            // The input must be XML with the array root that SerializeRechte writes. Otherwise
            // Deserialize throws, and the load methods do not catch that exception.
            MemoryStream stream = new(Encoding.UTF8.GetBytes(xml));
            tmp = (cl_Rechte[])deser.Deserialize(stream);

            stream.Close();

            return tmp;
        }


        /// <summary>
        /// An unknown name counts as allowed.
        /// </summary>
        public static bool RechtFür(string Name, cl_Rechte[] Rechte)
        {
            // The first entry with a matching name wins, and the comparison is ordinal and
            // case-sensitive. A null array throws in the loop.
            foreach (var recht in Rechte)
            {
                if (recht.Name == Name)
                    return recht.Erlaubt;
            }

            return true;
        }

    }
}
