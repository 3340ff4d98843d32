/*
 * Holds one row of values that can be read by column position or by lowercase name, and converts
 * rows to and from a binary field layout. Each field in that layout is a 4-byte name length, the
 * name bytes, a 4-byte value length, a 1-byte type code and then the value bytes. The byte[]
 * constructor decodes such a stream into the two lookup dictionaries. The DataRow constructors
 * fill the same dictionaries from a table row. Two of them also encode the row: one keeps
 * per-column byte pieces for GetBuffer to join behind a 4-byte total length, and the other writes
 * fields straight into a caller's array.
 */
using System;
using System.Collections.Generic;
using System.Data;
using GalraZo.Definition;
using GalraZo.Utilities;

namespace GalraZo.DataAccess
{
    /// <summary>
    /// A row kept twice, in a position map and a name map that share the same value objects. The
    /// encoding state (_length and the buffer lists) is filled only by the constructor that
    /// produces it, so GetLength and GetBuffer depend on which constructor built the instance.
    /// </summary>
    [Serializable]
    public class SocketDataRecord : IDataRecordBase
    {
        /// <summary>
        /// Values by field order, keyed 0, 1, 2 and so on. A key is used only after the previous
        /// field or column was stored.
        /// </summary>
        private readonly Dictionary<int, object> _dataIntRow = new Dictionary<int, object>();
        /// <summary>
        /// Values by field or column name. A repeated name keeps the later value, while the
        /// position map keeps both.
        /// </summary>
        private readonly Dictionary<string, object> _dataStringRow = new Dictionary<string, object>();
        /// <summary>
        /// One entry per encoded column, each holding [name length bytes, name bytes]. Only the
        /// (DataRow, int) constructor adds to it, and it stays parallel to RecordBuffers by index.
        /// </summary>
        public List<byte[][]> ColumnBuffers = new List<byte[][]>();
        /// <summary>
        /// Count of encoded field bytes, not including the 4-byte total-length prefix that
        /// GetLength and GetBuffer add. It stays 0 for records decoded from bytes or copied from a
        /// plain DataRow.
        /// </summary>
        private int _length;
        /// <summary>
        /// One entry per encoded column, each holding [5-byte value header, value bytes]. Entry k
        /// belongs with ColumnBuffers entry k.
        /// </summary>
        public List<byte[][]> RecordBuffers = new List<byte[][]>();
        private int _size;
        /// <summary>
        /// The name and value pieces of the column currently being encoded. After construction they
        /// still point at the last column's arrays.
        /// </summary>
        public byte[][] ColumnBuffer;
        public byte[][] RecordBuffer;

