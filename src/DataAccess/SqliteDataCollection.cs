using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using GalraZo.Definition;

namespace GalraZo.DataAccess
{
    /// <summary>
    /// The collection is also an enumerator, but each foreach takes its own enumerator over the
    /// rows.
    /// </summary>
    public class SqliteDataCollection : IDataCollectionBase, IEnumerator, IEnumerable
    {
        private readonly List<SqliteDataRecord> _sqliteDataRecord = new List<SqliteDataRecord>();

        private SqliteDataRecord _currrent;

        private int _index;

        public SqliteDataCollection(SQLiteDataReader sqliteDataRecord)
        {
            // All rows are copied into the list here, so Count and the indexer are fixed after
            // construction.
            _index = 0;

            foreach (DbDataRecord item in sqliteDataRecord)
            {
                var dataRecord = new SqliteDataRecord(item);
                _sqliteDataRecord.Add(dataRecord);
            }
        }

        public IDataRecordBase this[int index]
        {
            get { return _sqliteDataRecord[index]; }
        }

        public object Current
        {
            get { return _currrent; }
        }

        /// <summary>
        /// Returns false once every row has been visited, and keeps returning false until Reset.
        /// </summary>
        public bool MoveNext()
        {
            if (_index == _sqliteDataRecord.Count())
            {
                return false;
            }
            _currrent = _sqliteDataRecord[_index];
            _index++;
            return true;
        }

        /// <summary>
        /// Only the position is reset, so Current still returns the last row until MoveNext is
        /// called.
        /// </summary>
        public void Reset()
        {
            _index = 0;
        }

        /// <summary>
        /// A new enumerator each time, so loops over one collection do not share a position.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return _sqliteDataRecord.GetEnumerator();
        }
    }
}
