/*
 * DataRow extensions that read a column as T, returning the given default for DBNull or when the
 * read or cast throws.
 */
using System;
using System.Data;

namespace Models.Extentions
{
    public static class DBValueExtention
    {
        public static T DBValue<T>(this DataRow row, string columnName, T defaultValue = default)
        {
            try
            {
                // This is a plain unboxing cast: an Int64 value read as int throws, is caught and
                // yields defaultValue.
                return Convert.IsDBNull(row[columnName]) ? defaultValue : (T)row[columnName];
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("DBValue: Columnname: " + columnName + " - Value: " + row[columnName] + " - " + ex.Message, ex);
                return defaultValue;
            }
        }

        public static T DBValue<T, K>(this DataRow row, string columnName, bool fromGeneric, T defaultValue = default)
        {
            try
            {
                // With fromGeneric the value is unboxed as K and then converted by
                // Convert.ChangeType; with K = long and T = int, 42L becomes 42.
                return Convert.IsDBNull(row[columnName]) ? defaultValue : fromGeneric ? (T)Convert.ChangeType(((K)row[columnName])!, typeof(T)) : (T)row[columnName];
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("DBValue: Columnname: " + columnName + " - Value: " + row[columnName] + " - " + ex.Message, ex);
                return defaultValue;
            }
        }
    }
}