        /// <summary>
        /// Decodes fields one after another until count bytes, or the array's end, are used up.
        /// Decoding starts at offset 0 with a field header, so the stream carries no leading total
        /// length. Any bad header or conversion error is logged and stops decoding, and the fields
        /// already read stay available.
        /// </summary>
        public SocketDataRecord(Byte[] buffer, int count)
        {
            int position = 0;
            int j = 0;
            // Bounds the reads to the smaller of count and the buffer size, so a count larger than
            // the array cannot send reads past its end.
            int end = Math.Min(count, buffer.Length);
            while (position < end)
            {
                try
                {
                    // At least the 4-byte name length must remain before it is read.
                    if (end - position < 4)
                        throw new ArgumentOutOfRangeException("buffer");
                    var length = ConvertToType.ConvertToInt(buffer, position);
                    position = position + 4;
                    // Rejects a negative name length, or one that leaves fewer than 4 bytes for
                    // the value length after the name. Example: with 15 bytes in all and position
                    // 4 after the prefix, a name length of 2 passes because 2 ≤ 15 − 4 − 4 = 7.
                    if (length < 0 || length > end - position - 4)
                        throw new ArgumentOutOfRangeException("buffer");
                    var name = ConvertToType.ConvertToString(buffer, position, length);
                    position = position + length;
                    // Reading here is within bounds, because the check above left at least 4 bytes
                    // after the name. The next check then requires the 5-byte value header and
                    // rlength value bytes. In the 15-byte example, position is 6, so 9 bytes
                    // remain, and rlength 4 passes because 4 ≤ 9 − 5.
                    var rlength = ConvertToType.ConvertToInt(buffer, position);
                    if (end - position < 5 || rlength < 0 || rlength > end - position - 5)
                        throw new ArgumentOutOfRangeException("buffer");
                    // The type code is the fifth header byte, after the value length. The value
                    // itself starts right after it.
                    var type = (PlatFormType) buffer[position + 4];
                    position = position + 5;
                    object value = null;
                    // Each case advances position past the value it read. A type code with no case
                    // leaves value null, and that null is still stored under the field's name and
                    // index.
                    switch (type)
                    {
                        // A boolean always takes one byte, whatever rlength says. Any nonzero byte
                        // reads as true.
                        case PlatFormType.Bool:
                            value = Convert.ToBoolean((buffer[position++]));
                            break;
                        // Copies exactly rlength bytes into a new array, so the stored value does
                        // not share memory with the input buffer.
                        case PlatFormType.Byte:
                            var bytes = new byte[rlength];
                            for (var i = 0; i < rlength; i++)
                            {
                                bytes[i] = (buffer[position++]);
                            }
                            value = bytes;
                            break;
                        // These converters read from position, and the cursor then moves by the
                        // declared rlength rather than by what the converter used. The header's
                        // length therefore decides where the next field begins.
                        case PlatFormType.DateTime:
                            value = ConvertToType.ConvertToDateTime(buffer, position);
                            position += rlength;
                            break;
                        case PlatFormType.Double:
                            value = ConvertToType.ConvertToDouble(buffer, position);
                            position += rlength;
                            break;
                        case PlatFormType.Decimal:
                            value = ConvertToType.ConvertToDecimal(buffer, position);
                            position += rlength;
                            break;
                        // The Guid constructor used here throws unless rlength is 16. That
                        // exception ends decoding through the catch below.
                        case PlatFormType.Guid:
                            var guidBytes = new byte[rlength];
                            for (var i = 0; i < rlength; i++)
                            {
                                guidBytes[i] = (buffer[position++]);
                            }
                            value = new Guid(guidBytes);
                            break;
                        case PlatFormType.Int:
                            value = ConvertToType.ConvertToInt(buffer, position);
                            position += rlength;
                            break;
                        case PlatFormType.Long:
                            value = ConvertToType.ConvertToLong(buffer, position);
                            position += rlength;
                            break;
                        // The value length is passed as the string's byte count, so the string's
                        // encoding must match the one ConvertToType expects.
                        case PlatFormType.String:
                            value = ConvertToType.ConvertToString(buffer, position, rlength);
                            position += rlength;
                            break;
                        case PlatFormType.TimeSpan:
                            // A TimeSpan travels as its tick count in a long.
                            value = TimeSpan.FromTicks(ConvertToType.ConvertToLong(buffer, position));
                            position += rlength;
                            break;
                    }
                    // The position key counts only fields that decoded without error. The name key
                    // is stored as read, while the string indexer lowercases its argument, so only
                    // lowercase names can be found by name.
                    _dataIntRow[j++] = value;
                    _dataStringRow[name] = value;
                }
                catch (Exception exsc)
                {
                    // Logging and then leaving the loop drops the rest of the stream, because
                    // after an error the cursor can no longer be trusted to sit on a field
                    // boundary.
                    LogHelper.GetInstance().DealException(exsc);
                    break;
                }
            }
        }

        /// <summary>
        /// Copies every column value as it is, DBNull included, under its index and its lowercase
        /// column name. Nothing is encoded, so GetLength returns 4 and GetBuffer returns only a
        /// zero length prefix.
        /// </summary>
        public SocketDataRecord(DataRow dbDataRecord)
        {
            DataTable dt = dbDataRecord.Table;
            int i = 0;
            foreach (DataColumn dataClumn in dt.Columns)
            {
                try
                {
                    // i grows only after both maps are written, so a column that throws is logged
                    // and skipped, and the next column takes its index.
                    _dataIntRow[i] = dbDataRecord[dataClumn];
                    _dataStringRow[dataClumn.ColumnName.ToLower()] = dbDataRecord[dataClumn];
                    i++;
                }
                catch (Exception exs)
                {
                    LogHelper.GetInstance().DealException(exs);
                }
            }
        }

