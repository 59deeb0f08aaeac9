/*
 * Walks a decoded byte array of little-endian records, each starting with a two-byte record id,
 * and fills a DecodedDirStream with the project-level values it recognises. ParseDecodedDirStream
 * dispatches on the id and reads each record's fields with ReadUInt16 and ReadInt32. Text payloads
 * are copied with CopyBytes and converted through Utils.CodePageToUNICODE, while Unicode copies
 * are jumped over with SkipBytes. The code page stored from an earlier record decides how later
 * strings are decoded, so record order matters. The first unrecognised id stops the walk, and
 * whatever was filled so far is returned.
 */
using System;

namespace SyveNor
{
    /// <summary>
    /// Holds the parsed project values. Fields whose record never appears keep their defaults: null
    /// strings, zero numbers and the enum's zero value for SysKind.
    /// </summary>
    public class DecodedDirStream
    {
        public SysKinds SysKind;
        /// <summary>
        /// Set from the code page record and used to decode every string record read after it. It
        /// stays 0 until that record is seen.
        /// </summary>
        public int CodePage;
        public string ProjectName;
        public string ProjectDocString;
        public string ProjectHelpPath1;
        public string ProjectHelpPath2;
        public int HelpContext;
        public int VersionMajor;
        public int VersionMinor;
        public string ProjectConstants;
    }

    public static class DirStreamParser
    {
        /// <summary>
        /// Reads records from offset 0 until position reaches the array length or an unknown id
        /// ends the loop. Every case advances position past the whole record, so the next iteration
        /// lands on the next id. A record cut off by the end of the array makes a read index past
        /// the end and throws IndexOutOfRangeException.
        /// </summary>
        public static DecodedDirStream ParseDecodedDirStream(byte[] DecodedStreamBytes)
        {
            DecodedDirStream result = new DecodedDirStream();
            int position = 0;

            while (position < DecodedStreamBytes.Length)
            {
                int recordId = ReadUInt16(DecodedStreamBytes, position);
                int size;

                switch (recordId)
                {
                    case 1: // PROJECTSYSKIND
                        position += 2;
                        // The declared size is read but not used to advance. The value is taken as
                        // four bytes, so the record spans 2 + 4 + 4 = 10 bytes.
                        size = ReadInt32(DecodedStreamBytes, position);
                        position += 4;
                        // Values 0 to 3 map to the four known platforms, and anything else becomes
                        // SysKinds.Unknown rather than failing.
                        int sysKind = ReadInt32(DecodedStreamBytes, position);
                        switch (sysKind)
                        {
                            case 0:
                                result.SysKind = SysKinds.Win16;
                                break;
                            case 1:
                                result.SysKind = SysKinds.Win32;
                                break;
                            case 2:
                                result.SysKind = SysKinds.Mac;
                                break;
                            case 3:
                                result.SysKind = SysKinds.Win64;
                                break;
                            default:
                                result.SysKind = SysKinds.Unknown;
                                break;
                        }
                        position += 4;
                        break;

                    case 2: // PROJECTLCID
                        position += 2;
                        size = ReadInt32(DecodedStreamBytes, position);
                        position += 4;
                        // Read only to move past it, since the locale id is not stored.
                        int lcid = ReadInt32(DecodedStreamBytes, position);
                        position += 4;
                        break;

                    case 20: // PROJECTLCIDINVOKE
                        position += 2;
                        size = ReadInt32(DecodedStreamBytes, position);
                        position += 4;
                        int lcidInvoke = ReadInt32(DecodedStreamBytes, position);
                        position += 4;
                        break;

                    case 3: // PROJECTCODEPAGE
                        position += 2;
                        size = ReadInt32(DecodedStreamBytes, position);
                        position += 4;
                        // Only two bytes are read, so this record spans 2 + 4 + 2 = 8 bytes.
                        result.CodePage = ReadUInt16(DecodedStreamBytes, position);
                        position += 2;
                        break;

                    case 4: // PROJECTNAME
                        position += 2;
                        size = ReadInt32(DecodedStreamBytes, position);
                        position += 4;
                        // The size here is the byte length of the text, and position advances by
                        // it after the copy. For example, a size of 6 consumes 6 text bytes, and
                        // the next id is read 12 bytes after this record's start.
                        byte[] nameBytes = CopyBytes(DecodedStreamBytes, position, size);
                        result.ProjectName = Utils.CodePageToUNICODE(nameBytes, result.CodePage);
                        position += size;
                        break;

                    case 5: // PROJECTDOCSTRING
                        position += 2;
                        size = ReadInt32(DecodedStreamBytes, position);
                        position += 4;
                        byte[] docStringBytes = CopyBytes(DecodedStreamBytes, position, size);
                        result.ProjectDocString = Utils.CodePageToUNICODE(docStringBytes, result.CodePage);
                        position += size;
                        // After the text come a two-byte reserved field and a four-byte length of
                        // a Unicode copy. The copy is skipped rather than decoded, and a length
                        // past the end clamps position to the array length, which ends the loop.
                        int docStringReserved = ReadUInt16(DecodedStreamBytes, position);
                        position += 2;
                        int docStringUnicodeSize = ReadInt32(DecodedStreamBytes, position);
                        position += 4;
                        position = SkipBytes(DecodedStreamBytes, position, docStringUnicodeSize);
                        break;

                    case 6: // PROJECTHELPFILEPATH
                        position += 2;
                        // This record has two length-prefixed strings separated by a two-byte
                        // reserved field, with no shared size field in front.
                        int helpFile1Size = ReadInt32(DecodedStreamBytes, position);
                        position += 4;
                        byte[] helpFile1Bytes = CopyBytes(DecodedStreamBytes, position, helpFile1Size);
                        result.ProjectHelpPath1 = Utils.CodePageToUNICODE(helpFile1Bytes, result.CodePage);
                        position += helpFile1Size;
                        int helpFileReserved = ReadUInt16(DecodedStreamBytes, position);
                        position += 2;
                        int helpFile2Size = ReadInt32(DecodedStreamBytes, position);
                        position += 4;
                        byte[] helpFile2Bytes = CopyBytes(DecodedStreamBytes, position, helpFile2Size);
                        result.ProjectHelpPath2 = Utils.CodePageToUNICODE(helpFile2Bytes, result.CodePage);
                        position += helpFile2Size;
                        break;

                    case 7: // PROJECTHELPCONTEXT
                        position += 2;
                        size = ReadInt32(DecodedStreamBytes, position);
                        position += 4;
                        result.HelpContext = ReadInt32(DecodedStreamBytes, position);
                        position += 4;
                        break;

                    case 8: // PROJECTLIBFLAGS
                        position += 2;
                        size = ReadInt32(DecodedStreamBytes, position);
                        position += 4;
                        // Read only to move past it, since the flags are not stored.
                        int libFlags = ReadInt32(DecodedStreamBytes, position);
                        position += 4;
                        break;

                    case 9: // PROJECTVERSION
                        position += 2;
                        // The four bytes after the id are read into versionReserved and ignored. A
                        // four-byte major and a two-byte minor follow, so the record takes 12
                        // bytes in total.
                        int versionReserved = ReadInt32(DecodedStreamBytes, position);
                        position += 4;
                        int versionMajor = ReadInt32(DecodedStreamBytes, position);
                        position += 4;
                        int versionMinor = ReadUInt16(DecodedStreamBytes, position);
                        position += 2;
                        result.VersionMajor = versionMajor;
                        result.VersionMinor = versionMinor;
                        break;

                    case 12: // PROJECTCONSTANTS
                        position += 2;
                        // Same layout as the doc string record: text in the current code page, a
                        // reserved two-byte field, then a skipped Unicode copy.
                        int constantsSize = ReadInt32(DecodedStreamBytes, position);
                        position += 4;
                        byte[] constantsBytes = CopyBytes(DecodedStreamBytes, position, constantsSize);
                        result.ProjectConstants = Utils.CodePageToUNICODE(constantsBytes, result.CodePage);
                        position += constantsSize;
                        int constantsReserved = ReadUInt16(DecodedStreamBytes, position);
                        position += 2;
                        int constantsUnicodeSize = ReadInt32(DecodedStreamBytes, position);
                        position += 4;
                        position = SkipBytes(DecodedStreamBytes, position, constantsUnicodeSize);
                        break;

                    default:
                        // References, modules and anything unknown end the parse
                        position = DecodedStreamBytes.Length;
                        break;
                }
            }

            return result;
        }

