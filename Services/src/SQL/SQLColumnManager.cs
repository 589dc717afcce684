/*
 * Reads a JSON array of table definitions from Assets/sql/NewColumns.json when constructed.
 * CreateNewColumns then sends one schema batch per table that creates the table with an
 * auto-increment ID key if it is missing and adds each listed column if it is missing. The
 * TicketsystemDBTypes setting picks between MySQL and SQL Server syntax. Each table entry needs
 * name and columns, and each column needs name, type_mysql and type_mssql.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Models.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Services.SQL
{
    public class SQLColumnManager
    {
        public ISQL Sql { get; }
        public ILogger<SQLColumnManager> Logger { get; }

        /// <summary>
        /// Holds the parsed JArray; it is accessed dynamically, so table.name, table.columns and
        /// column.type_* resolve at runtime against the JSON properties.
        /// </summary>
        private dynamic TablesJSON;

        private Boolean isMSSQL = true;

        public SQLColumnManager(ISQL sql, AppSettingsHelper appSettingsHelper, ILogger<SQLColumnManager> logger)
        {
            Logger = logger;
            var data = System.IO.File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", "sql", "NewColumns.json"));
            TablesJSON = JArray.Parse(data);
            // Only the exact string "MSSQL" selects SQL Server syntax; any other value selects
            // MySQL.
            isMSSQL = (appSettingsHelper.ReadAppSetting<string>("TicketsystemDBTypes", "MYSQL") == "MSSQL");
            Sql = sql;
        }

        public async Task CreateNewColumns()
        {
            foreach (var table in TablesJSON)
            {
                var SQLString = "";
                if (!isMSSQL)
                {
                    SQLString += string.Format("CREATE TABLE IF NOT EXISTS {0}(ID INT AUTO_INCREMENT PRIMARY KEY); ", table.name);
                }
                else
                {
                    // Existence is checked against sys.tables because this branch uses no CREATE
                    // TABLE IF NOT EXISTS form.
                    SQLString += string.Format("IF NOT EXISTS (SELECT * FROM sys.tables WHERE name = '{0}') BEGIN CREATE TABLE {1} ( ID INT IDENTITY(1,1) PRIMARY KEY ); END; ", table.name, table.name);
                }
                var newColumnsSQL = "";
                foreach (var column in table.columns)
                {
                    if (!isMSSQL)
                    {
                        // Clauses are comma-joined for a single ALTER TABLE, e.g. columns a INT
                        // and b TEXT give "ADD COLUMN IF NOT EXISTS a INT,ADD COLUMN IF NOT EXISTS
                        // b TEXT,".
                        newColumnsSQL += string.Format("ADD COLUMN IF NOT EXISTS {0} {1},", column.name, column.type_mysql);
                    }
                    else
                    {
                        // Each column gets its own information_schema check and its own guarded
                        // ALTER TABLE, so the statements are simply concatenated.
                        newColumnsSQL += string.Format("IF NOT EXISTS (SELECT 1 FROM information_schema.columns WHERE table_name='{0}' AND column_name='{1}') ", table.name, column.name)
                            + string.Format("BEGIN ALTER TABLE {0} ADD {1} {2}; END; ", table.name, column.name, column.type_mssql);
                    }
                }
                // A table with an empty columns array gets only its create statement.
                if (newColumnsSQL != "")
                {
                    if (isMSSQL)
                    {
                        SQLString += newColumnsSQL;
                    }
                    else
                    {
                        // The trailing comma left by the loop is trimmed, or the ALTER TABLE would
                        // be invalid.
                        SQLString += string.Format("ALTER TABLE {0} {1};", table.name, newColumnsSQL.TrimEnd(','));
                    }
                }
                // Batches run one table at a time with no parameters, and each is awaited before
                // the next.
                await Sql.UpdateOrDelete(SQLString, new List<SqlParameter>());
            }
        }
    }
}
