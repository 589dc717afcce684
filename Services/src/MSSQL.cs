/*
 * Runs SQL Server statements for the ISQL contract, opening a fresh connection from
 * ConnectionString for each call, copying the caller's parameters onto a new command and disposing
 * both on return. Reads come back as a DataTable wrapped in a QueryResponse, inserts as the new
 * identity or -1, and updates and deletes as a success flag. CheckConnection only tests that a
 * connection opens. Exceptions are caught inside each method rather than thrown. Select logs the
 * failing statement with parameter values written in, and uses the console when no logger is set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Models;
using Models.Interfaces;
using Models.Response;

namespace Services
{
    public class MSSQL : ISQL
    {
        public string ConnectionString { get; set; }

        public ILogger<MSSQL> Logger { get; }

        /// <summary>
        /// A null serviceProvider leaves Logger null, which the failure paths check for; otherwise
        /// GetRequiredService throws if no ILogger&lt;MSSQL&gt; is registered.
        /// </summary>
        public MSSQL(string connectionString, IServiceProvider serviceProvider)
        {
            this.ConnectionString = connectionString;

            if (serviceProvider != null)
            {
                Logger = serviceProvider.GetRequiredService<ILogger<MSSQL>>();
            }
        }

        public async Task<QueryResponse<DataTable>> Select(string sql, List<SqlParameter> parameters)
        {
            DataTable dt = new DataTable();
            using SqlConnection conn = new SqlConnection(ConnectionString);
            using SqlCommand cmd = new SqlCommand(sql, conn);
            // The caller's SqlParameter objects are attached directly, and a SqlParameter can sit
            // in only one collection at a time; the Clear call after a successful query detaches
            // them so the same list can be used again.
            foreach (SqlParameter para in parameters)
                cmd.Parameters.Add(para);

            SqlDataAdapter da = new SqlDataAdapter(cmd);
            
            try
            {
                await conn.OpenAsync();

                using SqlDataReader sdr = await cmd.ExecuteReaderAsync();
                // Load takes the columns from the reader's schema and reads every row; on an
                // exception dt is returned with whatever it already holds.
                dt.Load(sdr);

                da.Dispose();
            }
            catch (Exception ex)
            {
                var loggedSql = sql;
                foreach (var para in parameters)
                {
                    // Each parameter name is replaced by its value as text, e.g. WHERE id = @id
                    // with @id = 5 is logged as WHERE id = 5.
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

            cmd.Parameters.Clear();
            return new QueryResponse<DataTable>(true, dt);
        }

        public async Task<int> Insert(string sql, List<SqlParameter> parameters)
        {
            using SqlConnection conn = new SqlConnection(ConnectionString);
            // The appended SELECT makes ExecuteScalar return the identity created in this scope;
            // if the statement creates none, the value is DBNull, the cast to int throws and -1 is
            // returned.
            sql += "; SELECT cast(SCOPE_IDENTITY() as Int)";
            using SqlCommand cmd = new SqlCommand(sql, conn);
            foreach(SqlParameter para in parameters)
                cmd.Parameters.Add(para);

            int id = -1;
            try
            {
                await conn.OpenAsync();

                object returnValue = await cmd.ExecuteScalarAsync();
  
                id = (int)returnValue;

            }
            catch(Exception ex)
            {
                // Logger is null when no service provider was given; the failure is then only
                // returned as -1.
                Logger?.LogError(ex, ex.Message);
            }

            // Detaches the parameters so the caller's list can be attached to another command.
            cmd.Parameters.Clear();

            return id;
        }

        /// <summary>
        /// True only means the statement ran without an exception; the affected row count is
        /// discarded, so an update that matches no rows still returns true.
        /// </summary>
        public async Task<bool> UpdateOrDelete(string sql, List<SqlParameter> parameters)
        {
            using SqlConnection conn = new SqlConnection(ConnectionString);
            using SqlCommand cmd = new SqlCommand(sql, conn);
            foreach (SqlParameter para in parameters)
                cmd.Parameters.Add(para);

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
        /// No query is sent; any exception thrown while opening yields false and is not logged.
        /// </summary>
        public async Task<bool> CheckConnection()
        {
            using SqlConnection conn = new SqlConnection(ConnectionString);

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
