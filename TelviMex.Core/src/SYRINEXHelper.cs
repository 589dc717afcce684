/*
 * Holds static helpers: copying one DataTable row into an object's matching properties by
 * reflection, an uppercase hexadecimal MD5 of an ASCII string, and reformatting a date string for
 * SQL.
 */
using System;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Data;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Security.Cryptography;

namespace TelviMex.Core
{
    public class SYRINEXHelper
    {




        public static object FillClass(object my_class, DataTable dt, int DataRowID=0)
        {


            // Visits every column of row DataRowID; that row is read outside the try, so a bad
            // index throws to the caller, while errors for a single column are swallowed and leave
            // that property unchanged.
            for (int i = 0, loopTo = dt.Columns.Count - 1; i <= loopTo; i++)
            {
                if (!ReferenceEquals(dt.Rows[DataRowID][i], DBNull.Value))
                {
                    try
                    {
                        string name = dt.Columns[i].ColumnName;
                        string datatype = dt.Columns[i].DataType.ToString();
                        object datavalue = dt.Rows[DataRowID][i];
                        // Any column whose type name contains "date", such as System.DateTime, is
                        // handed over as text in the form yyyy-MM-dd HH:mm:ss.
                        if (datatype.ToLower().Contains("date"))
                            datavalue = Conversions.ToDate(datavalue).ToString("yyyy-MM-dd HH:mm:ss");
                        PropertyInfo[] eigenschaften = my_class.GetType().GetProperties(); // Reflection holen aller Properties aus dem Screen object
                        bool gefunden = false;

                        foreach (PropertyInfo eigenschaft in eigenschaften)
                        {
                            // Names must match exactly, including case; columns without a public
                            // property of that name are skipped.
                            if ((eigenschaft.Name ?? "") == (name ?? ""))
                            {
                                gefunden = true;
                                break;
                            }
                        }

                        if (gefunden == true)
                            Interaction.CallByName(my_class, name, CallType.Set, datavalue);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return my_class;
        }

        public static string MD5StringHash(string strString)
        {
            MD5CryptoServiceProvider md5Hasher = new MD5CryptoServiceProvider();
            byte[] arrbytHashValue;
            byte[] arrbytOriginalBytes;
            string strHashData = "";
            string strResult = null;

            // ASCII turns characters outside its range into '?', so this hash differs from
            // clMD5.GetMd5Hash, which uses UTF-8 and lowercase hex.
            arrbytOriginalBytes = System.Text.Encoding.ASCII.GetBytes(strString);
            arrbytHashValue = md5Hasher.ComputeHash(arrbytOriginalBytes);

            // Enthaltene Bytes in hexadezimales Format konvertieren
            for (int intSP = 0, loopTo = arrbytHashValue.Length - 1; intSP <= loopTo; intSP++)
            {
                strResult = Conversion.Hex(arrbytHashValue[intSP]);
                // Conversion.Hex drops the leading zero, so byte 0x0A becomes "A" and is padded to
                // "0A", giving 32 characters in all.
                if (Strings.Len(strResult) == 1)
                    strResult = "0" + strResult;
                strHashData += strResult;
            }

            return strHashData;
        }

        public static string GetDateForSQL(string datum, string art)
        {
            if (string.IsNullOrEmpty(datum))
                return "";
            // Parses with the current culture and throws on text it cannot read; art "ms" selects
            // the compact yyyyMMdd form, and any other value selects the dashed one.
            var d = DateTime.Parse(datum);
            if (art == "ms")
            {
                return d.ToString("yyyyMMdd HH:mm:ss");
            }
            else
            {
                return d.ToString("yyyy-MM-dd HH:mm:ss");
            }
        }
    }
}
