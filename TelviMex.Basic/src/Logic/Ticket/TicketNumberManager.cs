/*
 * Gives a ticket its display number once. It reads the ticket row and returns any number already
 * stored; otherwise it fills the configured template's {Nummer} and {JNummer} placeholders with
 * counters from a database procedure, then {Monat} and {Jahr}, and writes the result back. The
 * sync and async methods take the same steps against Daten.db.Ticket. PadZeros turns an x-digit
 * suffix in the template into leading zeros.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace TelviMex.Basic.Logic.Ticket
{
    public class TicketNumberManager
    {
        public string CreateTicketNumber(int TicketID)
        {
            // This is the result when the template holds neither {Nummer} nor {JNummer}, so ID 517
            // gives "517".
            string neueTicketNummer = TicketID.ToString();

            // get
            DataTable dtTicket = Daten.db.Ticket.Select($"Select TicketNR,GUID from Ticket where ID={TicketID}");

            // check
            if (dtTicket.Rows.Count == 0)
                return "0";

            // check if ticket has a number already
            if (dtTicket.Rows[0]["TicketNR"] != DBNull.Value)
                return dtTicket.Rows[0]["TicketNR"].ToString();


            // check if the user has a defined format for the ticket number
            string TicketNr = PublicSettings.Instance.Allgemein.TicketNr;
            // An empty or missing setting falls back to the plain running counter.
            if (string.IsNullOrEmpty(TicketNr))
            {
                TicketNr = "{Nummer}";
            }

            // contains variable? create new number
            if (TicketNr.Contains("{Nummer}") || TicketNr.Contains("{JNummer}"))
            {
                // get next ticker number
                if (TicketNr.Contains("{Nummer}"))
                {
                    // Each call draws a new counter value, and PadZeros also strips the width
                    // suffix from TicketNr so it never appears in the result.
                    var nummer = GetNextTickerNumber();
                    nummer = PadZeros(ref TicketNr, nummer);

                    // TicketNr is reassigned too, so the {JNummer} step below starts from a
                    // template whose {Nummer} is already filled; otherwise that step would
                    // overwrite the running number.
                    neueTicketNummer = TicketNr = TicketNr.Replace("{Nummer}", nummer);                    
                }

                // get next ticker number of year
                if (TicketNr.Contains("{JNummer}"))
                {
                    // The current year is passed to the procedure instead of Null.
                    var jahresnummer = GetNextTickerNumber(DateTime.Now.Year);
                    var jahresnummer_pad = PadZeros(ref TicketNr, jahresnummer);

                    neueTicketNummer = TicketNr.Replace("{JNummer}", jahresnummer_pad);                    
                }

                // replace other variables
                // {Monat} 2 format 08

                neueTicketNummer = neueTicketNummer.Replace("{Monat}", DirectlyPadZeros(DateTime.Now.Month.ToString(), 2));
                // DirectlyPadZeros only lengthens strings, so month 8 becomes 08 while a
                // four-digit year passes through unchanged.
                neueTicketNummer = neueTicketNummer.Replace("{Jahr}", DirectlyPadZeros(DateTime.Now.Year.ToString(), 2));
            }


            // save
            var guid = Guid.NewGuid().ToString("N");
            // A fresh GUID is made on every call but stored only when the row has none, so an
            // existing GUID is never overwritten.
            if (dtTicket.Rows[0]["GUID"] == DBNull.Value)
            {
                DbParameter[] pars = {
                Daten.db.Ticket.CreateParameter("@TicketNr", DbType.String,neueTicketNummer),
                Daten.db.Ticket.CreateParameter("@GUID", DbType.String, guid)
                };
                // Number and GUID travel as parameters; only the integer ID is interpolated into
                // the SQL.
                Daten.db.Ticket.Update($"Update Ticket Set TicketNr=@TicketNr, GUID=@GUID where ID={TicketID}", pars);
            }
            else
            {
                DbParameter[] pars = {
                Daten.db.Ticket.CreateParameter("@TicketNr", DbType.String,neueTicketNummer)
                };
                Daten.db.Ticket.Update($"Update Ticket Set TicketNr=@TicketNr where ID={TicketID}", pars);
            }

            return neueTicketNummer;
        }

        /// <summary>
        /// Will do the magic to create the TicketNr
        /// </summary>
        /// <param name="TicketID"></param>
        public async Task<string> CreateTicketNumberAsync(int TicketID)
        {
            // Same steps as CreateTicketNumber with awaited database calls, including the "0"
            // result for an unknown ID.
            string neueTicketNummer = TicketID.ToString();

            // get
            DataTable dtTicket = await Daten.db.Ticket.SelectAsync($"Select TicketNR,GUID from Ticket where ID={TicketID}");

            // check
            if (dtTicket.Rows.Count == 0)
                return "0";

            // check if ticket has a number already
            if (dtTicket.Rows[0]["TicketNR"] != DBNull.Value)
                return dtTicket.Rows[0]["TicketNR"].ToString();


            // check if the user has a defined format for the ticket number
            string TicketNr = PublicSettings.Instance.Allgemein.TicketNr;
            if (string.IsNullOrEmpty(TicketNr))
            {
                TicketNr = "{Nummer}";
            }

            // contains variable? create new number
            if (TicketNr.Contains("{Nummer}") || TicketNr.Contains("{JNummer}"))
            {
                // get next ticker number
                if (TicketNr.Contains("{Nummer}"))
                {
                    var nummer = await GetNextTickerNumberAsync();
                    nummer = PadZeros(ref TicketNr, nummer);

                    neueTicketNummer = TicketNr = TicketNr.Replace("{Nummer}", nummer);
                }

                // get next ticker number of year
                if (TicketNr.Contains("{JNummer}"))
                {
                    var jahresnummer = await GetNextTickerNumberAsync(DateTime.Now.Year);
                    var jahresnummer_pad = PadZeros(ref TicketNr, jahresnummer);

                    neueTicketNummer = TicketNr.Replace("{JNummer}", jahresnummer_pad);
                }

                // replace other variables
                // {Monat} 2 format 08

                neueTicketNummer = neueTicketNummer.Replace("{Monat}", DirectlyPadZeros(DateTime.Now.Month.ToString(), 2));
                neueTicketNummer = neueTicketNummer.Replace("{Jahr}", DirectlyPadZeros(DateTime.Now.Year.ToString(), 2));
            }


            // save
            var guid = Guid.NewGuid().ToString("N");
            if (dtTicket.Rows[0]["GUID"] == DBNull.Value)
            {
                DbParameter[] pars = {
                Daten.db.Ticket.CreateParameter("@TicketNr", DbType.String,neueTicketNummer),
                Daten.db.Ticket.CreateParameter("@GUID", DbType.String, guid)
                };
                await Daten.db.Ticket.UpdateAsync($"Update Ticket Set TicketNr=@TicketNr, GUID=@GUID where ID={TicketID}", pars);
            }
            else
            {
                DbParameter[] pars = {
                Daten.db.Ticket.CreateParameter("@TicketNr", DbType.String,neueTicketNummer)
                };
                await Daten.db.Ticket.UpdateAsync($"Update Ticket Set TicketNr=@TicketNr where ID={TicketID}", pars);
            }


            return neueTicketNummer;
        }

        /// <summary>
        /// Returns the first column of the first row from SYRINEX_GetNextNumber, or "0" when there
        /// are no rows. Jahr 0 is sent as the SQL literal Null; any other value is sent as the year
        /// itself.
        /// </summary>
        private async Task<string> GetNextTickerNumberAsync(int Jahr = 0)
        {
            var jahrString = Jahr == 0 ? "Null" : Jahr.ToString();

            DataTable resultDt;
            // MySQL calls procedures with CALL and parentheses; the other branch uses EXECUTE with
            // a bracketed name, the SQL Server form.
            if (Daten.db.Ticket.ConnectionType == TelviMex.Basic.Daten.Database.ConnectionTypes.MySQL)
            {
                resultDt = await Daten.db.Ticket.SelectAsync("Call SYRINEX_GetNextNumber(" + jahrString + ")");
            }
            else
            {
                resultDt = await Daten.db.Ticket.SelectAsync("execute\t[SYRINEX_GetNextNumber] " + jahrString);

            }

            if (resultDt.Rows.Count > 0)
            {
                return resultDt.Rows[0][0].ToString();
            }

            return "0";
        }

        /// <summary>
        /// Synchronous twin of GetNextTickerNumberAsync, with the same Null handling and "0"
        /// fallback.
        /// </summary>
        private string GetNextTickerNumber(int Jahr = 0)
        {
            var jahrString = Jahr == 0 ? "Null" : Jahr.ToString();

            DataTable resultDt;
            if (Daten.db.Ticket.ConnectionType == TelviMex.Basic.Daten.Database.ConnectionTypes.MySQL)
            {
                resultDt = Daten.db.Ticket.Select("Call SYRINEX_GetNextNumber(" + jahrString + ")");
            }
            else
            {
                resultDt = Daten.db.Ticket.Select("execute\t[SYRINEX_GetNextNumber] " + jahrString);

            }

            if (resultDt.Rows.Count > 0)
            {
                return resultDt.Rows[0][0].ToString();
            }

            return "0";
        }

        /// <summary>
        /// Reads the single digit after the first "}x" as a width, removes every "x&lt;digit&gt;"
        /// from the template through ref, and left-pads nextID. For example, "T-{Nummer}x5" with
        /// "42" gives template "T-{Nummer}" and "00042". Without "}x" or a digit after it, both
        /// stay unchanged.
        /// </summary>
        static string PadZeros(ref string template, string nextID)
        {
            if (template.Contains("}x"))
            {

                var xIndex = template.IndexOf("}x");
                if (xIndex + 2 < template.Length)
                {
                    var zahlString = template[xIndex + 2];
                    var zahl = 0;
                    if (int.TryParse(zahlString.ToString(), out zahl))
                    {
                        // The caller then replaces the placeholder in this same template; with two
                        // padded placeholders, the second call finds the next "}x".
                        template = template.Replace($"x{zahlString}", "");

                        nextID = DirectlyPadZeros(nextID, zahl);
                    }
                }
            }

            return nextID;
        }


        /// <summary>
        /// Prepends zeros until the length is reached; longer strings and lengths of 0 or less come
        /// back unchanged.
        /// </summary>
        static string DirectlyPadZeros(string nextID, int length)
        {
            while (nextID.Length < length)
            {
                nextID = "0" + nextID;
            }

            return nextID;
        }
    }
}
