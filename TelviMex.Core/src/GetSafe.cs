/*
 * Converts database field values that may be DBNull into plain .NET types, using 0, an empty
 * string, false, 0.0 or the default DateTime as fallbacks. ToIntArray applies ToInt to the first
 * column of each DataTable row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace TelviMex.Core
{
    public class GetSafe
    {
        public static int ToInt(Object o)
        {
            if (o != System.DBNull.Value)
            {
                int a = 0;
                // The TryParse result is ignored, so text that is not a whole number, such as
                // "12.5", leaves a at 0.
                int.TryParse(o.ToString(), out a);
                return a;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Same steps as ToInt, so DBNull gives 0 here too, not a null value.
        /// </summary>
        public static int ToIntNull(Object o)
        {
            if (o != System.DBNull.Value)
            {
                int a = 0;
                int.TryParse(o.ToString(), out a);
                return a;
            }
            else
            {
                return 0;
            }
        }

        public static string ToStr(Object o)
        {
            if (o != DBNull.Value)
            {
                return Convert.ToString(o);
            }
            else
            {
                return "";
            }
        }

        public static Boolean ToBool(Object o)
        {
            if (o != DBNull.Value)
            {
                // Convert.ToBoolean maps numbers to true when nonzero and accepts strings reading
                // True or False in any case.
                return Convert.ToBoolean(o);
            }
            else
            {
                return false;
            }
        }

        public static double ToDbl(Object o)
        {
            if (o != DBNull.Value)
            {
                return Convert.ToDouble(o);
            }
            else
            {
                return 0.0;
            }
        }

        public static int[] ToIntArray(System.Data.DataTable dt)
        {
            if (dt.Rows.Count > 0)
            {
                List<int> L = new List<int>();
                foreach (System.Data.DataRow dr in dt.Rows)
                {
                    // Only column 0 is read, and DBNull cells become 0 through ToInt.
                    L.Add(GetSafe.ToInt(dr[0]));
                }
                return L.ToArray();
            }
            else
            {
                return new int[] { };
            }
        }

        public static DateTime ToDate(object o)
        {
            // Prüft, ob das übergebene Objekt null oder DBNull ist
            if (o == null || o is System.DBNull)
            {
                return default(DateTime);
            }

            // Prüfen, ob es sich um ein DateTime handelt
            if (o.GetType() != null && (o.GetType() == typeof(DateTime) || o.GetType() == typeof(System.DateTime)))
            {
                return Convert.ToDateTime(o);
            }

            return default(DateTime);
        }
    }
}
