using System;
using System.Data;
using System.Linq;
using System.Reflection;
using GalraZo.DataAccess;
using GalraZo.Definition;
using GalraZo.Utilities;
using Xunit;

namespace GalraZo.Tests
{
    public class RecordTests
    {
        private static readonly Guid SomeGuid = Guid.NewGuid();
        private static readonly DateTime SomeTime = new DateTime(2026, 12, 13, 9, 30, 15, DateTimeKind.Local);

        private static DataRow EveryTypeRow()
        {
            DataTable table = new DataTable();
            // Column types come from each value's runtime type, so the row covers every type the
            // encoder handles, down to a byte array.
            object[] values = { 7, 12.5m, 0.25, "铜 cu", true, SomeTime, TimeSpan.FromMinutes(90), SomeGuid, 1L << 40, new byte[] { 1, 2, 3 } };
            string[] names = { "Volume", "Amount", "Ratio", "Name", "IsTrading", "OpenTime", "Hold", "Id", "Ticks", "Raw" };
            for (int i = 0; i < names.Length; i++)
                table.Columns.Add(names[i], values[i].GetType());
            return table.Rows.Add(values);
        }

        private static void AssertEveryType(IDataRecordBase record)
        {
            // These names are lower case while the columns are declared as "Volume" and so on, so
            // lookup by name must ignore case.
            Assert.Equal(7, record["volume"]);
            Assert.Equal(12.5m, record["amount"]);
            Assert.Equal(0.25, record["ratio"]);
            Assert.Equal("铜 cu", record["name"]);
            Assert.Equal(true, record["istrading"]);
            Assert.Equal(SomeTime, record["opentime"]);
            Assert.Equal(TimeSpan.FromMinutes(90), record["hold"]);
            Assert.Equal(SomeGuid, record["id"]);
            Assert.Equal(1L << 40, record["ticks"]);
            Assert.Equal(new byte[] { 1, 2, 3 }, record["raw"]);
            Assert.Equal(7, record[0]);
            Assert.Equal(new byte[] { 1, 2, 3 }, record[9]);
        }

        /// <summary>
        /// The buffer is copied from offset onward; count is the number of body bytes to decode,
        /// without the four-byte length prefix.
        /// </summary>
        private static SocketDataRecord Decode(byte[] buffer, int offset, int count)
        {
            return new SocketDataRecord(buffer.Skip(offset).ToArray(), count);
        }

        [Fact]
        public void SqlDataCollection_BuildsSqlDataRecordsIndexedByPositionAndName()
        {
            DataTable table = EveryTypeRow().Table;
            // A second row of zero, empty and false values, so rows[1] must be its own record and
            // not a copy of the first.
            table.Rows.Add(8, 1m, 0.5, "al", false, SomeTime, TimeSpan.Zero, Guid.Empty, 0L, new byte[0]);
            SqlDataCollection rows = new SqlDataCollection(table);

            Assert.IsType<SqlDataRecord>(rows[0]);
            Assert.Equal("al", rows[1]["Name"]);
            Assert.Equal(8, rows[1][0]);
            // each loop walks every row, after one that stopped early and inside another
            Assert.Same(rows[0], rows.Cast<IDataRecordBase>().First());
            Assert.Equal(2, rows.Cast<IDataRecordBase>().Count());
            // Two rows looped inside two rows give four; a loop that shared its position with the
            // outer one would give fewer.
            Assert.Equal(4, rows.Cast<IDataRecordBase>().SelectMany(row => rows.Cast<IDataRecordBase>()).Count());
        }

        [Fact]
        public void SqlDataCollection_BuildsSocketDataRecordsWhenDataRowTypeIs1()
        {
            // The private static datarowtype setting is swapped by reflection and restored in
            // finally, so later tests still get SqlDataRecord.
            FieldInfo setting = typeof(SqlDataCollection).GetField("datarowtype", BindingFlags.NonPublic | BindingFlags.Static);
            object configured = setting.GetValue(null);
            setting.SetValue(null, "1");
            try
            {
                SqlDataCollection rows = new SqlDataCollection(EveryTypeRow().Table);
                Assert.IsType<SocketDataRecord>(rows[0]);
                Assert.Equal("铜 cu", rows[0]["NAME"]);
            }
            finally
            {
                setting.SetValue(null, configured);
            }
        }

