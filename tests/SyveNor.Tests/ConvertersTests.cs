using System;
using System.Globalization;
using Xunit;

namespace SyveNor.Tests
{
    public class ConvertersTests
    {
        private static readonly byte[] LittleEndian1234 = { 0x34, 0x12 };
        private static readonly byte[] BigEndian1234 = { 0x12, 0x34 };

        public ConvertersTests()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Fact]
        public void Shows_a_field_in_every_base_and_byte_order()
        {
            foreach (bool littleEndian in new[] { true, false })
            {
                byte[] data = littleEndian ? LittleEndian1234 : BigEndian1234;
                Assert.Equal("0x1234", Converters.toHex(data, 0, 2, littleEndian, true));
                Assert.Equal("11064", Converters.toOctal(data, 0, 2, littleEndian, 0));
                Assert.Equal("4,660", Converters.toUint(data, 0, 2, littleEndian, 0));
                Assert.Equal("4,660", Converters.toInt(data, 0, 2, littleEndian, 0));
            }
            Assert.Equal("0x0000abcd", Converters.toHex(new byte[] { 0xCD, 0xAB, 0, 0 }, 0, 4, true, false));
        }

        [Fact]
        public void Octal_segmented_pads_to_the_field_width()
        {
            Assert.Equal("010", Converters.toOctal(new byte[] { 8 }, 0, 1, true, UintFormat.FormatSegmented));
            Assert.Equal("011064", Converters.toOctal(LittleEndian1234, 0, 2, true, UintFormat.FormatSegmented));
        }

        [Fact]
        public void Uint_groups_digits_unless_asked_not_to()
        {
            byte[] data = BitConverter.GetBytes(1234567U);
            Assert.Equal("1,234,567", Converters.toUint(data, 0, 4, true, 0));
            Assert.Equal("1,234,567", Converters.toUint(data, 0, 4, true, UintFormat.FormatSegmented));
            Assert.Equal("1234567", Converters.toUint(data, 0, 4, true, UintFormat.DoNotGroupDigits));
            Assert.Equal("0", Converters.toUint(new byte[4], 0, 4, true, UintFormat.FormatSegmented));
        }

        [Fact]
        public void Int_reads_the_field_as_signed()
        {
            Assert.Equal("-1", Converters.toInt(new byte[] { 0xFF }, 0, 1, true, 0));
            Assert.Equal("-1,234,567", Converters.toInt(BitConverter.GetBytes(-1234567), 0, 4, true, 0));
            Assert.Equal("0", Converters.toInt(new byte[4], 0, 4, true, 0));
        }

        [Fact]
        public void Unsupported_field_size_throws()
        {
            Exception ex = Assert.Throws<Exception>(() => Converters.toUint(new byte[] { 1, 2, 3 }, 0, 3, true, 0));
            Assert.Equal(Consts.UnSupportedFieldSizeMessase, ex.Message);
        }
    }
}