        /// <summary>
        /// Copies the row like the plain DataRow constructor and also encodes each column into a
        /// ColumnBuffer/RecordBuffer pair. Both pieces are appended to the lists, and their sizes
        /// are added to _length for GetBuffer.
        /// </summary>
        public SocketDataRecord(DataRow dbDataRecord, int reserver)
        {
            DataTable dt = dbDataRecord.Table;
            int i = 0;
            foreach (DataColumn dataClumn in dt.Columns)
            {
                try
                {
                    // Both maps are written before encoding. A column that then fails keeps its
                    // name entry, but because i is not advanced, the next column overwrites this
                    // index in the position map.
                    _dataIntRow[i] = dbDataRecord[dataClumn];
                    _dataStringRow[dataClumn.ColumnName.ToLower()] = dbDataRecord[dataClumn];
                    // Fresh arrays for every column, because the lists keep references to them.
                    // Reusing one pair would make every list entry show the last column.
                    ColumnBuffer = new byte[2][];
                    RecordBuffer = new byte[2][];
                    // The type tests are separate ifs checked in sequence. A value of a type not
                    // listed, such as DBNull, a short or a float, leaves both pairs empty.
                    if (dbDataRecord[dataClumn] is Int32)
                    {
                        var clobuffer = ConvertToBinary.ConvertToBytes(dataClumn.ColumnName.ToLower());
                        ColumnBuffer[0] = ConvertToBinary.ConvertToBytes(clobuffer.Length);
                        ColumnBuffer[1] = clobuffer;
                        var tempint = Convert.ToInt32(dbDataRecord[dataClumn]);
                        // The value header is the value length's first four bytes followed by the
                        // type code. The int case declares 4 bytes with code 1; the others declare
                        // decimal 16/3, double 8/4, long 8/2, DateTime 8/8, TimeSpan 8/7 and bool
                        // 1/0.
                        var buffer = ConvertToBinary.ConvertToBytes(4);
                        RecordBuffer[0] = new byte[5];
                        RecordBuffer[0][0] = buffer[0];
                        RecordBuffer[0][1] = buffer[1];
                        RecordBuffer[0][2] = buffer[2];
                        RecordBuffer[0][3] = buffer[3];
                        RecordBuffer[0][4] = 1;
                        RecordBuffer[1] = ConvertToBinary.ConvertToBytes(tempint);
                    }
                    if (dbDataRecord[dataClumn] is decimal)
                    {
                        var clobuffer = ConvertToBinary.ConvertToBytes(dataClumn.ColumnName.ToLower());
                        ColumnBuffer[0] = ConvertToBinary.ConvertToBytes(clobuffer.Length);
                        ColumnBuffer[1] = clobuffer;
                        var tempint = Convert.ToDecimal(dbDataRecord[dataClumn]);
                        var buffer = ConvertToBinary.ConvertToBytes(16);
                        RecordBuffer[0] = new byte[5];
                        RecordBuffer[0][0] = buffer[0];
                        RecordBuffer[0][1] = buffer[1];
                        RecordBuffer[0][2] = buffer[2];
                        RecordBuffer[0][3] = buffer[3];
                        RecordBuffer[0][4] = 3;
                        RecordBuffer[1] = ConvertToBinary.ConvertToBytes(tempint);
                    }
                    if (dbDataRecord[dataClumn] is double)
                    {
                        var clobuffer = ConvertToBinary.ConvertToBytes(dataClumn.ColumnName.ToLower());
                        ColumnBuffer[0] = ConvertToBinary.ConvertToBytes(clobuffer.Length);
                        ColumnBuffer[1] = clobuffer;
                        var tempint = Convert.ToDouble(dbDataRecord[dataClumn]);
                        var buffer = ConvertToBinary.ConvertToBytes(8);
                        RecordBuffer[0] = new byte[5];
                        RecordBuffer[0][0] = buffer[0];
                        RecordBuffer[0][1] = buffer[1];
                        RecordBuffer[0][2] = buffer[2];
                        RecordBuffer[0][3] = buffer[3];
                        RecordBuffer[0][4] = 4;
                        RecordBuffer[1] = ConvertToBinary.ConvertToBytes(tempint);
                    }
                    // A string declares the byte length of its encoded form and uses code 5. The
                    // body is the encoded bytes, or an empty array when the string is empty.
                    if (dbDataRecord[dataClumn] is string)
                    {
                        var clobuffer = ConvertToBinary.ConvertToBytes(dataClumn.ColumnName.ToLower());
                        ColumnBuffer[0] = ConvertToBinary.ConvertToBytes(clobuffer.Length);
                        ColumnBuffer[1] = clobuffer;
                        var tempstring = Convert.ToString(dbDataRecord[dataClumn]);
                        var buff = ConvertToBinary.ConvertToBytes(tempstring);
                        var buffer = ConvertToBinary.ConvertToBytes(buff.Length);
                        RecordBuffer[0] = new byte[5];
                        RecordBuffer[0][0] = buffer[0];
                        RecordBuffer[0][1] = buffer[1];
                        RecordBuffer[0][2] = buffer[2];
                        RecordBuffer[0][3] = buffer[3];
                        RecordBuffer[0][4] = 5;
                        if (string.IsNullOrEmpty(tempstring))
                        {
                            RecordBuffer[1] = new byte[0];
                        }
                        else
                        {
                            RecordBuffer[1] = buff;
                        }
                    }
                    // A boolean is one byte, 1 or 0, from Convert.ToByte.
                    if (dbDataRecord[dataClumn] is bool)
                    {
                        var clobuffer = ConvertToBinary.ConvertToBytes(dataClumn.ColumnName.ToLower());
                        ColumnBuffer[0] = ConvertToBinary.ConvertToBytes(clobuffer.Length);
                        ColumnBuffer[1] = clobuffer;
                        var tempbool = Convert.ToBoolean(dbDataRecord[dataClumn]);
                        var buffer = ConvertToBinary.ConvertToBytes(1);
                        RecordBuffer[0] = new byte[5];
                        RecordBuffer[0][0] = buffer[0];
                        RecordBuffer[0][1] = buffer[1];
                        RecordBuffer[0][2] = buffer[2];
                        RecordBuffer[0][3] = buffer[3];
                        RecordBuffer[0][4] = 0;
                        RecordBuffer[1] = new byte[1];
                        RecordBuffer[1][0] = Convert.ToByte(tempbool);
                    }
                    // A DateTime is encoded as its ToBinary long, which keeps its Kind along with
                    // its ticks.
                    if (dbDataRecord[dataClumn] is DateTime)
                    {
                        var clobuffer = ConvertToBinary.ConvertToBytes(dataClumn.ColumnName.ToLower());
                        ColumnBuffer[0] = ConvertToBinary.ConvertToBytes(clobuffer.Length);
                        ColumnBuffer[1] = clobuffer;
                        var tempint = Convert.ToDateTime(dbDataRecord[dataClumn]);
                        var buffer = ConvertToBinary.ConvertToBytes(8);
                        RecordBuffer[0] = new byte[5];
                        RecordBuffer[0][0] = buffer[0];
                        RecordBuffer[0][1] = buffer[1];
                        RecordBuffer[0][2] = buffer[2];
                        RecordBuffer[0][3] = buffer[3];
                        RecordBuffer[0][4] = 8;
                        RecordBuffer[1] = ConvertToBinary.ConvertToBytes(tempint.ToBinary());
                    }
                    // A TimeSpan goes out as its tick count, matching the decoder's FromTicks.
                    if (dbDataRecord[dataClumn] is TimeSpan)
                    {
                        var clobuffer = ConvertToBinary.ConvertToBytes(dataClumn.ColumnName.ToLower());
                        ColumnBuffer[0] = ConvertToBinary.ConvertToBytes(clobuffer.Length);
                        ColumnBuffer[1] = clobuffer;
                        var tempint = (TimeSpan)dbDataRecord[dataClumn];
                        var buffer = ConvertToBinary.ConvertToBytes(8);
                        RecordBuffer[0] = new byte[5];
                        RecordBuffer[0][0] = buffer[0];
                        RecordBuffer[0][1] = buffer[1];
                        RecordBuffer[0][2] = buffer[2];
                        RecordBuffer[0][3] = buffer[3];
                        RecordBuffer[0][4] = 7;
                        RecordBuffer[1] = ConvertToBinary.ConvertToBytes(tempint.Ticks);
                    }
                    // A Guid's 16 bytes from ToByteArray are written as they are, with code 6.
                    if (dbDataRecord[dataClumn] is Guid)
                    {
                        var clobuffer = ConvertToBinary.ConvertToBytes(dataClumn.ColumnName.ToLower());
                        ColumnBuffer[0] = ConvertToBinary.ConvertToBytes(clobuffer.Length);
                        ColumnBuffer[1] = clobuffer;
                        var temp = (Guid)dbDataRecord[dataClumn];
                        var temparray = temp.ToByteArray();
                        var buffer = ConvertToBinary.ConvertToBytes(temparray.Length);
                        RecordBuffer[0] = new byte[5];
                        RecordBuffer[0][0] = buffer[0];
                        RecordBuffer[0][1] = buffer[1];
                        RecordBuffer[0][2] = buffer[2];
                        RecordBuffer[0][3] = buffer[3];
                        RecordBuffer[0][4] = 6;
                        RecordBuffer[1] = temparray;
                    }
                    if (dbDataRecord[dataClumn] is long)
                    {
                        var clobuffer = ConvertToBinary.ConvertToBytes(dataClumn.ColumnName.ToLower());
                        ColumnBuffer[0] = ConvertToBinary.ConvertToBytes(clobuffer.Length);
                        ColumnBuffer[1] = clobuffer;
                        var temp = Convert.ToInt64(dbDataRecord[dataClumn]);
                        var buffer = ConvertToBinary.ConvertToBytes(8);
                        RecordBuffer[0] = new byte[5];
                        RecordBuffer[0][0] = buffer[0];
                        RecordBuffer[0][1] = buffer[1];
                        RecordBuffer[0][2] = buffer[2];
                        RecordBuffer[0][3] = buffer[3];
                        RecordBuffer[0][4] = 2;
                        RecordBuffer[1] = ConvertToBinary.ConvertToBytes(temp);
                    }
                    // Any array reaches this branch, but the cast below accepts only byte[]. Other
                    // arrays throw and are logged without being encoded.
                    if (dbDataRecord[dataClumn] is Array)
                    {
                        var clobuffer = ConvertToBinary.ConvertToBytes(dataClumn.ColumnName.ToLower());
                        ColumnBuffer[0] = ConvertToBinary.ConvertToBytes(clobuffer.Length);
                        ColumnBuffer[1] = clobuffer;
                        var temparray = (byte[])dbDataRecord[dataClumn];
                        var buffer = ConvertToBinary.ConvertToBytes(temparray.Length);
                        RecordBuffer[0] = new byte[5];
                        RecordBuffer[0][0] = buffer[0];
                        RecordBuffer[0][1] = buffer[1];
                        RecordBuffer[0][2] = buffer[2];
                        RecordBuffer[0][3] = buffer[3];
                        RecordBuffer[0][4] = 9;
                        if (dbDataRecord[dataClumn] == null)
                        {
                            RecordBuffer[1] = new byte[0];
                        }
                        else
                        {
                            RecordBuffer[1] = temparray;
                        }
                    }
                    // This adds up every column's header and body bytes. For example, an int
                    // column with a 2-byte name adds 4+2+5+4 = 15. A value of no written type
                    // (DBNull) throws here, before its empty buffers are kept for GetBuffer.
                    _length = _length + (ColumnBuffer[0].Length) + (RecordBuffer[0].Length) + (ColumnBuffer[1].Length) +
                              (RecordBuffer[1].Length);
                    // Appending both pieces only after _length has been updated keeps _length
                    // equal to what GetBuffer will copy from the lists.
                    ColumnBuffers.Add(ColumnBuffer);
                    RecordBuffers.Add(RecordBuffer);
                    i++;
                }
                catch (Exception exs)
                {
                    // A failing column is logged and left out of the encoding, and the loop goes
                    // on with the next column.
                    LogHelper.GetInstance().DealException(exs);
                }
            }
        }

