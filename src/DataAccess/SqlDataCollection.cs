using System;
using System.Collections;
using System.Data;
using System.Linq;
using GalraZo.Definition;
using System.Configuration;

namespace GalraZo.DataAccess
{
    /// <summary>
    /// The collection is also an enumerator, but each foreach takes its own enumerator over the
    /// rows.
    /// </summary>
    [Serializable]
    public class SqlDataCollection : IDataCollectionBase, IEnumerator, IEnumerable
    {
        /// <summary>
        /// This is read once per AppDomain. A value of "0" builds SqlDataRecord rows and "1" builds
        /// SocketDataRecord rows.
        /// </summary>
        private static string datarowtype = ConfigurationSettings.AppSettings["DataRowType"];

        private readonly System.Collections.Generic.List<IDataRecordBase> _sqlDataRecord = new System.Collections.Generic.List<IDataRecordBase>();
        private IDataRecordBase _currrent;
        private int _index;

        public SqlDataCollection()
        {
        }

        public SqlDataCollection(DataTable dataTable)
        {
            IDataRecordBase sqlDataRecord = null;
            // If a row fails to build, it is left out without being logged.
            foreach (DataRow dataRow in dataTable.Rows)
            {
                try
                {
                    if (datarowtype == "0") sqlDataRecord = new SqlDataRecord(dataRow);
                    if (datarowtype == "1") sqlDataRecord = new SocketDataRecord(dataRow);
                    _sqlDataRecord.Add(sqlDataRecord);
                }
                catch (Exception)
                {
                }
            }
        }

        public void AddRow(IDataRecordBase row)
        {
            _sqlDataRecord.Add(row);
        }

        public IDataRecordBase this[int index]
        {
            get
            {
                return _sqlDataRecord[index];
            }
            set
            {
                _sqlDataRecord[index] = value;
            }
        }

        public object Current
        {
            get
            {
                return _currrent;
            }
        }

        public bool MoveNext()
        {
            // At the end, the position returns to 0, so the next walk by MoveNext starts again
            // from the first row.
            if (_index == _sqlDataRecord.Count())
            {
                _index = 0;
                return false;
            }
            _currrent = _sqlDataRecord[_index];
            _index++;
            return true;
        }

        public void Reset()
        {
            _index = 0;
        }

        /// <summary>
        /// A new enumerator each time, so loops over one collection do not share a position.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return _sqlDataRecord.GetEnumerator();
        }
    }
}
