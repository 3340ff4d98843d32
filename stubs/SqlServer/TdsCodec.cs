// Stand-in for SQL Server (see Program.cs): TDS tokens written and RPC parameters read.
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace GalraZo.Stubs.SqlServer
{
    internal sealed class TokenWriter
    {
        /// <summary>Latin1_General, case-insensitive, accent-sensitive (code page 1252).</summary>
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly MemoryStream _buffer = new MemoryStream();

        public byte[] ToArray()
        {
            return _buffer.ToArray();
        }

        public TokenWriter Byte(byte value)
        {
            _buffer.WriteByte(value);
            return this;
        }

        public TokenWriter Bytes(byte[] value)
        {
            _buffer.Write(value, 0, value.Length);
            return this;
        }

        public TokenWriter UShort(int value)
        {
            return Bytes(BitConverter.GetBytes((ushort)value));
        }

        public TokenWriter Int(int value)
        {
            return Bytes(BitConverter.GetBytes(value));
        }

        public TokenWriter Long(long value)
        {
            return Bytes(BitConverter.GetBytes(value));
        }

        /// <summary>A string with a one-byte count of characters.</summary>
        public TokenWriter ShortText(string value)
        {
            return Byte((byte)value.Length).Bytes(Encoding.Unicode.GetBytes(value));
        }

        public void Done(byte token, ushort status, long count)
        {
            Byte(token).UShort(status).UShort(0).Long(count);
        }

        public void Error(int number, string message)
        {
            message = message.Length > 4000 ? message.Substring(0, 4000) : message;
            byte[] text = Encoding.Unicode.GetBytes(message);
            const string server = "stand-in";
            // The server name is fixed here, and the state and line number are always 1 and the
            // class always 16; SQL Server sends its own name, the failing statement's line and
            // each error's own class.
            Byte(0xAA).UShort(4 + 1 + 1 + 2 + text.Length + 1 + server.Length * 2 + 1 + 4);
            Int(number).Byte(1).Byte(16).UShort(message.Length).Bytes(text).ShortText(server).ShortText("").Int(1);
        }

        public void Columns(SqliteEngine.ResultSet set)
        {
            Byte(0x81).UShort(set.Names.Count);
            for (int i = 0; i < set.Names.Count; i++)
            {
                // user type 0, flags: nullable
                Int(0).UShort(1);
                switch (set.Types[i])
                {
                    case SqliteEngine.ColumnType.Int: Byte(0x26).Byte(4); break;
                    case SqliteEngine.ColumnType.BigInt: Byte(0x26).Byte(8); break;
                    // Float columns always go out as eight-byte floats here, decimal and money
                    // columns included, which SQL Server sends in their own formats.
                    case SqliteEngine.ColumnType.Float: Byte(0x6D).Byte(8); break;
                    case SqliteEngine.ColumnType.Bit: Byte(0x68).Byte(1); break;
                    case SqliteEngine.ColumnType.VarBinary: Byte(0xA5).UShort(0xFFFF); break;
                    default: Byte(0xE7).UShort(0xFFFF).Bytes(Collation); break;
                }
                ShortText(set.Names[i]);
            }
        }

        public void Row(SqliteEngine.ResultSet set, object[] row)
        {
            Byte(0xD1);
            for (int i = 0; i < row.Length; i++)
            {
                object value = row[i];
                bool isNull = value == null || value is DBNull;
                switch (set.Types[i])
                {
                    case SqliteEngine.ColumnType.Int:
                        if (isNull) Byte(0); else Byte(4).Int(Convert.ToInt32(value, CultureInfo.InvariantCulture));
                        break;
                    case SqliteEngine.ColumnType.BigInt:
                        if (isNull) Byte(0); else Byte(8).Long(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                        break;
                    case SqliteEngine.ColumnType.Float:
                        if (isNull) Byte(0); else Byte(8).Bytes(BitConverter.GetBytes(Convert.ToDouble(value, CultureInfo.InvariantCulture)));
                        break;
                    case SqliteEngine.ColumnType.Bit:
                        if (isNull) Byte(0); else Byte(1).Byte(Convert.ToBoolean(value, CultureInfo.InvariantCulture) ? (byte)1 : (byte)0);
                        break;
                    case SqliteEngine.ColumnType.VarBinary:
                        PartlyLength(isNull ? null : value as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture)));
                        break;
                    default:
                        PartlyLength(isNull ? null : Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture)));
                        break;
                }
            }
        }

        /// <summary>A (max) value: its total length, one chunk, and the zero-length terminator.</summary>
        private void PartlyLength(byte[] value)
        {
            if (value == null)
            {
                Long(-1);
                return;
            }
            Long(value.Length);
            if (value.Length > 0)
                Int(value.Length).Bytes(value);
            Int(0);
        }
    }

    /// <summary>
    /// Reads an RPC request: each parameter's name, status, type information and value, for the
    /// types that SqlClient sends for nvarchar/ntext, int, float, bit, uniqueidentifier, time,
    /// datetime and varbinary values.
    /// </summary>
    internal sealed class TdsReader
    {
        private const byte DefaultValue = 0x02;

        private readonly byte[] _data;
        private int _position;

        public TdsReader(byte[] data, int position)
        {
            _data = data;
            _position = position;
        }

        public bool More
        {
            get { return _position < _data.Length; }
        }

        public byte Byte()
        {
            return _data[_position++];
        }

        public ushort UShort()
        {
            _position += 2;
            return BitConverter.ToUInt16(_data, _position - 2);
        }

        private int Int()
        {
            _position += 4;
            return BitConverter.ToInt32(_data, _position - 4);
        }

        private long Long()
        {
            _position += 8;
            return BitConverter.ToInt64(_data, _position - 8);
        }

        private byte[] Bytes(int count)
        {
            byte[] value = new byte[count];
            Buffer.BlockCopy(_data, _position, value, 0, count);
            _position += count;
            return value;
        }

        public SqliteEngine.Parameter Parameter()
        {
            SqliteEngine.Parameter parameter = new SqliteEngine.Parameter();
            parameter.Name = Encoding.Unicode.GetString(Bytes(Byte() * 2));
            parameter.NoValue = (Byte() & DefaultValue) != 0;
            parameter.Value = Value(Byte());
            return parameter;
        }

        private object Value(byte type)
        {
            int length;
            switch (type)
            {
                case 0x26: // INTN
                    Byte();
                    length = Byte();
                    if (length == 0) return DBNull.Value;
                    return length == 1 ? Byte() : length == 2 ? BitConverter.ToInt16(Bytes(2), 0) : length == 4 ? Int() : Long();
                case 0x68: // BITN
                    Byte();
                    return Byte() == 0 ? DBNull.Value : (object)(Byte() != 0 ? 1L : 0L);
                case 0x6D: // FLTN
                    Byte();
                    length = Byte();
                    if (length == 0) return DBNull.Value;
                    return length == 4 ? BitConverter.ToSingle(Bytes(4), 0) : BitConverter.ToDouble(Bytes(8), 0);
                case 0x24: // GUIDN
                    Byte();
                    return Byte() == 0 ? DBNull.Value : (object)new Guid(Bytes(16)).ToString().ToUpperInvariant();
                case 0x6F: // DATETIMN: days since 1900 and 1/300 seconds, or smalldatetime's days and minutes
                    Byte();
                    length = Byte();
                    if (length == 0) return DBNull.Value;
                    DateTime day = new DateTime(1900, 1, 1);
                    DateTime time = length == 4
                        ? day.AddDays(UShort()).AddMinutes(UShort())
                        : day.AddDays(Int()).AddMilliseconds(Math.Round((uint)Int() * 10 / 3.0));
                    return time.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                case 0x29: // TIMEN: 10^-scale second units
                    int scale = Byte();
                    length = Byte();
                    if (length == 0) return DBNull.Value;
                    byte[] units = new byte[8];
                    Buffer.BlockCopy(Bytes(length), 0, units, 0, length);
                    long ticks = BitConverter.ToInt64(units, 0) * (long)Math.Pow(10, 7 - scale);
                    return TimeSpan.FromTicks(ticks).ToString(@"hh\:mm\:ss\.fffffff", CultureInfo.InvariantCulture);
                case 0xE7: // NVARCHAR
                    ushort maxLength = UShort();
                    Bytes(5);
                    byte[] text = maxLength == 0xFFFF ? PartlyLength() : ShortLength();
                    return text == null ? DBNull.Value : (object)Encoding.Unicode.GetString(text);
                case 0x63: // NTEXT
                    Int();
                    Bytes(5);
                    length = Int();
                    return length == -1 ? DBNull.Value : (object)Encoding.Unicode.GetString(Bytes(length));
                case 0xA5: // BIGVARBINARY
                    byte[] binary = UShort() == 0xFFFF ? PartlyLength() : ShortLength();
                    return binary == null ? DBNull.Value : (object)binary;
                default:
                    // Parameter types other than those listed fail here, while SQL Server also
                    // accepts types such as decimal, datetime2 and date.
                    throw new NotSupportedException("The stand-in takes no parameters of TDS type 0x" + type.ToString("X2") + ".");
            }
        }

        private byte[] ShortLength()
        {
            ushort length = UShort();
            return length == 0xFFFF ? null : Bytes(length);
        }

        private byte[] PartlyLength()
        {
            if (Long() == -1)
                return null;
            MemoryStream value = new MemoryStream();
            int chunk;
            while ((chunk = Int()) != 0)
                value.Write(Bytes(chunk), 0, chunk);
            return value.ToArray();
        }
    }
}
