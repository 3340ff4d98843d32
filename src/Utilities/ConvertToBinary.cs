/*
 * Turns values into byte arrays for a binary form that ConvertToType reads back. Every fixed-size
 * form is written little-endian whatever the machine's byte order, so bytes written on one machine
 * read the same on another.
 */
using System;
using System.Buffers.Binary;
using System.Text;

namespace GalraZo.Utilities
{
    /// <summary>
    /// Values to bytes: fixed-size values little-endian, strings UTF-8, DateTime as its ToBinary
    /// value, decimal as its four 32-bit parts. ConvertToType reads them back.
    /// </summary>
    public static class ConvertToBinary
    {
        public static byte[] ConvertToBytes(int value)
        {
            byte[] buffer = new byte[4];
            BinaryPrimitives.WriteInt32LittleEndian(buffer, value);
            return buffer;
        }

        public static byte[] ConvertToBytes(long value)
        {
            byte[] buffer = new byte[8];
            BinaryPrimitives.WriteInt64LittleEndian(buffer, value);
            return buffer;
        }

        public static byte[] ConvertToBytes(double value)
        {
            byte[] buffer = new byte[8];
            BinaryPrimitives.WriteDoubleLittleEndian(buffer, value);
            return buffer;
        }

        /// <summary>
        /// GetBits gives the low, middle and high 32 bits of the 96-bit integer, then a flags part
        /// holding sign and scale; 1.5 is written as 15 with scale 1.
        /// </summary>
        public static byte[] ConvertToBytes(decimal value)
        {
            byte[] buffer = new byte[16];
            int[] parts = decimal.GetBits(value);
            for (int i = 0; i < 4; i++)
            {
                BinaryPrimitives.WriteInt32LittleEndian(buffer.AsSpan(i * 4), parts[i]);
            }
            return buffer;
        }

        /// <summary>
        /// ToBinary keeps the Kind. A local time is stored as UTC and comes back in the reading
        /// machine's time zone.
        /// </summary>
        public static byte[] ConvertToBytes(DateTime value)
        {
            return ConvertToBytes(value.ToBinary());
        }

        /// <summary>
        /// No length is written, so the reader must know the byte count, which
        /// ConvertToType.ConvertToString takes as an argument; a null string throws.
        /// </summary>
        public static byte[] ConvertToBytes(string value)
        {
            return Encoding.UTF8.GetBytes(value);
        }
    }
}
