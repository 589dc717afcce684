/*
 * Async database contract: a connection check, a parameterised select returning a DataTable inside
 * a QueryResponse, an insert returning an int, and an update-or-delete returning a bool.
 */
using Models.Response;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace Models.Interfaces
{
    public interface ISQL
    {
        Task<bool> CheckConnection();

        Task<QueryResponse<DataTable>> Select(string sql, List<SqlParameter> parameters);

        Task<int> Insert(string sql, List<SqlParameter> parameters);
        Task<bool> UpdateOrDelete(string sql, List<SqlParameter> parameters);
    }
}
