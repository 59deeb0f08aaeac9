/*
 * Renders a fixed-size integer field taken from a byte array as octal, hexadecimal, unsigned
 * decimal or signed decimal text. Each method first builds a buffer that holds the field's bytes
 * in the order BitConverter will read. It then switches on the size, which must be 1, 2, 4 or 8,
 * and formats the value. Any other size throws only after the buffer has been built. In the
 * UintFormat argument, the Format mask selects zero padding and the Group mask selects digit
 * grouping.
 */
using System;

namespace SyveNor
{
    public class Converters
    {
        /// <summary>
        /// Returns the octal digits of the unsigned field. With FormatSegmented set, the digits are
        /// zero-padded to the width of the largest value of that size.
        /// </summary>
        public static string toOctal(byte[] data, int offset, int size, Boolean LittleEndian, UintFormat format)
        {
            byte[] buffer;

            // The data array is read in place only when both the host and the field are
            // little-endian, because the field then needs no reordering.
            if (BitConverter.IsLittleEndian && LittleEndian)
            {
                // A field that ends before the last byte of data is read straight from the
                // caller's array at offset. A field that touches or runs past the end is copied
                // into a size-byte buffer, and the missing bytes stay zero. For example, data of
                // length 3 with offset 2 and size 2 copies one byte and leaves buffer[1] zero.
                if (offset + size < data.Length)
                {
                    buffer = data;
                }
                else
                {
                    buffer = new byte[size];

                    for (int i = offset; i < data.Length; i++)
                    {
                        buffer[i - offset] = data[i];
                    }

                    offset = 0;
                }
            }
            else
            {
                // Otherwise the field is reversed into a fresh buffer, where buffer[i] takes
                // data[offset + size - 1 - i]. For data {0x12, 0x34} with size 2 the buffer
                // becomes {0x34, 0x12}, which BitConverter on a little-endian host reads as
                // 0x1234, or 4660. Source indexes past the end of data leave zero bytes.
                buffer = new byte[size];

                for (int i = 0; i < size; i++)
                {
                    int inputindex = offset + size - 1 - i;

                    if (inputindex < data.Length)
                    {
                        buffer[i] = data[inputindex];
                    }
                }

                offset = 0;
            }

            switch (size)
            {
                case 1:

                    // must be a 1 byte field

                    if ((format & UintFormat.Format) == UintFormat.FormatSegmented)
                    {
                        // Three digits cover the largest byte, which is 377 in octal.
                        return Convert.ToString(buffer[offset], 8).PadLeft(3, '0');
                    }

                    return Convert.ToString(buffer[offset], 8);

                case 2:

                    // must be 2 byte size

                    UInt64 _2byte = BitConverter.ToUInt16(buffer, offset);

                    if ((format & UintFormat.Format) == UintFormat.FormatSegmented)
                    {
                        // Six octal digits hold 177777, the largest 16-bit value.
                        return Convert.ToString((Int64)_2byte, 8).PadLeft(6, '0');
                    }

                    return Convert.ToString((Int64)_2byte, 8);

                case 4:

                    // must be 4 bytes
                    UInt64 _4byte = BitConverter.ToUInt32(buffer, offset);

                    if ((format & UintFormat.Format) == UintFormat.FormatSegmented)
                    {
                        // Eleven octal digits hold 37777777777, the largest 32-bit value.
                        return Convert.ToString((Int64)_4byte, 8).PadLeft(11, '0');
                    }

                    return Convert.ToString((Int64)_4byte, 8);

                case 8:

                    UInt64 _8byte = BitConverter.ToUInt64(buffer, offset);

                    // The Int64 cast keeps all 64 bits. Convert.ToString in base 8 prints the
                    // two's-complement bits, so a value above Int64.MaxValue still appears as its
                    // unsigned 22-digit octal form, which is also the padding width.
                    if ((format & UintFormat.Format) == UintFormat.FormatSegmented)
                    {
                        return Convert.ToString((Int64)_8byte, 8).PadLeft(22, '0');
                    }

                    return Convert.ToString((Int64)_8byte, 8);

            }

            // Reached for any size other than 1, 2, 4 or 8; the message text comes from Consts.
            throw new Exception(Consts.UnSupportedFieldSizeMessase);
        }
        /// <summary>
        /// Returns "0x" followed by two hex digits per byte, in upper or lower case as requested;
        /// UintFormat plays no part here.
        /// </summary>
        public static string toHex(byte[] data, int offset, int size, bool LittleEndian, bool UseUpperCase)
        {
            byte[] buffer;

            // Builds the buffer the same way as toOctal.
            if (BitConverter.IsLittleEndian && LittleEndian)
            {
                if (offset + size < data.Length)
                {
                    buffer = data;
                }
                else
                {
                    buffer = new byte[size];

                    for (int i = offset; i < data.Length; i++)
                    {
                        buffer[i - offset] = data[i];
                    }

                    offset = 0;
                }
            }
            else
            {
                buffer = new byte[size];

                for (int i = 0; i < size; i++)
                {
                    int inputindex = offset + size - 1 - i;

                    if (inputindex < data.Length)
                    {
                        buffer[i] = data[inputindex];
                    }
                }

                offset = 0;
            }

            string Hexstring;

            if (UseUpperCase)
            {
                // Builds a composite format such as "0x{0:X4}" for size 2. The value 10 then
                // prints as "0x0A" in one byte and as "0x000A" in two bytes.
                Hexstring = "0x{0:X" + (2 * size) + "}";
            }
            else
            {
                Hexstring = "0x{0:x" + (2 * size) + "}";
            }
            switch (size)
            {
                case 1:

                    // must be a 1 byte field

                    return string.Format(Hexstring, buffer[offset]);

                case 2:

                    // must be 2 byte size

                    UInt16 _2byte = BitConverter.ToUInt16(buffer, offset);
                    return string.Format(Hexstring, _2byte);

                case 4:

                    // must be 4 bytes
                    UInt32 _4byte = BitConverter.ToUInt32(buffer, offset);
                    return string.Format(Hexstring, _4byte);

                case 8:

                    UInt64 _8byte = BitConverter.ToUInt64(buffer, offset);
                    return string.Format(Hexstring, _8byte);

            }

            throw new Exception(Consts.UnSupportedFieldSizeMessase);
        }

