/*
 * Runs SQL against one of two backends chosen by art: "ms" goes through SqlClient and "my" through
 * MySqlConnector. Every backend call opens its own connection from connstr, runs the command and
 * closes it again. It returns a DataTable, a DataSet or null as object. The parameter overload of
 * SQLausführen hands its parameters over in the shared par field, which the backend method copies
 * into its command and then clears. When a backend call sets KeineConnectionZumServer,
 * SQLausführen raises TimeoutToServer(false), waits ten seconds and repeats itself. Most failures
 * are logged and reported through eError instead of being thrown; the RTF writers and a failing
 * connection open in save_Dataset do throw to the caller.
 */
using TelviMex.Basic;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Threading;

namespace TelviMex.Core
{
    public class datenbank
    {
        /// <summary>
        /// Typed as object so it can hold either an SqlConnection or a MySqlConnection;
        /// conn_schließen casts it according to art, and insert_rtf reads it. The backend methods
        /// use their own local connections of the same name, not this field.
        /// </summary>
        public object sql_conn;
        /// <summary>
        /// Set by the constructor when the server's version() text contains "maria" in any letter
        /// case.
        /// </summary>
        private bool IstMaria;
        /// <summary>
        /// Set to true by a backend method only for its one connection-level error code, and reset
        /// to false at the start of each SQLausführen call. While it is true, SqlLog writes nothing
        /// and raises no event.
        /// </summary>
        public bool KeineConnectionZumServer = false;
        /// <summary>
        /// Expected to be "ms" or "my". With any other value the dispatch methods skip both
        /// backends: SQLausführen returns an empty DataTable, get_Dataset and update_Dataset return
        /// ds unchanged, and save_Dataset returns false.
        /// </summary>
        public string art = "";
        public string connstr = "";
        /// <summary>
        /// Holds the parameters for one backend call. The parameter overload of SQLausführen sets
        /// it, and the backend method clears it once it has copied the name and value of each
        /// parameter into its own command. Any call made while it is set uses these parameters.
        /// </summary>
        private SqlParameter[] par;
        public DateTime? TryConnectionAt;

        public string Kennung = "";
        public delegate void TimeoutToServerEventHandler(bool ServerErreicht);
        /// <summary>
        /// Raised with false just before the ten-second wait and with true after a retry that
        /// reached the server again.
        /// </summary>
        public event TimeoutToServerEventHandler TimeoutToServer;

        public delegate void eErrorEventHandler(string Fehler);
        /// <summary>
        /// Receives the error message followed by " Befehl:" and the failing command text or table
        /// name.
        /// </summary>
        public event eErrorEventHandler eError;

        /// <summary>
        /// For "my" without a charset key, asks the server for version() once, using the connection
        /// string unchanged. A version text such as "5.7.30" gets "charset=utf8mb4;" appended and
        /// "5.1.73" does not. The text is appended directly, so my_connstr must already end with a
        /// semicolon. For "ms" a connection timeout is added instead.
        /// </summary>
        internal datenbank(string my_art, string my_connstr)
        {
            art = my_art;
            connstr = my_connstr;
            if (art == "my")
            {
                if (!connstr.Contains("charset"))
                {
                    DataTable dt = (DataTable)SQLausführen_my("select version()", connstr);
                    // A failed version query returns null, which leaves connstr unchanged and
                    // IstMaria false.
                    if (dt != null)
                    {
                        var version = GetSafe.ToStr(dt.Rows[0][0]);
                        if (!version.Contains("5.1"))
                        {
                            connstr = my_connstr + "charset=utf8mb4;";
                        }
                        if (version.ToLower().Contains("maria"))
                        {
                            IstMaria = true;
                        }
                    }
                }
            }
            else
            {
                connstr = AddTimeout(my_connstr);
            }
        }

        /// <summary>
        /// The check is case-sensitive and looks for "Timeout" anywhere in the string. When it is
        /// missing, "Connection Timeout=30;" is appended, so the string must already end with a
        /// semicolon.
        /// </summary>
        private string AddTimeout(string connstr)
        {
            if (!connstr.Contains("Timeout"))
            {
                connstr += "Connection Timeout=30;";
            }
            return connstr;
        }

