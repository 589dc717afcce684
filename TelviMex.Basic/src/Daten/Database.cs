using System.ComponentModel.Design;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using MySqlConnector;
using SqlKata;
using SqlKata.Compilers;
using SqlKata.Execution;
using static System.Net.Mime.MediaTypeNames;

namespace TelviMex.Basic.Daten
{
	/// <summary>
	/// Wraps one database, MySQL or SQL Server, chosen by ConnectionType. Every call opens its own
	/// connection and closes it afterwards. Failures are reported through OnError, not thrown.
	/// </summary>
	public class Database
	{
		public event EventHandler<string> OnError;
		public enum ConnectionTypes
		{
			MySQL,
			MsSQL
		}
		public string ConnectionString { get; set; }
		public ConnectionTypes ConnectionType { get; set; }

		/// <summary>
		/// Returns a SqlKata factory over a fresh, unopened connection with a 30 second timeout.
		/// The caller owns that connection.
		/// </summary>
		public QueryFactory GetQueryFactory()
		{
			var connection = CreateConnection();
			Compiler compiler;
			if (ConnectionType == ConnectionTypes.MySQL)
			{
				compiler = new MySqlCompiler();
			}
			else
			{
				compiler = new SqlServerCompiler();
			}

			var db = new QueryFactory(connection, compiler);
			db.QueryTimeout = 30;
			return db;
		}

		/// <summary>
		/// Select Queries für diese Datenbank
		/// </summary>
		/// <param name="query"></param>
		/// <param name="parameters">Parameter mit denen die Query befüllt werden soll (wenn null, dann wird KEINE parameterize Query benutzt!)</param>
		/// <returns></returns>
		public async Task<DataTable> SelectAsync(string query, DbParameter[] parameters = null, CancellationToken token = default(CancellationToken))
		{
			var dt = new DataTable();
			var sw = System.Diagnostics.Stopwatch.StartNew();
			DbConnection conn = await GetOpenConnectionAsync(token);
			try
			{
				// A null connection means opening failed and was already reported through OnError,
				// so an empty table is returned.
				if (conn != null)
				{
					try
					{
						using (DbCommand cmd = conn.CreateCommand())
						{
							if (ConnectionType == ConnectionTypes.MySQL)
							{
								query = CleanUpMySQL(query);
							}

							cmd.CommandText = query;

							AddParameter(parameters, cmd);

							// Disposing the reader, command and connection happens in the using
							// blocks and the finally, so an early return inside them still closes
							// the connection.
							using (var reader = await cmd.ExecuteReaderAsync(token))
							{
								dt.Load(reader);
								return dt;
							}
						}
					}
					catch (OperationCanceledException)
					{
						return dt;
					}
					catch (Exception e)
					{
						// Errors never throw to the caller: OnError gets the message plus the SQL
						// text and an empty table is returned.
						OnError?.Invoke(this, e.Message + Environment.NewLine + query);
					}
				}
				sw.Stop();
				return dt;
			}
			finally
			{
				if (conn != null)
					conn.Dispose();
			}
		}

		/// <summary>
		/// Select Queries für diese Datenbank
		/// </summary>
		/// <param name="query"></param>
		/// <param name="parameters">Parameter mit denen die Query befüllt werden soll (wenn null, dann wird KEINE parameterize Query benutzt!)</param>
		/// <returns></returns>
		public DataTable Select(string query, DbParameter[] parameters = null)
		{
			var dt = new DataTable();
			var sw = System.Diagnostics.Stopwatch.StartNew();
			using (DbConnection conn = GetOpenConnection())
			{
				if (conn != null)
				{
					try
					{
						using (DbCommand cmd = conn.CreateCommand())
						{
							if (ConnectionType == ConnectionTypes.MySQL)
							{
								query = CleanUpMySQL(query);
							}

							cmd.CommandText = query;

							AddParameter(parameters, cmd);

							using (var reader = cmd.ExecuteReader())
							{
								dt.Load(reader);
								return dt;
							}
						}
					}
					catch (OperationCanceledException)
					{
						return dt;
					}
					catch (Exception e)
					{
						OnError?.Invoke(this, e.Message + Environment.NewLine + query);
					}
				}
				sw.Stop();
				return dt;
			}
		}

