/*
 * Tells whether ticket numbers use the plain "{Nummer}" template and delegates creating the next
 * number for a ticket to TicketNumberManager.
 */
using TelviMex.Basic;
using TelviMex.Basic.DTO.Settings;
using TelviMex.Basic.Logic.Ticket;

using System.Data.SqlClient;
using System.Xml.Serialization;

namespace TelviMex.Core
{
    public class clTicketNummer
    {

        private static bool? _StandardNummer = null;
        public static bool StandardNummern
        {
            get
            {
                // The template is read once and cached for the process, so later settings changes
                // are not seen; an empty template counts as "{Nummer}".
                if (!_StandardNummer.HasValue)
                {
                    var s = PublicSettings.Instance.Allgemein.TicketNr;
                    if (string.IsNullOrEmpty(s))
                        s = "{Nummer}";

                    if (s == "{Nummer}")
                        _StandardNummer = true;
                    else
                        _StandardNummer = false;
                }

                if (_StandardNummer.HasValue && _StandardNummer.Value == true)
                    return true;
                return false;
            }
        }



        /// <summary>
        /// Returns whatever CreateTicketNumber builds for the ticket ID.
        /// </summary>
        public static string SetNextTicketNummer(int TicketID)
        {
            var ticketNumberManager = new TicketNumberManager();

            return ticketNumberManager.CreateTicketNumber(TicketID);

        }
    }
}