        private static int ReadUInt16(byte[] bytes, int offset)
        {
            // Little-endian read: bytes 0x09, 0x00 give 9 + 256 * 0 = 9, and the result always
            // lies between 0 and 65535.
            return bytes[offset] + 256 * bytes[offset + 1];
        }

        private static int ReadInt32(byte[] bytes, int offset)
        {
            // Little-endian four-byte read: bytes 0x06, 0x00, 0x00, 0x00 give 6. An offset within
            // three bytes of the end throws IndexOutOfRangeException from the array access.
            return bytes[offset] + 256 * bytes[offset + 1] + 65536 * bytes[offset + 2] + 16777216 * bytes[offset + 3];
        }

        /// <summary>
        /// Returns the position after count bytes, clamped to the array length when too few remain.
        /// A negative count throws.
        /// </summary>
        private static int SkipBytes(byte[] bytes, int position, int count)
        {
            if (count < 0)
            {
                throw new IndexOutOfRangeException();
            }
            if (count > bytes.Length - position)
            {
                return bytes.Length;
            }
            return position + count;
        }

        private static byte[] CopyBytes(byte[] bytes, int offset, int count)
        {
            // Bounds are checked before allocating, so a negative or oversized count throws
            // IndexOutOfRangeException instead of returning a short copy. A count of 0 returns an
            // empty array.
            if (count < 0 || offset < 0 || offset > bytes.Length || count > bytes.Length - offset)
            {
                throw new IndexOutOfRangeException();
            }
            byte[] copy = new byte[count];
            for (int i = 0; i < count; i++)
            {
                copy[i] = bytes[i + offset];
            }
            return copy;
        }
    }
}
