/*
 * Runs SQL against SQL Server for the data access layer through one shared instance. Each call
 * opens its own connection and disposes of it before returning, so between calls the object keeps
 * nothing but the connection string, and calls from several threads never share a connection.
 */
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace GalraZo.DataAccess
{
    /// <summary>
    /// SQL Server through System.Data.SqlClient, one pooled connection a call. The connection
    /// string is the SqlConnectionString setting. Errors reach the caller as SqlException.
    /// </summary>
    public class DBFacade
    {
        private static readonly DBFacade _instrance = new DBFacade();

        /// <summary>
        /// Read once, when the shared instance is built; if the setting is missing, the string is
        /// null and the failure shows at the first call, not at start-up.
        /// </summary>
        private readonly string _connectionString = ConfigurationSettings.AppSettings["SqlConnectionString"];

        public static DBFacade GetInstance()
        {
            return _instrance;
        }

        public object ExecuteScalar(string sql, SqlParameter[] parameters)
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                // A null array means a command without parameters.
                if (parameters != null)
                    command.Parameters.AddRange(parameters);
                connection.Open();
                // Gives the first column of the first row, null when there are no rows, and DBNull
                // when that value is SQL NULL.
                return command.ExecuteScalar();
            }
        }

        public void ExecuteNonQuery(string sql)
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        public DataTable GetTable(string sql, string tableName)
        {
            DataTable dataTable = new DataTable(tableName);
            using (SqlDataAdapter adapter = new SqlDataAdapter(sql, _connectionString))
            {
                // Fill opens and closes the connection itself, which is why no connection is
                // created here.
                adapter.Fill(dataTable);
            }
            return dataTable;
        }
    }
}