		/// <summary>
		/// Rewrites T-SQL for MySQL: "top N" becomes a trailing " limit N", brackets become
		/// backticks and GETDATE becomes CURRENT_DATE. Only the word "top" followed by a
		/// space and a digit is the keyword, so a name such as Lieferstop stays as it is.
		/// </summary>
		private string CleanUpMySQL(string query)
		{
			var top = Regex.Match(query, @"\btop\s\d", RegexOptions.IgnoreCase);
			if (top.Success)
			{
				// The +4 skips "top" and one following character, so "SELECT TOP 5 x FROM t" gives
				// pos at '5'. The remove then deletes "TOP 5" and " limit 5" is appended at the
				// end.
				int pos = top.Index + 4;
				int ptr = pos;
				string zahl = "";
				// The digits may end the query.
				while (ptr < query.Length && Char.IsDigit(query[ptr]))
				{
					zahl += query[ptr];
					ptr++;
				}
				query = query.Remove(pos - 4, (ptr - pos) + 4);
				query += " limit " + zahl;
			}

			query = query.Replace("[", "`");
			query = query.Replace("]", "`");
			query = query.Replace("GETDATE", "CURRENT_DATE");
			return query;
		}

		/// <summary>
		/// Select Queries für diese Datenbank
		/// </summary>
		/// <param name="query"></param>
		/// <param name="parameters">Parameter mit denen die Query befüllt werden soll (wenn null, dann wird KEINE parameterize Query benutzt!)</param>
		/// <returns></returns>
		public async Task<string> SelectLargeString(string query, DbParameter[] parameters = null, CancellationToken token = default(CancellationToken))
		{
			var dbValue = "";
			var dt = new DataTable();
			var sw = System.Diagnostics.Stopwatch.StartNew();
			DbConnection conn = await GetOpenConnectionAsync(token);
			try
			{
				if (conn != null)
				{
					try
					{
						using (DbCommand cmd = conn.CreateCommand())
						{
							cmd.CommandText = query;

							AddParameter(parameters, cmd);

							using (var reader = await cmd.ExecuteReaderAsync(token))
							{
								if (await reader.ReadAsync())
								{

									using (var treader = reader.GetTextReader(0))
									{
										var resultstring = new System.Text.StringBuilder();
										int count = 0;
										char[] chars = new char[1];
										// Peek() > 0 also stops at a '\0' character, not just at
										// end of stream.
										while (treader.Peek() > 0)
										{
											await treader.ReadAsync(chars, count, 1);
											resultstring.Append(new string(chars));
										}
										dbValue = resultstring.ToString();
									}
								}
								return dbValue;
							}
						}
					}
					catch (Exception e)
					{
						OnError?.Invoke(this, e.Message + Environment.NewLine + query);
					}
				}
				sw.Stop();
				return dbValue;
			}
			finally
			{
				if (conn != null)
					conn.Dispose();
			}
		}

		/// <summary>
		/// MySQL gets copies built from name and value only, so any DbType on the source parameter
		/// is dropped. SQL Server reuses the given objects and changes a null Value to DBNull.Value
		/// in place. A parameter object can belong to only one command at a time.
		/// </summary>
		private void AddParameter(DbParameter[] parameters, DbCommand cmd)
		{
			if (parameters != null)
			{
				foreach (var item in parameters)
				{
					if (ConnectionType == ConnectionTypes.MySQL)
						cmd.Parameters.Add(new MySqlParameter(item.ParameterName, item.Value));
					else
					{
						if (item.Value == null)
							item.Value = DBNull.Value;
						cmd.Parameters.Add(item);
					}

				}
			}
		}