        [Fact]
        public void SocketDataRecord_EncodesARowThatDecodesToTheSameNamesAndValues()
        {
            SocketDataRecord encoded = new SocketDataRecord(EveryTypeRow(), 0);
            byte[] buffer = encoded.GetBuffer();

            Assert.Equal(encoded.GetLength(), buffer.Length);
            // The first four bytes hold the length of the rest; for a 100-byte buffer they read
            // 96.
            Assert.Equal(buffer.Length - 4, ConvertToType.ConvertToInt(buffer, 0));
            AssertEveryType(Decode(buffer, 4, buffer.Length - 4));
        }

        [Fact]
        public void SocketDataRecord_WritesARowIntoTheCallersBufferInTheSameLayout()
        {
            byte[] buffer = new byte[1024];
            SocketDataRecord written = new SocketDataRecord(EveryTypeRow(), buffer);
            // GetLength counts the four-byte prefix, but the caller's buffer receives only the
            // body, as the comparison below shows.
            int length = written.GetLength() - 4;

            AssertEveryType(written);
            AssertEveryType(new SocketDataRecord(buffer, length));
            Assert.Equal(new SocketDataRecord(EveryTypeRow(), 0).GetBuffer().Skip(4), buffer.Take(length));
        }

        [Fact]
        public void SocketDataRecord_EncodingSkipsAColumnItCannotWrite()
        {
            DataTable table = new DataTable();
            table.Columns.Add("Missing", typeof(string));
            table.Columns.Add("Volume", typeof(int));
            // A null in the first column is not written, yet the column after it still decodes.
            byte[] buffer = new SocketDataRecord(table.Rows.Add(DBNull.Value, 3), 0).GetBuffer();

            SocketDataRecord decoded = Decode(buffer, 4, buffer.Length - 4);
            Assert.Equal(3, decoded["volume"]);
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => decoded["missing"]);
        }

        [Fact]
        public void SocketDataRecord_MalformedBufferKeepsTheFieldsReadBeforeTheFault()
        {
            byte[] buffer = new SocketDataRecord(EveryTypeRow(), 0).GetBuffer();
            byte[] body = buffer.Skip(4).ToArray();
            // the fourth column's value length claims more bytes than the buffer holds
            int position = 0;
            // Each column is a four-byte name length and the name, then a four-byte value length
            // followed by that many bytes plus one; hence 4 and 5 added to each length read.
            for (int column = 0; column < 3; column++)
            {
                position += 4 + ConvertToType.ConvertToInt(body, position);
                position += 5 + ConvertToType.ConvertToInt(body, position);
            }
            position += 4 + ConvertToType.ConvertToInt(body, position);
            // The fourth value length is overwritten with the length of the whole body.
            ConvertToBinary.ConvertToBytes(body.Length).CopyTo(body, position);

            SocketDataRecord decoded = new SocketDataRecord(body, body.Length);

            Assert.Equal(7, decoded[0]);
            Assert.Equal(0.25, decoded["ratio"]);
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => decoded[3]);
        }

        [Fact]
        public void SocketDataRecord_DecodesNoMoreThanCountOrTheBufferHolds()
        {
            byte[] buffer = new SocketDataRecord(EveryTypeRow(), 0).GetBuffer();
            byte[] body = buffer.Skip(4).ToArray();
            // First column: 4-byte name length, 6 bytes of "Volume", 5 for the value length and
            // its extra byte, 4-byte int, which makes 19 bytes.
            int firstColumn = 4 + 6 + 5 + 4;

            Assert.Equal(7, new SocketDataRecord(body, firstColumn)["volume"]);
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => new SocketDataRecord(body, firstColumn)[1]);
            // A count far past the end still stops where the buffer ends, three bytes into the
            // second column.
            Assert.Equal(7, new SocketDataRecord(body.Take(firstColumn + 3).ToArray(), int.MaxValue)[0]);
        }
    }
}