        /// <summary>
        /// Writes the fields straight into the caller's buffer, from its start, in the layout the
        /// byte[] constructor reads; the buffer must be large enough. i is the write offset and
        /// column the column count. GetLength is then the bytes written plus 4.
        /// </summary>
        public SocketDataRecord(DataRow dbDataRecord, byte[] buffer)
        {
            // The write position i runs across all columns, and fields are placed back to back
            // from buffer[0]. Unlike the list-based constructor, nothing is kept in ColumnBuffers
            // or RecordBuffers. A later GetBuffer therefore returns the length prefix followed by
            // zero bytes, because the encoded data lives in the caller's array.
            DataTable dt = dbDataRecord.Table;
            int i = 0;
            int column = 0;
            foreach (DataColumn dataClumn in dt.Columns)
            {
                try
                {
                    _dataIntRow[column] = dbDataRecord[dataClumn];
                    _dataStringRow[dataClumn.ColumnName.ToLower()] = dbDataRecord[dataClumn];
                    ColumnBuffer = new byte[2][];
                    RecordBuffer = new byte[2][];
                    // A value of a type not listed, such as DBNull, matches no branch and writes
                    // nothing. column still advances, so later columns keep their positions in the
                    // maps, but the field is missing from the buffer.
                    if (dbDataRecord[dataClumn] is Int32)
                    {
                        var clobuffer = ConvertToBinary.ConvertToBytes(dataClumn.ColumnName.ToLower());
                        ColumnBuffer[0] = ConvertToBinary.ConvertToBytes(clobuffer.Length);
                        ColumnBuffer[1] = clobuffer;
                        // The name part is copied first, and i moves past it. The value header and
                        // value then follow, in the same order the byte[] constructor reads them.
                        i = WriteColumnName(buffer, i, ColumnBuffer);
                        var tempint = Convert.ToInt32(dbDataRecord[dataClumn]);
                        var tempbuffer = ConvertToBinary.ConvertToBytes(4);
                        buffer[i++] = (tempbuffer[0]);
                        buffer[i++] = (tempbuffer[1]);
                        buffer[i++] = (tempbuffer[2]);
                        buffer[i++] = (tempbuffer[3]);
                        buffer[i++] = (1);
                        tempbuffer = ConvertToBinary.ConvertToBytes(tempint);
                        for (var j = 0; j < tempbuffer.Length; j++)
                        {
                            buffer[i++] = (tempbuffer[j]);
                        }
                    }
                    if (dbDataRecord[dataClumn] is decimal)
                    {
                        var clobuffer = ConvertToBinary.ConvertToBytes(dataClumn.ColumnName.ToLower());
                        ColumnBuffer[0] = ConvertToBinary.ConvertToBytes(clobuffer.Length);
                        ColumnBuffer[1] = clobuffer;
                        i = WriteColumnName(buffer, i, ColumnBuffer);
                        var tempint = Convert.ToDecimal(dbDataRecord[dataClumn]);
                        var tempbuffer = ConvertToBinary.ConvertToBytes(16);
                        buffer[i++] = (tempbuffer[0]);
                        buffer[i++] = (tempbuffer[1]);
                        buffer[i++] = (tempbuffer[2]);
                        buffer[i++] = (tempbuffer[3]);
                        buffer[i++] = (3);
                        tempbuffer = ConvertToBinary.ConvertToBytes(tempint);
                        for (var j = 0; j < tempbuffer.Length; j++)
                        {
                            buffer[i++] = (tempbuffer[j]);
                        }
                    }
                    if (dbDataRecord[dataClumn] is double)
                    {
                        var clobuffer = ConvertToBinary.ConvertToBytes(dataClumn.ColumnName.ToLower());
                        ColumnBuffer[0] = ConvertToBinary.ConvertToBytes(clobuffer.Length);
                        ColumnBuffer[1] = clobuffer;
                        i = WriteColumnName(buffer, i, ColumnBuffer);
                        var tempint = Convert.ToDouble(dbDataRecord[dataClumn]);
                        var tempbuffer = ConvertToBinary.ConvertToBytes(8);
                        buffer[i++] = (tempbuffer[0]);
                        buffer[i++] = (tempbuffer[1]);
                        buffer[i++] = (tempbuffer[2]);
                        buffer[i++] = (tempbuffer[3]);
                        buffer[i++] = (4);
                        tempbuffer = ConvertToBinary.ConvertToBytes(tempint);
                        for (var j = 0; j < tempbuffer.Length; j++)
                        {
                            buffer[i++] = (tempbuffer[j]);
                        }
                    }
                    // The declared length is the encoded byte count. An empty string writes a
                    // zero-length body, so the next field follows directly after the 5-byte
                    // header.
                    if (dbDataRecord[dataClumn] is string)
                    {
                        var clobuffer = ConvertToBinary.ConvertToBytes(dataClumn.ColumnName.ToLower());
                        ColumnBuffer[0] = ConvertToBinary.ConvertToBytes(clobuffer.Length);
                        ColumnBuffer[1] = clobuffer;
                        i = WriteColumnName(buffer, i, ColumnBuffer);
                        var tempstring = Convert.ToString(dbDataRecord[dataClumn]);
                        var buff = ConvertToBinary.ConvertToBytes(tempstring);
                        var buffers = ConvertToBinary.ConvertToBytes(buff.Length);
                        buffer[i++] = (buffers[0]);
                        buffer[i++] = (buffers[1]);
                        buffer[i++] = (buffers[2]);
                        buffer[i++] = (buffers[3]);
                        buffer[i++] = (5);
                        buff = ConvertToBinary.ConvertToBytes(tempstring);
                        if (!string.IsNullOrEmpty(tempstring))
                        {
                            for (var j = 0; j < buff.Length; j++)
                            {
                                buffer[i++] = (buff[j]);
                            }
                        }
                    }
                    if (dbDataRecord[dataClumn] is bool)
                    {
                        var clobuffer = ConvertToBinary.ConvertToBytes(dataClumn.ColumnName.ToLower());
                        ColumnBuffer[0] = ConvertToBinary.ConvertToBytes(clobuffer.Length);
                        ColumnBuffer[1] = clobuffer;
                        i = WriteColumnName(buffer, i, ColumnBuffer);
                        var tempbool = Convert.ToBoolean(dbDataRecord[dataClumn]);
                        var tempbuffer = ConvertToBinary.ConvertToBytes(1);
                        buffer[i++] = (tempbuffer[0]);
                        buffer[i++] = (tempbuffer[1]);
                        buffer[i++] = (tempbuffer[2]);
                        buffer[i++] = (tempbuffer[3]);
                        buffer[i++] = (0);
                        buffer[i++] = (Convert.ToByte(tempbool));
                    }
                    if (dbDataRecord[dataClumn] is DateTime)
                    {
                        var clobuffer = ConvertToBinary.ConvertToBytes(dataClumn.ColumnName.ToLower());
                        ColumnBuffer[0] = ConvertToBinary.ConvertToBytes(clobuffer.Length);
                        ColumnBuffer[1] = clobuffer;
                        i = WriteColumnName(buffer, i, ColumnBuffer);
                        var tempint = Convert.ToDateTime(dbDataRecord[dataClumn]);
                        var tempbuffer = ConvertToBinary.ConvertToBytes(8);
                        buffer[i++] = (tempbuffer[0]);
                        buffer[i++] = (tempbuffer[1]);
                        buffer[i++] = (tempbuffer[2]);
                        buffer[i++] = (tempbuffer[3]);
                        buffer[i++] = (8);
                        // DateTime here goes through ConvertToBinary's DateTime overload rather
                        // than ToBinary. The header still declares 8 bytes and code 8.
                        tempbuffer = ConvertToBinary.ConvertToBytes(tempint);
                        for (var j = 0; j < tempbuffer.Length; j++)
                        {
                            buffer[i++] = (tempbuffer[j]);
                        }
                    }
                    if (dbDataRecord[dataClumn] is TimeSpan)
                    {
                        var clobuffer = ConvertToBinary.ConvertToBytes(dataClumn.ColumnName.ToLower());
                        ColumnBuffer[0] = ConvertToBinary.ConvertToBytes(clobuffer.Length);
                        ColumnBuffer[1] = clobuffer;
                        i = WriteColumnName(buffer, i, ColumnBuffer);
                        var tempint = (TimeSpan)dbDataRecord[dataClumn];
                        var tempbuffer = ConvertToBinary.ConvertToBytes(8);
                        buffer[i++] = (tempbuffer[0]);
                        buffer[i++] = (tempbuffer[1]);
                        buffer[i++] = (tempbuffer[2]);
                        buffer[i++] = (tempbuffer[3]);
                        buffer[i++] = (7);
                        tempbuffer = ConvertToBinary.ConvertToBytes(tempint.Ticks);
                        for (var j = 0; j < tempbuffer.Length; j++)
                        {
                            buffer[i++] = (tempbuffer[j]);
                        }
                    }
                    if (dbDataRecord[dataClumn] is Guid)
                    {
                        var clobuffer = ConvertToBinary.ConvertToBytes(dataClumn.ColumnName.ToLower());
                        ColumnBuffer[0] = ConvertToBinary.ConvertToBytes(clobuffer.Length);
                        ColumnBuffer[1] = clobuffer;
                        i = WriteColumnName(buffer, i, ColumnBuffer);
                        var temp = (Guid)dbDataRecord[dataClumn];
                        var temparray = temp.ToByteArray();
                        var buffers = ConvertToBinary.ConvertToBytes(temparray.Length);
                        buffer[i++] = (buffers[0]);
                        buffer[i++] = (buffers[1]);
                        buffer[i++] = (buffers[2]);
                        buffer[i++] = (buffers[3]);
                        buffer[i++] = (6);
                        for (var j = 0; j < temparray.Length; j++)
                        {
                            buffer[i++] = (temparray[j]);
                        }
                    }
                    if (dbDataRecord[dataClumn] is long)
                    {
                        var clobuffer = ConvertToBinary.ConvertToBytes(dataClumn.ColumnName.ToLower());
                        ColumnBuffer[0] = ConvertToBinary.ConvertToBytes(clobuffer.Length);
                        ColumnBuffer[1] = clobuffer;
                        i = WriteColumnName(buffer, i, ColumnBuffer);
                        var temp = Convert.ToInt64(dbDataRecord[dataClumn]);
                        var tempbuffer = ConvertToBinary.ConvertToBytes(8);
                        buffer[i++] = (tempbuffer[0]);
                        buffer[i++] = (tempbuffer[1]);
                        buffer[i++] = (tempbuffer[2]);
                        buffer[i++] = (tempbuffer[3]);
                        buffer[i++] = (2);
                        tempbuffer = ConvertToBinary.ConvertToBytes(temp);
                        for (var j = 0; j < tempbuffer.Length; j++)
                        {
                            buffer[i++] = (tempbuffer[j]);
                        }
                    }
                    // Only byte[] values pass the cast. Other arrays throw, are logged, and leave
                    // _length at the end of the last complete column.
                    if (dbDataRecord[dataClumn] is Array)
                    {
                        var clobuffer = ConvertToBinary.ConvertToBytes(dataClumn.ColumnName.ToLower());
                        ColumnBuffer[0] = ConvertToBinary.ConvertToBytes(clobuffer.Length);
                        ColumnBuffer[1] = clobuffer;
                        i = WriteColumnName(buffer, i, ColumnBuffer);
                        var temparray = (byte[])dbDataRecord[dataClumn];
                        var buffers = ConvertToBinary.ConvertToBytes(temparray.Length);
                        buffer[i++] = (buffers[0]);
                        buffer[i++] = (buffers[1]);
                        buffer[i++] = (buffers[2]);
                        buffer[i++] = (buffers[3]);
                        buffer[i++] = (9);
                        if (temparray != null)
                        {
                            for (var j = 0; j < temparray.Length; j++)
                            {
                                buffer[i++] = (temparray[j]);
                            }
                        }
                    }
                    // Set only after a column is fully written, so if a later column overruns the
                    // buffer, _length still marks the end of the last complete field.
                    _length = i;
                    column++;
                }
                catch (Exception exs)
                {
                    // An exception, such as one from a buffer that is too small, is logged. The
                    // loop then moves on to the next column, with the value maps already updated
                    // for the failed one.
                    LogHelper.GetInstance().DealException(exs);
                }
            }
        }