        /// <summary>
        /// Returns the field as an unsigned decimal. FormatSegmented pads only the single-byte
        /// case, while for 2, 4 and 8 bytes the Group bits choose between plain and grouped digits.
        /// </summary>
        public static string toUint(byte[] data, int offset, int size, Boolean LittleEndian, UintFormat format)
        {
            byte[] buffer;

            // Builds the buffer as toOctal does: in place for a little-endian field on a
            // little-endian host, otherwise copied or reversed into a zero-filled size-byte
            // buffer.
            if (BitConverter.IsLittleEndian && LittleEndian)
            {
                if (offset + size < data.Length)
                {
                    buffer = data;
                }
                else
                {
                    buffer = new byte[size];

                    for (int i = offset; i < data.Length; i++)
                    {
                        buffer[i - offset] = data[i];
                    }

                    offset = 0;
                }
            }
            else
            {
                buffer = new byte[size];

                for (int i = 0; i < size; i++)
                {
                    int inputindex = offset + size - 1 - i;

                    if (inputindex < data.Length)
                    {
                        buffer[i] = data[inputindex];
                    }
                }

                offset = 0;
            }

            switch (size)
            {
                case 1:

                    // must be a 1 byte field

                    UInt64 _1byte = buffer[offset];

                    if ((format & UintFormat.Format) == UintFormat.FormatSegmented)
                    {
                        // Pads to three digits, the width of 255.
                        return _1byte.ToString().PadLeft(3, '0');
                    }

                    return _1byte.ToString();

                case 2:

                    // must be 2 byte size

                    UInt64 _2byte = BitConverter.ToUInt16(buffer, offset);
                    if ((format & UintFormat.Format) == UintFormat.FormatSegmented)
                    {
                        if ((format & UintFormat.Group) == UintFormat.DoNotGroupDigits)
                        {
                            // An empty format string selects the general format, so 4660 prints as
                            // 4660 with no separators.
                            return _2byte.ToString("");
                        }

                        return _2byte.ToString("#,####0");
                    }

                    if ((format & UintFormat.Group) == UintFormat.DoNotGroupDigits)
                    {
                        return _2byte.ToString("");
                    }

                    // A comma between digit placeholders turns on grouping with the current
                    // culture's separator, so 4660 prints as 4,660 where that separator is a
                    // comma. The number of # signs does not change the digits shown.
                    return _2byte.ToString("#,#0");

                case 4:

                    // must be 4 bytes
                    UInt64 _4byte = BitConverter.ToUInt32(buffer, offset);

                    if ((format & UintFormat.Format) == UintFormat.FormatSegmented)
                    {
                        if ((format & UintFormat.Group) == UintFormat.DoNotGroupDigits)
                        {
                            return _4byte.ToString("");
                        }

                        return _4byte.ToString("#,####0");
                    }

                    if ((format & UintFormat.Group) == UintFormat.DoNotGroupDigits)
                    {
                        return _4byte.ToString("");
                    }

                    return _4byte.ToString("#,#0");

                case 8:

                    UInt64 _8byte = BitConverter.ToUInt64(buffer, offset);

                    if ((format & UintFormat.Format) == UintFormat.FormatSegmented)
                    {
                        if ((format & UintFormat.Group) == UintFormat.DoNotGroupDigits)
                        {
                            return _8byte.ToString("");
                        }

                        return _8byte.ToString("#,####0");
                    }

                    if ((format & UintFormat.Group) == UintFormat.DoNotGroupDigits)
                    {
                        return _8byte.ToString("");
                    }

                    return _8byte.ToString("#,#0");

            }

            throw new Exception(Consts.UnSupportedFieldSizeMessase);
        }