        /// <summary>
        /// Logging is suppressed while KeineConnectionZumServer is true, so connection-loss errors
        /// reach neither eError nor the log.
        /// </summary>
        private void SqlLog(string Fehler, string befehl = "")
        {
            if (!KeineConnectionZumServer)
            {
                eError?.Invoke(Fehler + " Befehl:" + befehl);
                SYRINEXLog.Write(Fehler + " Befehl:" + befehl, this, true);
            }
        }

        /// <summary>
        /// Dispatches to the backend for art and casts the object result to DataTable; a failed
        /// command gives null. On a lost connection it calls itself after each ten-second wait, so
        /// an unreachable server blocks the caller in ten-second steps until the server answers.
        /// </summary>
        public DataTable SQLausführen(string befehl, bool sql_boost = false)
        {
            DateTime now = DateTime.Now;
            KeineConnectionZumServer = false;
            DataTable dt = new DataTable();
            if (art == "ms")
            {
                dt = (DataTable)SQLausführen_ms(befehl, connstr);
            }
            else if (art == "my")
            {
                dt = (DataTable)SQLausführen_my(befehl, connstr);
            }
            if (KeineConnectionZumServer)
            {
                WaitForServerConnection();
                // The recursive call resets the flag itself and raises TimeoutToServer(true) on
                // its own success. The check just below then raises it a second time for every
                // outer level of the recursion.
                dt = SQLausführen(befehl, sql_boost);
                if (!KeineConnectionZumServer)
                {
                    TimeoutToServer?.Invoke(true);
                }
            }
            return dt;
        }

        /// <summary>
        /// Changes the caller's parameter objects in place: each null Value becomes DBNull.Value,
        /// so that the column receives NULL instead of the parameter being treated as not supplied.
        /// </summary>
        public DataTable SQLausführen(string befehl, params SqlParameter[] para)
        {
            KeineConnectionZumServer = false;
            DataTable dt = new DataTable();
            // Must be set before the backend call, because SQLausführen_ms and SQLausführen_my
            // read their parameters only from this field.
            par = para;
            if (par != null)
            {
                for (int i = 0; i <= par.Length - 1; i++)
                {
                    if (par[i].Value == null)
                    {
                        par[i].Value = DBNull.Value;
                    }
                }
            }

            if (art == "ms")
            {
                dt = (DataTable)SQLausführen_ms(befehl, connstr);
            }
            else if (art == "my")
            {
                dt = (DataTable)SQLausführen_my(befehl, connstr);
            }
            if (KeineConnectionZumServer)
            {
                WaitForServerConnection();
                // Passes para again, because the failed backend call may already have cleared par.
                dt = SQLausführen(befehl, para);
                if (!KeineConnectionZumServer)
                {
                    TimeoutToServer?.Invoke(true);
                }
            }
            // Clears the field even when the backend failed before consuming it, so a later call
            // without parameters does not pick up stale values.
            par = null;
            return dt;
        }

