using System;
using Xunit;

namespace SyveNor.Tests
{
    public class Int128Tests
    {
        [Fact]
        public void Multiplies_divides_and_converts()
        {
            // 1234567890123456789 * 98765432109876543210 = 121932631137021795223746380111126352690
            Int128 product = (Int128)1234567890123456789UL * new Int128(0x5AA54D38E5267EEA, 5);
            Assert.Equal(new Int128(0x01D8F42CF7165332, 0x5BBB5EDC654C105D), product);

            // -(5 * 2^64 + 3) / 2 = -(2 * 2^64 + 2^63 + 1), remainder -1
            Int128 quotient, remainder;
            Int128.DivMod(-new Int128(3, 5), 2, out quotient, out remainder);
            Assert.Equal(-new Int128(0x8000000000000001, 2), quotient);
            Assert.Equal((Int128)(-1), remainder);
            Assert.Equal((Int128)(-14), (Int128)(-100) / 7);
            Assert.Equal((Int128)(-2), (Int128)(-100) % 7);
            Assert.Throws<DivideByZeroException>(() => (Int128)7 / 0);

            Assert.Equal(-1234, Convert.ChangeType((Int128)(-1234), typeof(int)));
            Assert.Throws<OverflowException>(() => Convert.ChangeType(new Int128(0, 1), typeof(long)));
        }

        [Fact]
        public void Shifts_right_keeping_the_sign()
        {
            Assert.Equal((Int128)long.MinValue, Int128.MinValue >> 64);
            Assert.Equal((Int128)(-1), (Int128)(-5) >> 200);
        }

        [Fact]
        public void Formats_and_parses_text()
        {
            Assert.Equal("-170141183460469231731687303715884105728", Int128.MinValue.ToString());
            Assert.Equal("-1,234,567", ((Int128)(-1234567)).ToString("n", null));
            Assert.Equal("0x00000000000000000000000000001559", ((Int128)5465).ToString("x", null));
            Assert.Equal(Int128.MinValue, Int128.Parse(Int128.MinValue.ToString()));
        }

        [Theory]
        [InlineData("12a4", typeof(FormatException))]
        [InlineData("170141183460469231731687303715884105728", typeof(OverflowException))]
        [InlineData("400000000000000000000000000000000000000", typeof(OverflowException))]
        public void Rejects_bad_text(string text, Type exceptionType)
        {
            Assert.Throws(exceptionType, () => Int128.Parse(text));
            Int128 result;
            Assert.False(Int128.TryParse(text, out result));
        }
    }
}
