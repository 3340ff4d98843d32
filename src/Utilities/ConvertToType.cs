/*
 * Reads values back at a byte offset, the counterpart of ConvertToBinary. Each reader takes a
 * fixed width, 4 bytes for int, 8 for long, double and DateTime and 16 for decimal, except
 * strings, whose length the caller passes. None of them returns a new position, so the caller must
 * add the widths itself.
 */
using System;
using System.Buffers.Binary;
using System.Text;

namespace GalraZo.Utilities
{
    /// <summary>
    /// Reads back, at a position in a buffer, the values ConvertToBinary writes.
    /// </summary>
    public static class ConvertToType
    {
        public static int ConvertToInt(byte[] buffer, int position)
        {
            // Fewer than four bytes left after position throws ArgumentOutOfRangeException.
            return BinaryPrimitives.ReadInt32LittleEndian(buffer.AsSpan(position));
        }

        public static long ConvertToLong(byte[] buffer, int position)
        {
            return BinaryPrimitives.ReadInt64LittleEndian(buffer.AsSpan(position));
        }

        public static double ConvertToDouble(byte[] buffer, int position)
        {
            return BinaryPrimitives.ReadDoubleLittleEndian(buffer.AsSpan(position));
        }

        public static decimal ConvertToDecimal(byte[] buffer, int position)
        {
            int[] parts = new int[4];
            for (int i = 0; i < 4; i++)
            {
                parts[i] = ConvertToInt(buffer, position + i * 4);
            }
            // The decimal constructor checks the flags part: a scale over 28 or bits set outside
            // sign and scale throw ArgumentException.
            return new decimal(parts);
        }

        public static DateTime ConvertToDateTime(byte[] buffer, int position)
        {
            return DateTime.FromBinary(ConvertToLong(buffer, position));
        }

        public static string ConvertToString(byte[] buffer, int position, int length)
        {
            // Length counts bytes, not characters: "é" takes 2.
            return Encoding.UTF8.GetString(buffer, position, length);
        }
    }
}
