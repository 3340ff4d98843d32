/*
 * Wraps a DataRow so that callers read its fields by column position or by column name through
 * IDataRecordBase.
 */
using System;
using System.Data;
using GalraZo.Definition;

namespace GalraZo.DataAccess

{
    [Serializable]
    public class SqlDataRecord : IDataRecordBase
    {
        private readonly DataRow _dbDataRecord;

        public SqlDataRecord(DataRow dbDataRecord)
        {
            _dbDataRecord = dbDataRecord;
        }

        #region IDataRecordBase 成员

        /// <summary>
        /// Returns the value as the row stores it, so a database null comes back as DBNull.Value
        /// rather than null.
        /// </summary>
        public object this[int index]
        {
            get
            {
                return _dbDataRecord[index];
            }
        }

        public object this[string index]
        {
            get
            {
                return _dbDataRecord[index];
            }
        }
        #endregion
    }
}
