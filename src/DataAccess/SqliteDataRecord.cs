/*
 * Wraps one DbDataRecord from a query, so callers can read column values by position or by column
 * name through IDataRecordBase; each lookup is forwarded to the wrapped record.
 */
using System.Data.Common;
using GalraZo.Definition;

namespace GalraZo.DataAccess
{
    public class SqliteDataRecord : IDataRecordBase
    {
        private readonly DbDataRecord _dbDataRecord;

        public SqliteDataRecord(DbDataRecord dbDataRecord)
        {
            _dbDataRecord = dbDataRecord;
        }

        public object this[int index]
        {
            get { return _dbDataRecord[index]; }
        }

        public object this[string index]
        {
            get { return _dbDataRecord[index]; }
        }
    }
}