		/// <summary>
		/// führt einen INSERT, UPDATE oder DELETE Befehl in der Datenbank aus
		/// </summary>
		/// <param name="query"></param>
		/// <param name="parameters"></param>
		public async Task UpdateAsync(string query, DbParameter[] parameters = null, CancellationToken token = default(CancellationToken))
		{
			var dt = new DataTable();
			var sw = System.Diagnostics.Stopwatch.StartNew();
			DbConnection conn = await GetOpenConnectionAsync(token);
			try
			{
				if (conn != null)
				{
					try
					{
						using (DbCommand cmd = conn.CreateCommand())
						{
							cmd.CommandText = query;

							AddParameter(parameters, cmd);

							// ExecuteScalar runs the statement and the first value it returns is
							// discarded. Callers get no affected-row count.
							await cmd.ExecuteScalarAsync(token);
						}
					}
					catch (Exception e)
					{
						OnError?.Invoke(this, e.Message + Environment.NewLine + query);
					}
				}
				sw.Stop();
			}
			finally
			{
				if (conn != null)
					conn.Dispose();
			}
		}

		/// <summary>
		/// führt einen INSERT, UPDATE oder DELETE Befehl in der Datenbank aus
		/// </summary>
		/// <param name="query"></param>
		/// <param name="parameters"></param>
		public void Update(string query, DbParameter[] parameters = null)
		{
			var dt = new DataTable();
			var sw = System.Diagnostics.Stopwatch.StartNew();
			using (DbConnection conn = GetOpenConnection())
			{
				if (conn != null)
				{
					try
					{
						using (DbCommand cmd = conn.CreateCommand())
						{
							cmd.CommandText = query;

							AddParameter(parameters, cmd);

							cmd.ExecuteScalar();
						}
					}
					catch (Exception e)
					{
						OnError?.Invoke(this, e.Message + Environment.NewLine + query);
					}
				}
				sw.Stop();
			}
		}

		/// <summary>
		/// führt einen INSERT, UPDATE oder DELETE Befehl in der Datenbank aus
		/// </summary>
		/// <param name="commands">Query string, Parameter</param>
		public bool ExecuteTransaction(params (string, DbParameter[])[] commands)
		{
			using (DbConnection conn = GetOpenConnection())
			{
				if (conn == null)
					return false;
				DbTransaction transaction = conn.BeginTransaction();

				try
				{
					foreach ((string, DbParameter[]) para in commands)
					{
						string query = para.Item1;
						DbParameter[] parameters = para.Item2;

						using (DbCommand cmd = conn.CreateCommand())
						{
							cmd.Transaction = transaction;
							cmd.CommandText = query;

							AddParameter(parameters, cmd);

							cmd.ExecuteNonQuery();
						}
					}

					transaction.Commit();

					return true;

				}
				catch (Exception ex)
				{
					transaction.Rollback();
					Console.WriteLine(ex.Message);
					OnError?.Invoke(this, ex.Message);
					return false;
				}
				finally
				{
					if (transaction != null)
						transaction.Dispose();
				}
			}
		}


		/// <summary>
		/// führt einen INSERT Befehl in der Datenbank aus, liefert den letzt erstellten ID-Wert
		/// </summary>
		/// <param name="query"></param>
		/// <param name="parameters"></param>
		public async Task<int> InsertAsync(string query, DbParameter[] parameters = null, CancellationToken token = default(CancellationToken))
		{
			var dt = new DataTable();
			DbConnection conn = await GetOpenConnectionAsync(token);
			try
			{
				if (conn != null)
				{
					//limit 1, braucht es eigentlich nicht, da immer nur in ein einzelnes Element geschrieben wird
					if (!query.Trim().EndsWith(";")) query += "; ";
					if (ConnectionType == ConnectionTypes.MySQL)
						query += "SELECT LAST_INSERT_ID()";
					else
						query += "SELECT SCOPE_IDENTITY()";
					try
					{
						using (DbCommand cmd = conn.CreateCommand())
						{
							cmd.CommandText = query;

							AddParameter(parameters, cmd);

							var result = await cmd.ExecuteScalarAsync(token);
							// Returns 0 on any failure. A NULL identity, when no row was inserted,
							// becomes 0 through Convert.ToInt32.
							return Convert.ToInt32(result);
						}
					}
					catch (Exception e)
					{
						OnError?.Invoke(this, e.Message + Environment.NewLine + query);
					}
				}

				return 0;
			}
			finally
			{
				if (conn != null)
					conn.Dispose();
			}
		}