        /// <summary>
        /// Returns the field as a two's-complement signed decimal. Only the Group bits of format
        /// are read, so no size gets zero padding.
        /// </summary>
        public static string toInt(byte[] data, int offset, int size, Boolean LittleEndian, UintFormat format)
        {
            byte[] buffer;

            // Builds the buffer as toOctal does, and the sign comes from the top bit of the
            // reordered field.
            if (BitConverter.IsLittleEndian && LittleEndian)
            {
                if (offset + size < data.Length)
                {
                    buffer = data;
                }
                else
                {
                    buffer = new byte[size];

                    for (int i = offset; i < data.Length; i++)
                    {
                        buffer[i - offset] = data[i];
                    }

                    offset = 0;
                }
            }
            else
            {
                buffer = new byte[size];

                for (int i = 0; i < size; i++)
                {
                    int inputindex = offset + size - 1 - i;

                    if (inputindex < data.Length)
                    {
                        buffer[i] = data[inputindex];
                    }
                }

                offset = 0;
            }

            switch (size)
            {
                case 1:

                    // must be a 1 byte field

                    Int64 _1byte = (sbyte)buffer[offset];
                    // The sbyte cast sign-extends the byte, so 0xFF prints -1 and 0x7F prints 127;
                    // a single byte is never grouped.
                    return _1byte.ToString();

                case 2:
                    // must be 2 byte size

                    Int64 _2byte = BitConverter.ToInt16(buffer, offset);

                    // Bytes {0xFE, 0xFF} in the buffer read as Int16 -2. The Group bits then
                    // choose plain output or grouped output, where -12345 prints as -12,345 with a
                    // comma separator.
                    if ((format & UintFormat.Group) == UintFormat.DoNotGroupDigits)
                    {
                        return _2byte.ToString("");
                    }

                    return _2byte.ToString("#,######0");

                case 4:

                    // must be 4 bytes
                    Int64 _4byte = BitConverter.ToInt32(buffer, offset);

                    if ((format & UintFormat.Group) == UintFormat.DoNotGroupDigits)
                    {
                        return _4byte.ToString("");
                    }

                    return _4byte.ToString("#,########0");

                case 8:

                    Int64 _8byte = BitConverter.ToInt64(buffer, offset);

                    if ((format & UintFormat.Group) == UintFormat.DoNotGroupDigits)
                    {
                        return _8byte.ToString("");
                    }

                    return _8byte.ToString("#,#0");
            }

            throw new Exception(Consts.UnSupportedFieldSizeMessase);
        }
    }
}
