using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace SyveNor.Tests
{
    public class DecompressionTests
    {
        private static byte[] Hex(string text)
        {
            return text.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(b => Convert.ToByte(b, 16)).ToArray();
        }

        [Fact]
        public void Decompresses_the_specification_example_with_copy_tokens()
        {
            byte[] container = Hex(
                "01 2F B0 00 23 61 61 61 62 63 64 65 82 66 00 70 61 67 68 69 6A 01 38 08 61 6B 6C 00 30 6D 6E 6F " +
                "70 06 71 02 70 04 10 72 73 74 75 76 10 77 78 79 7A 00 3C");

            byte[] decompressed = new Decompression().Decompress(container, container.Length);

            Assert.Equal("#aaabcdefaaaaghijaaaaaklaaamnopqaaaaaaaaaaaarstuvwxyzaaa", Encoding.ASCII.GetString(decompressed));
        }

        [Fact]
        public void Copies_a_raw_chunk_as_it_is()
        {
            byte[] raw = Enumerable.Range(0, 4096).Select(i => (byte)i).ToArray();
            byte[] container = Hex("01 FF 3F").Concat(raw).ToArray();

            Assert.Equal(raw, new Decompression().Decompress(container, container.Length));
        }

        [Fact]
        public void Rejects_what_is_not_a_container()
        {
            Assert.Null(new Decompression().Decompress(Hex("02 03 B0 00 61"), 5));

            // the copy token's second byte is missing
            Assert.Throws<InvalidDataException>(() => new Decompression().Decompress(Hex("01 03 B0 01 05"), 5));

            // a raw chunk, then a chunk whose copy token reaches back two bytes into the raw chunk
            byte[] container = Hex("01 FF 3F").Concat(new byte[4096]).Concat(Hex("03 B0 02 61 00 10")).ToArray();
            Assert.Throws<InvalidDataException>(() => new Decompression().Decompress(container, container.Length));
        }
    }

    public class DirStreamParserTests
    {
        private static void Record(List<byte> stream, int id, params byte[][] fields)
        {
            stream.AddRange(BitConverter.GetBytes((ushort)id));
            foreach (byte[] field in fields)
            {
                stream.AddRange(field);
            }
        }

        private static byte[] Int32(int value)
        {
            return BitConverter.GetBytes(value);
        }

        private static byte[] Text(string value)
        {
            return Int32(value.Length).Concat(Encoding.Latin1.GetBytes(value)).ToArray();
        }

        private static byte[] UnicodeText(int id, string value)
        {
            return BitConverter.GetBytes((ushort)id).Concat(Int32(2 * value.Length)).Concat(Encoding.Unicode.GetBytes(value)).ToArray();
        }

        [Fact]
        public void Reads_every_project_record()
        {
            List<byte> stream = new List<byte>();
            Record(stream, 1, Int32(4), Int32(3));
            Record(stream, 2, Int32(4), Int32(0x409));
            Record(stream, 20, Int32(4), Int32(0x409));
            Record(stream, 3, Int32(2), BitConverter.GetBytes((ushort)1252));
            Record(stream, 4, Text("Projet\u00e9"));
            Record(stream, 5, Text("Doc"), UnicodeText(0x40, "Doc"));
            Record(stream, 6, Text("a.chm"), BitConverter.GetBytes((ushort)0x3D), Text("b.chm"));
            Record(stream, 7, Int32(4), Int32(42));
            Record(stream, 8, Int32(4), Int32(0));
            Record(stream, 9, Int32(4), Int32(5), BitConverter.GetBytes((ushort)3));
            Record(stream, 12, Text("DEBUG = 1"), UnicodeText(0x3C, "DEBUG = 1"));
            Record(stream, 0x16, Int32(100));
            Record(stream, 4, Text("Other"));

            DecodedDirStream dir = DirStreamParser.ParseDecodedDirStream(stream.ToArray());

            Assert.Equal(SysKinds.Win64, dir.SysKind);
            Assert.Equal(1252, dir.CodePage);
            Assert.Equal("Projet\u00e9", dir.ProjectName);
            Assert.Equal("Doc", dir.ProjectDocString);
            Assert.Equal("a.chm", dir.ProjectHelpPath1);
            Assert.Equal("b.chm", dir.ProjectHelpPath2);
            Assert.Equal(42, dir.HelpContext);
            Assert.Equal(5, dir.VersionMajor);
            Assert.Equal(3, dir.VersionMinor);
            Assert.Equal("DEBUG = 1", dir.ProjectConstants);
        }

        [Fact]
        public void Stops_at_a_truncated_record_or_an_oversized_unicode_copy()
        {
            List<byte> truncated = new List<byte>();
            Record(truncated, 4, Int32(10), Encoding.ASCII.GetBytes("abc"));
            Assert.Throws<IndexOutOfRangeException>(() => DirStreamParser.ParseDecodedDirStream(truncated.ToArray()));

            List<byte> oversized = new List<byte>();
            Record(oversized, 5, Text("Doc"), BitConverter.GetBytes((ushort)0x40), Int32(1000), new byte[] { 0x44, 0 });
            Assert.Equal("Doc", DirStreamParser.ParseDecodedDirStream(oversized.ToArray()).ProjectDocString);
        }
    }
}