		/// <summary>
		/// führt einen INSERT Befehl in der Datenbank aus, liefert den letzt erstellten ID-Wert
		/// </summary>
		/// <param name="query"></param>
		/// <param name="parameters"></param>
		public int Insert(string query, DbParameter[] parameters = null)
		{
			var dt = new DataTable();
			using (DbConnection conn = GetOpenConnection())
			{
				if (conn != null)
				{
					//limit 1, braucht es eigentlich nicht, da immer nur in ein einzelnes Element geschrieben wird
					if (!query.Trim().EndsWith(";")) query += "; ";
					if (ConnectionType == ConnectionTypes.MySQL)
						query += "SELECT LAST_INSERT_ID()";
					else
						query += "SELECT SCOPE_IDENTITY()";
					try
					{
						using (DbCommand cmd = conn.CreateCommand())
						{
							cmd.CommandText = query;

							AddParameter(parameters, cmd);

							var result = cmd.ExecuteScalar();
							return Convert.ToInt32(result);
						}
					}
					catch (Exception e)
					{
						OnError?.Invoke(this, e.Message + Environment.NewLine + query);
					}
				}

				return 0;
			}
		}

		private async Task<DbConnection> GetOpenConnectionAsync(CancellationToken token)
		{
			try
			{
				DbConnection conn = CreateConnection();
				token.ThrowIfCancellationRequested();
				await conn.OpenAsync(token);
				// A connection that did not reach the Open state is not disposed here.
				if (conn.State == ConnectionState.Open)
				{
					return conn;
				}
			}
			catch (OperationCanceledException)
			{
				return null;
			}
			catch (Exception e)
			{
				OnError?.Invoke(this, e.Message + Environment.NewLine + "GetOpenConnectionAsync");
			}

			return null;
		}

		private DbConnection GetOpenConnection()
		{
			try
			{
				DbConnection conn = CreateConnection();
				conn.Open();
				if (conn.State == ConnectionState.Open)
				{
					return conn;
				}
			}
			catch (OperationCanceledException)
			{
				return null;
			}
			catch (Exception e)
			{
				OnError?.Invoke(this, e.Message + Environment.NewLine + "GetOpenConnectionAsync");
			}

			return null;
		}

		/// <summary>
		/// Mutates ConnectionString on first use: for MySQL without a charset setting it appends
		/// ";charset=utf8mb4;", for example "Server=x" becomes "Server=x;charset=utf8mb4;".
		/// </summary>
		private DbConnection CreateConnection()
		{
			if (ConnectionType == ConnectionTypes.MySQL)
			{
				if (ConnectionString.Contains("charset") == false)
				{
					if (!ConnectionString.EndsWith(";")) ConnectionString += ";";
					ConnectionString += "charset=utf8mb4;";
				}
				return new MySqlConnection(ConnectionString);
			}
			else
			{
				return new SqlConnection(ConnectionString);
			}
		}

		/// <summary>
		/// Builds the provider-specific parameter type that matches ConnectionType.
		/// </summary>
		public DbParameter CreateParameter(string name, DbType dbType, object value)
		{
			if (ConnectionType == ConnectionTypes.MySQL)
			{
				return new MySqlParameter() { ParameterName = name, DbType = dbType, Value = value };
			}
			else
			{
				return new System.Data.SqlClient.SqlParameter() { ParameterName = name, DbType = dbType, Value = value };
			}
		}
	}
}
