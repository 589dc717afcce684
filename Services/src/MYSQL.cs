/*
 * Implements the same ISQL calls for MySQL, opening a fresh connection per call and rebuilding
 * each incoming SqlParameter as a MySqlParameter by name and value. Select rewrites one SQL Server
 * paging clause into MySQL's LIMIT/OFFSET form, so callers can share a single query text across
 * both databases. Results keep the same shapes as the SQL Server class: a QueryResponse with a
 * DataTable, the new id or -1, or a success flag. Exceptions are caught and logged rather than
 * thrown.
 */
using Devart.Data.MySql;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Models;
using Models.Interfaces;
using Models.Response;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace Services
{
    public class MYSQL : ISQL
    {
        public string ConnectionString { get; set; }

        public ILogger<MSSQL> Logger { get; }

        public MYSQL(string connectionString, IServiceProvider serviceProvider)
        {
            // The stored ConnectionString is the caller's string extended with a UTF-8 charset and
            // further provider options, so it differs from the value that was passed in.
            ConnectionString = connectionString + ";Charset=utf8;License Key=YOUR_DEVART_LICENSE_KEY;";
            if (serviceProvider != null)
            {
                Logger = serviceProvider.GetRequiredService<ILogger<MSSQL>>();
            }
        }

        public async Task<QueryResponse<DataTable>> Select(string sql, List<SqlParameter> parameters)
        {
            DataTable dt = new DataTable();
            try
            {
                // Only this exact spelling is rewritten, e.g. ORDER BY id OFFSET @offset ROWS
                // FETCH NEXT @limit ROWS ONLY becomes ORDER BY id  limit @limit offset @offset.
                // Other spacing or parameter names pass through unchanged.
                if (sql.Contains("OFFSET @offset ROWS FETCH NEXT @limit ROWS ONLY"))
                {
                    sql = sql.Replace("OFFSET @offset ROWS FETCH NEXT @limit ROWS ONLY", " limit @limit offset @offset");
                }

                using MySqlConnection conn = new MySqlConnection(ConnectionString);
                using MySqlCommand cmd = new MySqlCommand(sql, conn);
                // New MySqlParameter objects are built from name and value only, so the caller's
                // SqlParameter objects are never attached to a command, and settings such as type
                // or size are not carried over.
                foreach (SqlParameter para in parameters)
                    cmd.Parameters.Add(new MySqlParameter(para.ParameterName, para.Value));

                MySqlDataAdapter da = new MySqlDataAdapter(cmd);

                
                await conn.OpenAsync();

                using var sdr = await cmd.ExecuteReaderAsync();
                // Load reads all rows into dt; if an exception occurs, dt is returned with
                // whatever it already holds.
                dt.Load(sdr);

                da.Dispose();

                cmd.Parameters.Clear();
            }
            catch (Exception ex)
            {
                // The rewrite above runs inside the try, so when it has happened the log shows the
                // MySQL text rather than the caller's.
                var loggedSql = sql;
                foreach (var para in parameters)
                {
                    loggedSql = loggedSql.Replace(para.ParameterName, Convert.ToString(para.Value));
                }

                if (Logger != null)
                {
                    Logger.LogError(loggedSql);
                    Logger.LogError(ex, ex.Message);
                }
                else
                {
                    Console.WriteLine(loggedSql);
                    Console.WriteLine(ex.Message);
                }

                return new QueryResponse<DataTable>(false, ex.Message, ResponseType.Exception, dt);
            }

            return new QueryResponse<DataTable>(true, dt);
        }

        public async Task<int> Insert(string sql, List<SqlParameter> parameters)
        {
            using MySqlConnection conn = new MySqlConnection(ConnectionString);
            // LAST_INSERT_ID() reports the auto-increment value generated on this same connection.
            // Convert.ToInt32 accepts whichever numeric type the provider returns, and a failure
            // anywhere leaves id at -1.
            sql += "; SELECT cast(LAST_INSERT_ID() as Integer)";
            using MySqlCommand cmd = new MySqlCommand(sql, conn);
            foreach (SqlParameter para in parameters)
                cmd.Parameters.Add(new MySqlParameter(para.ParameterName, para.Value));

            int id = -1;
            try
            {
                await conn.OpenAsync();

                id = Convert.ToInt32(await cmd.ExecuteScalarAsync());
            }
            catch (Exception ex)
            {
                // -1 is returned when the insert fails. Logger is null when no service provider
                // was given, and the failure is then only returned.
                Logger?.LogError(ex, ex.Message);
            }

            // Clearing only affects the MySqlParameter copies; the caller's list stays as it was.
            cmd.Parameters.Clear();

            return id;
        }

        /// <summary>
        /// True only means no exception occurred; the affected row count is ignored.
        /// </summary>
        public async Task<bool> UpdateOrDelete(string sql, List<SqlParameter> parameters)
        {
            using MySqlConnection conn = new MySqlConnection(ConnectionString);
            using MySqlCommand cmd = new MySqlCommand(sql, conn);
            foreach (SqlParameter para in parameters)
                cmd.Parameters.Add(new MySqlParameter(para.ParameterName, para.Value));

            try
            {
                await conn.OpenAsync();

                await cmd.ExecuteNonQueryAsync();

                cmd.Parameters.Clear();
                return true;
            }
            catch (Exception ex)
            {
                Logger?.LogError(ex, ex.Message);

                cmd.Parameters.Clear();
                return false;
            }
        }

        /// <summary>
        /// No query is sent; any exception while opening returns false and is not logged.
        /// </summary>
        public async Task<bool> CheckConnection()
        {
            using MySqlConnection conn = new MySqlConnection(ConnectionString);

            try
            {
                await conn.OpenAsync();
                return true;
            }
            catch
            {

                return false;
            }
        }
    }
}
