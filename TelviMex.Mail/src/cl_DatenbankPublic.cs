using TelviMex.Core;
using System;
using System.Data.SqlClient;

namespace TelviMex.Mail
{
    /// <summary>
    /// Holds the database accessors for the mail module; both getters only pass through the shared
    /// Core instances.
    /// </summary>
    internal static class mDatenbankPublic
    {
        public static bool SchnellBeenden;
        private static datenbank GetDB()
        {

            return TelviMex.Core.db.Ticket;
        }
        private static datenbank GetDB_Fremd()
        {

            return TelviMex.Core.db.Fremd;
        }

    }
    internal static class pM_DBHilfe
    {
        /// <summary>
        /// Both DBNull and null map to DefaultValue, so a missing column and a null reference read
        /// the same.
        /// </summary>
        public static string? GetValueString(object value, string DefaultValue)
        {
            if (value == DBNull.Value)
                return DefaultValue;
            if (value == null)
                return DefaultValue;


            return value.ToString();
        }


        public static bool GetValueBoolean(object value, bool DefaultValue)
        {
            if (value == DBNull.Value)
                return DefaultValue;
            if (value == null)
                return DefaultValue;

            // Only "0"/"1" and "false"/"true" in any case are recognised; anything else, such as
            // "yes" or "2", returns DefaultValue.
            if (value.ToString() == "0" | value.ToString().ToLower() == "false")
                return false;
            if (value.ToString() == "1" | value.ToString().ToLower() == "true")
                return true;



            return DefaultValue;
        }

        public static int GetValueInteger(object value, int DefaultValue)
        {
            if (value == DBNull.Value)
                return DefaultValue;
            if (value == null)
                return DefaultValue;
            int vInteger;
            // Parsing uses the current culture, so "12" gives 12 while "12.5" or "abc" fall back
            // to DefaultValue.
            if (int.TryParse(value.ToString(), out vInteger))
                return vInteger;

            return DefaultValue;
        }
    }
}
