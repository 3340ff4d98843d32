namespace GalraZo.Definition
{
    /// <summary>
    /// What DataBaseHelper asks of a database: SqlDataAccess for SQL Server, SqLiteDataAccess for a
    /// local SQLite file.
    /// </summary>
    public interface IDataAccess
    {
        object ExecuteScalar(string sqlcommand, IDataBaseParameter[] parameters);

        void ExecuteNonQuery(string sqlCommand);

        IDataCollectionBase ExecuteDataTable(string sqlCommand);

        /// <summary>
        /// Queues a parameterized command for the background writer.
        /// </summary>
        void AddQuery(string sqlCommand, IDataBaseParameter[] parameters);
    }
}