        /// <summary>
        /// Blocks the calling thread for about ten seconds, sleeping one second at a time, and does
        /// not itself test whether the server is reachable.
        /// </summary>
        private void WaitForServerConnection()
        {
            TimeoutToServer?.Invoke(false);
            DateTime wait = DateTime.Now.AddSeconds(10);
            while (DateTime.Now < wait)
            {
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Fills the table tbl_Name in ds through the backend and sets no parameters, so the
        /// command text must be complete. There is no retry on a lost connection: the backend then
        /// returns null, and null is what the caller gets back.
        /// </summary>
        public DataSet get_Dataset(string befehl, DataSet ds, string tbl_Name)
        {
            if (art == "ms")
            {
                ds = (DataSet)SQLausführen_ms(befehl, connstr, true, ds, tbl_Name);
            }
            else if (art == "my")
            {
                ds = (DataSet)SQLausführen_my(befehl, connstr, true, ds, tbl_Name);
            }
            return ds;
        }

        /// <summary>
        /// Same path as get_Dataset, except that the backend calls the adapter's Update for the
        /// table instead of Fill.
        /// </summary>
        public DataSet update_Dataset(string befehl, DataSet ds, string tbl_Name)
        {
            if (art == "ms")
            {
                ds = (DataSet)SQLausführen_ms(befehl, connstr, true, ds, tbl_Name, true);
            }
            else if (art == "my")
            {
                ds = (DataSet)SQLausführen_my(befehl, connstr, true, ds, tbl_Name, true);
            }
            return ds;
        }

        private string get_spalten(string befehl)
        {
            // Commands without "where" yield an empty string.
            if (befehl.ToLower().Contains("where"))
            {
                var befehl_ = befehl.ToLower().Remove(0, befehl.LastIndexOf("where") + 5);
                if (befehl_.ToLower().Contains("order"))
                {
                    befehl_ = befehl_.Remove(befehl_.ToLower().IndexOf("order"));
                }

                List<string> werts = new List<string>();

                while (!befehl_.Contains(","))
                {
                    var parts = befehl_.Split("=".ToCharArray());
                    werts.Add(parts[0].Trim());
                    befehl_ = befehl_.Remove(0, befehl_.IndexOf(",") + 1);
                }
                return befehl_.ToString();
            }
            else { return ""; }
        }

        public object SQLausführen_ms(string befehl, string connstr, bool ds_erstellen = false, DataSet ds = null, string tbl_name = "", bool soll_updaten = false)
        {

            SqlConnection sql_conn = null;
            SqlDataAdapter da;
            DataTable dt = new DataTable();

            try
            {
                sql_conn = new SqlConnection(connstr);
                sql_conn.Open();
                // The upper-case copy is taken before the true/false replacement and is used only
                // to classify the command. The replacement is case-sensitive and covers the whole
                // text, so "aktiv=true" becomes "aktiv=1" while "TRUE" stays as it is.
                string befehlUpper = befehl.ToUpper();
                befehl = befehl.Replace("true", "1");
                befehl = befehl.Replace("false", "0");
                befehlUpper = befehlUpper.Trim();
                var stopwatch = new Stopwatch();
                stopwatch.Start();
                // The & and | operators here are boolean, not bitwise. "SELECT a INTO #t FROM b"
                // contains INTO and so takes the non-query branch.
                if ((befehlUpper.StartsWith("SELECT") & befehlUpper.IndexOf("INTO") < 0) | befehlUpper.StartsWith("TRANSFORM") | befehlUpper.StartsWith("SHAPE") | befehlUpper.StartsWith("EXECUTE") | befehlUpper.StartsWith("EXEC SYS.SP_HELPINDEX"))
                {
                    try
                    {
                        dt = new DataTable();
                        if (par == null)
                        {
                            da = new SqlDataAdapter(befehl, sql_conn);
                        }
                        else
                        {
                            // Each parameter is re-added by name and value, so AddWithValue infers
                            // the type again from the value. The adapter created here is replaced
                            // a few lines further down.
                            da = new SqlDataAdapter("", sql_conn);
                            SqlCommand sqlcmd_2 = new SqlCommand(befehl, sql_conn);
                            foreach (SqlParameter p in par)
                            {
                                sqlcmd_2.Parameters.AddWithValue(p.ParameterName, p.Value);
                            }
                            da = new SqlDataAdapter();
                            da.SelectCommand = sqlcmd_2;
                            // Clearing par here, and again in the non-query branch, makes each
                            // parameter set apply to exactly one command.
                            par = null;
                        }
                        if (!ds_erstellen)
                        { da.Fill(dt); }
                        else
                        {
                            if (!soll_updaten)
                            {
                                da.Fill(ds, tbl_name);
                            }
                            else
                            {
                                da.Update(ds, tbl_name);
                            }
                        }
                        da.Dispose();
                    }
                    catch (Exception ex)
                    {
                        // A failed read is logged and the method still returns the empty dt or the
                        // unchanged ds, not null. Only connection-level failures and other outer
                        // exceptions produce null.
                        SqlLog(ex.Message, befehl);
                    }
                }
                else
                {
                    SqlCommand sqlcmd = new SqlCommand(befehl, sql_conn);
                    if (par != null)
                    {
                        foreach (SqlParameter p in par)
                        {
                            sqlcmd.Parameters.AddWithValue(p.ParameterName, p.Value);
                        }
                        par = null;
                    }
                    try
                    {
                        string result = "Betroffene Datensätze: ";
                        result += sqlcmd.ExecuteNonQuery().ToString();
                        // Read on the same connection right after the non-query, so an INSERT
                        // returns a one-row table whose single column holds the identity it
                        // generated.
                        da = new SqlDataAdapter("SELECT @@IDENTITY", sql_conn);
                        da.Fill(dt);
                    }
                    catch (Exception ex)
                    {
                        SqlLog(ex.Message, befehl);
                    }
                }
                sql_conn.Close();
                stopwatch.Stop();

                // Commands slower than one second are written to the console together with the
                // stopwatch.
                if (stopwatch.ElapsedMilliseconds > 1000)
                {
                    Console.WriteLine(stopwatch.ToString() + " _ " + befehl);
                }
                if (!ds_erstellen)
                {
                    return dt;
                }
                else
                {
                    return ds;
                }
            }
            catch (SqlException sqlx)
            {
                // Only this error code sets KeineConnectionZumServer, which makes SQLausführen
                // wait and retry. Because the flag is set first, the SqlLog call that follows
                // writes nothing. Other SQL errors are logged and return null without a retry.
                if (sqlx.ErrorCode == -2146232060)
                {
                    KeineConnectionZumServer = true;
                    SqlLog(sqlx.Message, befehl);
                    return null;
                }
                SqlLog(sqlx.Message, befehl);
                sql_conn.Close();
                return null;
            }
            catch (DirectoryNotFoundException)
            {
            }
            catch (Exception ex)
            {
                SqlLog(ex.Message, befehl);
                sql_conn.Close();
                return null;
            }
            return null;
        }

        /// <summary>
        /// Rewrites SQL Server syntax for MySQL before running it. Square brackets become
        /// backticks, and the case-sensitive "GETDATE" becomes "CURRENT_DATE", so "GETDATE()" turns
        /// into "CURRENT_DATE()". A "select top N" is turned into a trailing LIMIT N.
        /// Classification, parameter handling and result shapes follow SQLausführen_ms.
        /// </summary>
        public object SQLausführen_my(string befehl, string connstr, bool ds_erstellen = false, DataSet ds = null, string tbl_name = "", bool soll_updaten = false)
        {
            befehl = befehl.Replace("[", "`");
            befehl = befehl.Replace("]", "`");
            befehl = befehl.Replace("GETDATE", "CURRENT_DATE");

            // The test ignores spaces and letter case, so "SELECT  TOP 5" matches as well.
            if (befehl.Replace(" ", "").Trim().ToLower().Contains("selecttop"))
            {
                // For "select top 5 * from t", " top " is found at 6 and scanning starts at 9. It
                // skips "p" and the space, collects "5", and stops at the next non-digit. The
                // command becomes "select  * from t LIMIT 5".
                var start = befehl.IndexOf(" top ", StringComparison.OrdinalIgnoreCase);
                start = start + 3;
                bool ende = false;
                var anzahl = "";
                var zahl_gef = false;
                while (!ende)
                {
                    var iCheck = 0;
                    var checkTest = befehl[start];
                    if (int.TryParse(checkTest.ToString(), out iCheck))
                    {
                        zahl_gef = true;
                        anzahl = anzahl + befehl[start];
                    }
                    else
                    {
                        if (zahl_gef)
                        {
                            ende = true;
                        }
                    }
                    start++;
                }
                // The removal ignores letter case and takes out every occurrence of "top" followed
                // by the count.
                befehl = befehl.Replace("top " + anzahl, "", StringComparison.OrdinalIgnoreCase);
                befehl = befehl + " LIMIT " + anzahl;
            }

            MySqlConnection sql_conn = null;
            MySqlDataAdapter da;
            DataTable dt = new DataTable();
            try
            {
                sql_conn = new MySqlConnection(connstr);
                sql_conn.Open();
                string befehlUpper = befehl.ToUpper();
                befehlUpper = befehlUpper.Trim();
                // Besides SELECT without INTO, only TRANSFORM, SHAPE, calls whose name starts with
                // SYRINEX_, SHOW INDEX FROM and SHOW PROCEDURE are read through the adapter. Every
                // other command, including other CALLs, runs as a non-query.
                if ((befehlUpper.StartsWith("SELECT") & befehlUpper.IndexOf("INTO") < 0) | befehlUpper.StartsWith("TRANSFORM") | befehlUpper.StartsWith("SHAPE") | befehlUpper.StartsWith("CALL SYRINEX_") | befehlUpper.StartsWith("SHOW INDEX FROM") | befehlUpper.StartsWith("SHOW PROCEDURE "))
                {
                    try
                    {
                        da = new MySqlDataAdapter();
                        if (par == null)
                        {
                            da = new MySqlDataAdapter(befehl, sql_conn);
                            da.SelectCommand = new MySqlCommand(befehl, sql_conn);
                        }
                        else
                        {
                            da = new MySqlDataAdapter("", sql_conn);
                            MySqlCommand sqlcmd_2 = new MySqlCommand(befehl, sql_conn);
                            // SqlParameter objects serve here only to carry a name and a value
                            // into MySqlCommand parameters.
                            foreach (SqlParameter p in par)
                            {
                                // Renames the caller's parameter object in place, so a name given
                                // without "@" keeps the prefix after this call.
                                if (!p.ParameterName.StartsWith("@"))
                                {
                                    p.ParameterName = "@" + p.ParameterName;
                                }
                                sqlcmd_2.Parameters.AddWithValue(p.ParameterName, p.Value);
                            }
                            da = new MySqlDataAdapter();
                            da.SelectCommand = sqlcmd_2;
                            par = null;
                        }

                        dt = new DataTable();

                        if (!ds_erstellen)
                        { da.Fill(dt); }
                        else
                        {
                            if (!soll_updaten)
                            {
                                da.Fill(ds, tbl_name);
                            }
                            else
                            {
                                da.Update(ds, tbl_name);
                            }
                        }
                        da.Dispose();
                    }
                    catch (MySqlException ex)
                    {
                        SqlLog(ex.Message, befehl);
                        Console.WriteLine("Error: " + ex.ToString());
                    }
                    finally
                    {
                        sql_conn.Close();
                    }
                }
                else
                {
                    MySqlCommand sqlcmd = new MySqlCommand(befehl, sql_conn);
                    if (par != null)
                    {
                        foreach (SqlParameter p in par)
                        {
                            if (!p.ParameterName.StartsWith("@"))
                            {
                                p.ParameterName = "@" + p.ParameterName;
                            }
                            sqlcmd.Parameters.AddWithValue(p.ParameterName, p.Value);
                        }
                        par = null;
                    }
                    try
                    {
                        string result = "Betroffene Datensätze: ";
                        result += sqlcmd.ExecuteNonQuery().ToString();
                        // LAST_INSERT_ID() is read on the same connection, so after an INSERT the
                        // one-row result holds the id that this insert generated.
                        da = new MySqlDataAdapter("SELECT LAST_INSERT_ID()", sql_conn);
                        da.Fill(dt);
                    }
                    catch (Exception ex)
                    {
                        SqlLog(ex.Message, befehl);
                    }
                }
                sql_conn.Close();

                if (!ds_erstellen)
                {
                    return dt;
                }
                else
                {
                    return ds;
                }
            }
            catch (MySqlException ex)
            {
                // Only this error code counts as no connection and triggers the wait and retry in
                // SQLausführen. Other MySQL errors are logged and return null.
                if ((int)ex.ErrorCode == -2147467259)
                {
                    KeineConnectionZumServer = true;
                    SqlLog(ex.Message, befehl);
                    return null;
                }
                SqlLog(ex.Message, befehl);
                sql_conn.Close();
                return null;
            }
            catch (Exception ex)
            {
                SqlLog(ex.Message, befehl);
                sql_conn.Close();
                return null;
            }
        }

        /// <summary>
        /// Returns the input unchanged.
        /// </summary>
        public string ClearText(string strIn)
        {
            return strIn;
        }

        /// <summary>
        /// befehl[i] must be the SELECT that matches ds.Tables[i], so it needs at least as many
        /// entries as the DataSet has tables. Returns true only when every table was saved, and
        /// false for any art other than "ms" or "my".
        /// </summary>
        public bool save_Dataset(string[] befehl, DataSet ds)
        {
            bool result = false;
            if (art == "ms")
            {
                result = save_dataset_ms(ds, befehl, connstr);
            }
            else if (art == "my")
            {
                result = save_dataset_my(ds, befehl, connstr);
            }
            return result;
        }

        /// <summary>
        /// The connection is opened outside the try block, so a failure to connect reaches the
        /// caller as an exception. The tables are saved in order without a transaction: an error
        /// keeps the tables already written and skips the rest.
        /// </summary>
        private bool save_dataset_ms(DataSet ds, string[] befehl, string connstr)
        {
            SqlConnection SQLConn;
            SqlDataAdapter da;
            bool result = false;
            SQLConn = new SqlConnection(connstr);
            SQLConn.Open();
            try
            {
                for (int i = 0; i <= ds.Tables.Count - 1; i++)
                {
                    // The command builder derives INSERT, UPDATE and DELETE from this SELECT.
                    // SetAllValues false limits an UPDATE to the columns that changed, and
                    // OverwriteChanges matches rows by primary key only.
                    da = new SqlDataAdapter(befehl[i], SQLConn);
                    var cb = new SqlCommandBuilder();
                    cb.DataAdapter = da;
                    cb.SetAllValues = false;
                    cb.ConflictOption = ConflictOption.OverwriteChanges;
                    // Generates the commands now, so a SELECT the builder cannot derive them from
                    // fails here rather than during Update.
                    cb.GetUpdateCommand();
                    // A new row gets the ID that its insert generated on this connection.
                    da.RowUpdated += (s, e) => { if (e.StatementType == StatementType.Insert && e.Errors == null && e.Row.Table.Columns.Contains("ID")) e.Row["ID"] = new SqlCommand("SELECT @@IDENTITY", SQLConn).ExecuteScalar(); };

                    da.Update(ds.Tables[i]);
                    da.Dispose();
                }
                SQLConn.Close();
                result = true;
            }
            catch (Exception ex)
            {
                // Only the first command is logged, whichever table failed.
                SqlLog(ex.Message, befehl[0]);
                SQLConn.Close();
            }

            return result;
        }

        private bool save_dataset_my(DataSet ds, string[] befehl, string connstr)
        {
            MySqlConnection SQLConn;
            MySqlDataAdapter da;
            bool result = false;
            SQLConn = new MySqlConnection(connstr);
            SQLConn.Open();
            try
            {
                for (int i = 0; i <= ds.Tables.Count - 1; i++)
                {
                    // Builds the same per-table adapter and command builder as the SQL Server
                    // variant, using the MySQL types.
                    da = new MySqlDataAdapter(befehl[i], SQLConn);
                    var cb = new MySqlCommandBuilder();
                    cb.DataAdapter = da;
                    cb.SetAllValues = false;
                    cb.ConflictOption = ConflictOption.OverwriteChanges;
                    cb.GetUpdateCommand();
                    // A new row gets the ID that its insert generated on this connection.
                    da.RowUpdated += (s, e) => { if (e.StatementType == StatementType.Insert && e.Errors == null && e.Row.Table.Columns.Contains("ID")) e.Row["ID"] = ((MySqlCommand)e.Command).LastInsertedId; };

                    da.Update(ds.Tables[i]);
                    da.Dispose();
                }
                SQLConn.Close();
                result = true;
            }
            catch (Exception ex)
            {
                // Only the first command is logged, whichever table failed.
                SqlLog(ex.Message, befehl[0]);
                SQLConn.Close();
            }

            return result;
        }

        /// <summary>
        /// Adds the 30-second timeout first, then opens the connection and, if a command is given,
        /// fills a table with it. Returns true only when both succeed; failures are neither logged
        /// nor raised.
        /// </summary>
        public bool ms_test(string connstr, string sql_befehl = "")
        {
            connstr = AddTimeout(connstr);
            SqlConnection SQLConn;
            DataTable dt;
            bool result = false;
            SQLConn = new SqlConnection(connstr);
            try
            {
                SQLConn.Open();
                if (!string.IsNullOrEmpty(sql_befehl))
                {
                    SqlDataAdapter da = new SqlDataAdapter(sql_befehl, SQLConn);
                    dt = new DataTable();
                    da.Fill(dt);
                }
                SQLConn.Close();
                result = true;
            }
            catch (Exception)
            {
                SQLConn.Close();
            }
            return result;
        }

        /// <summary>
        /// Same check as ms_test for MySQL, but no timeout is added to the connection string.
        /// </summary>
        public bool my_test(string connstr, string sql_befehl = "")
        {
            MySqlConnection SQLConn;
            DataTable dt;
            bool result = false;
            SQLConn = new MySqlConnection(connstr);
            try
            {
                SQLConn.Open();
                if (!string.IsNullOrEmpty(sql_befehl))
                {
                    MySqlDataAdapter da = new MySqlDataAdapter(sql_befehl, SQLConn);
                    dt = new DataTable();
                    da.Fill(dt);
                }
                SQLConn.Close();
                result = true;
            }
            catch (Exception)
            {
                SQLConn.Close();
            }
            return result;
        }

        /// <summary>
        /// Returns the name column of sysdatabases for rows with dbid above 4. A failure is logged
        /// and gives an empty table.
        /// </summary>
        public DataTable ms_databases(string connstr)
        {
            SqlConnection SQLConn;
            DataTable dt = new DataTable();
            try
            {
                SQLConn = new SqlConnection(connstr); SQLConn.Open();

                SqlDataAdapter da = new SqlDataAdapter("select name from sysdatabases where dbid > 4", SQLConn);
                dt = new DataTable();
                da.Fill(dt);
            }
            catch (Exception ex)
            {
                SqlLog(ex.Message);
            }

            return dt;
        }

        public DataTable my_databases(string connstr)
        {
            MySqlConnection SQLConn;
            DataTable dt = new DataTable();
            SQLConn = new MySqlConnection(connstr);
            try
            {
                SQLConn.Open();
                // The result has one row per database name visible to the login; a failure is
                // logged and gives an empty table.
                MySqlDataAdapter da = new MySqlDataAdapter("show databases", SQLConn);
                dt = new DataTable();
                da.Fill(dt);
                SQLConn.Close();
            }
            catch (Exception ex)
            {
                SqlLog(ex.Message);
                SQLConn.Close();
            }

            return dt;
        }

        /// <summary>
        /// Writes the values through the helper for art and always returns a new, empty DataTable.
        /// Exceptions from the helpers reach the caller. Every "my" branch makes the same call
        /// whatever state sql_conn is in, and errors raised while closing the shared connection
        /// afterwards are ignored.
        /// </summary>
        public DataTable insert_rtf(string tabelle, string sql_where, string[] felder, Object[] rtf_texte)
        {
            DataTable dt = new DataTable();
            if (art == "ms")
            {
                SQLausführen_ms_rtf(tabelle, sql_where, felder, rtf_texte, connstr);
            }
            else if (art == "my")
            {
                if (sql_conn != null && sql_conn.GetType().ToString() != "System.Object")
                {
                    if ((sql_conn as MySqlConnection).State == ConnectionState.Open)
                    {
                        SQLausführen_my_rtf(tabelle, sql_where, felder, rtf_texte, connstr);
                    }
                    else
                    {
                        SQLausführen_my_rtf(tabelle, sql_where, felder, rtf_texte, connstr);
                    }
                }
                else
                {
                    SQLausführen_my_rtf(tabelle, sql_where, felder, rtf_texte, connstr);
                }
            }
            try
            {
                conn_schließen();
            }
            catch (Exception) { }
            return dt;
        }

        public void SQLausführen_ms_rtf(string tabelle, string sql_where, string[] felder, Object[] rtf_texte, string connstr)
        {
            SqlConnection sql_conn = new SqlConnection(connstr);
            try
            {
                sql_conn = new SqlConnection(connstr);
                sql_conn.Open();
                if (String.IsNullOrEmpty(sql_where))
                {
                    string sqlbef = "Insert Into " + tabelle + " (";
                    for (int i = 0; i <= felder.Length - 1; i++)
                    {
                        sqlbef = sqlbef + felder[i] + ",";
                    }
                    sqlbef = sqlbef.Remove(sqlbef.Length - 1);
                    sqlbef = sqlbef + ") VALUES (";
                    for (int i = 0; i <= felder.Length - 1; i++)
                    {
                        sqlbef = sqlbef + "@" + felder[i] + ",";
                    }
                    sqlbef = sqlbef.Remove(sqlbef.Length - 1);
                    sqlbef = sqlbef + ")";
                    SqlCommand Cmd = new SqlCommand(sqlbef, sql_conn);
                    for (int i = 0; i <= felder.Length - 1; i++)
                    {
                        Cmd.Parameters.AddWithValue("@" + felder[i], rtf_texte[i]);
                    }
                    Cmd.ExecuteNonQuery();
                }
                else
                {
                    string sqlbef = "Update " + tabelle + " set ";
                    for (int i = 0; i <= felder.Length - 1; i++)
                    {
                        sqlbef = sqlbef + felder[i] + "=@" + felder[i] + ",";
                    }
                    sqlbef = sqlbef.Remove(sqlbef.Length - 1);
                    sqlbef = sqlbef + " " + sql_where;
                    SqlCommand Cmd = new SqlCommand(sqlbef, sql_conn);
                    // The UPDATE runs only when the first value is not null. If the first value's
                    // type lies in System.Drawing, every value is cast to Image and stored as
                    // bytes in that image's own format.
                    if (rtf_texte[0] != null)
                    {
                        if (rtf_texte[0].GetType().ToString().StartsWith("System.Drawing"))
                        {
                            for (int i = 0; i <= felder.Length - 1; i++)
                            {
                                Image imageIn = (Image)rtf_texte[i];
                                using (var stream = new MemoryStream())
                                {
                                    imageIn.Save(stream, imageIn.RawFormat);
                                    var imageData = stream.GetBuffer();
                                    Cmd.Parameters.AddWithValue("@" + felder[i], imageData);
                                }
                            }
                            Cmd.ExecuteNonQuery();
                        }
                        else
                        {
                            for (int i = 0; i <= felder.Length - 1; i++)
                            {
                                Cmd.Parameters.AddWithValue("@" + felder[i], rtf_texte[i]);
                            }
                            Cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string meldung = ex.Message;
                SqlLog(meldung, tabelle);
                // The error is logged with the table name and then rethrown to the caller.
                throw;
            }
            finally
            {
                sql_conn.Close();
                sql_conn.Dispose();
            }
        }

        /// <summary>
        /// Builds the same INSERT or UPDATE text as the SQL Server variant, but always binds the
        /// values unchanged, with no image conversion and no null check on the first value.
        /// Exceptions are not logged here and reach the caller; the connection is closed in every
        /// case.
        /// </summary>
        public void SQLausführen_my_rtf(string tabelle, string sql_where, string[] felder, Object[] rtf_texte, string connstr)
        {
            MySqlConnection sql_conn = new MySqlConnection(connstr);
            try
            {
                sql_conn = new MySqlConnection(connstr);
                sql_conn.Open();
                if (String.IsNullOrEmpty(sql_where))
                {
                    string sqlbef = "Insert Into " + tabelle + " (";
                    for (int i = 0; i <= felder.Length - 1; i++)
                    {
                        sqlbef = sqlbef + felder[i] + ",";
                    }
                    sqlbef = sqlbef.Remove(sqlbef.Length - 1);
                    sqlbef = sqlbef + ") VALUES (";
                    for (int i = 0; i <= felder.Length - 1; i++)
                    {
                        sqlbef = sqlbef + "@" + felder[i] + ",";
                    }
                    sqlbef = sqlbef.Remove(sqlbef.Length - 1);
                    sqlbef = sqlbef + ")";
                    MySqlCommand Cmd = new MySqlCommand(sqlbef, sql_conn);
                    for (int i = 0; i <= felder.Length - 1; i++)
                    {
                        Cmd.Parameters.AddWithValue("@" + felder[i], rtf_texte[i]);
                    }
                    Cmd.ExecuteNonQuery();
                }
                else
                {
                    string sqlbef = "Update " + tabelle + " set ";
                    for (int i = 0; i <= felder.Length - 1; i++)
                    {
                        sqlbef = sqlbef + felder[i] + "=@" + felder[i] + ",";
                    }
                    sqlbef = sqlbef.Remove(sqlbef.Length - 1);
                    sqlbef = sqlbef + " " + sql_where;
                    MySqlCommand Cmd = new MySqlCommand(sqlbef, sql_conn);
                    for (int i = 0; i <= felder.Length - 1; i++)
                    {
                        Cmd.Parameters.AddWithValue("@" + felder[i], rtf_texte[i]);
                    }
                    Cmd.ExecuteNonQuery();
                }
            }
            finally
            {
                sql_conn.Close();
            }
        }

        /// <summary>
        /// Closes the shared sql_conn only when it is open, casting it by art. A cast or close
        /// failure is ignored.
        /// </summary>
        public void conn_schließen()
        {
            if (sql_conn != null)
            {
                try
                {
                    if (art == "ms")
                    {
                        SqlConnection conn_ms = (SqlConnection)sql_conn;
                        if (conn_ms.State == ConnectionState.Open)
                        {
                            conn_ms.Close();
                        }
                    }
                    else if (art == "my")
                    {
                        MySqlConnection conn_my = (MySqlConnection)sql_conn;
                        if (conn_my.State == ConnectionState.Open)
                        {
                            conn_my.Close();
                        }
                    }
                }
                catch (Exception) { }
            }
        }
    }
}