        /// <summary>
        /// Writes a column's name length and name at offset i, and returns the offset after them.
        /// </summary>
        private static int WriteColumnName(byte[] buffer, int i, byte[][] columnBuffer)
        {
            // Both parts are copied back to back, so the returned offset is i plus 4 plus the
            // name's byte length. For a 2-byte name at i = 0, it returns 6.
            columnBuffer[0].CopyTo(buffer, i);
            columnBuffer[1].CopyTo(buffer, i + columnBuffer[0].Length);
            return i + columnBuffer[0].Length + columnBuffer[1].Length;
        }

        public int Size
        {
            get
            {
                return _size;
            }
        }

        /// <summary>
        /// Adds the 4-byte total-length prefix that GetBuffer writes ahead of the fields. For one
        /// int column with a 2-byte name, that is 15 + 4 = 19.
        /// </summary>
        public int GetLength()
        {
            return _length + 4;
        }

        /// <summary>
        /// Builds a new array laid out as the 4-byte _length followed by each kept column's name
        /// length, name, value header and value. A record that keeps no column pieces yields just
        /// the prefix.
        /// </summary>
        public byte[] GetBuffer()
        {
            var position = 0;
            var returnValue = new byte[_length + 4];
            // The prefix holds the size of the field bytes only, not counting itself. With _length
            // 15, the array is 19 bytes and its first four bytes encode 15.
            var lengthBuffer = ConvertToBinary.ConvertToBytes(_length);
            returnValue[position++] = (lengthBuffer[0]);
            returnValue[position++] = (lengthBuffer[1]);
            returnValue[position++] = (lengthBuffer[2]);
            returnValue[position++] = (lengthBuffer[3]);
            var length = ColumnBuffers.Count;
            // Columns are written in list order, which is the table's column order minus any
            // columns that failed to encode.
            for (var i = 0; i < length; i++)
            {
                var temp1 = ColumnBuffers[i];
                var temp2 = RecordBuffers[i];
                for (var j = 0; j < temp1[0].Length; j++)
                {
                    returnValue[position++] = (temp1[0][j]);
                }
                for (var j = 0; j < temp1[1].Length; j++)
                {
                    returnValue[position++] = (temp1[1][j]);
                }
                for (var j = 0; j < temp2[0].Length; j++)
                {
                    returnValue[position++] = (temp2[0][j]);
                }
                for (var j = 0; j < temp2[1].Length; j++)
                {
                    returnValue[position++] = (temp2[1][j]);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Looks a value up by field or column position. A missing position throws
        /// KeyNotFoundException, as Dictionary does.
        /// </summary>
        public object this[int index]
        {
            get
            {
                return _dataIntRow[index];
            }
        }

        /// <summary>
        /// Name lookup is case-insensitive only for keys stored in lowercase, which the DataRow
        /// constructors always produce. A null name throws on ToLower.
        /// </summary>
        public object this[string index]
        {
            get
            {
                index = index.ToLower();
                return _dataStringRow[index];
            }
        }

        /// <summary>
        /// Returns the record's own name map rather than a copy, so changes made through it change
        /// what the string indexer returns.
        /// </summary>
        public Dictionary<string, object> DataStringRow
        {
            get
            {
                return _dataStringRow;
            }
        }
    }
}
