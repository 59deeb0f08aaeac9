namespace SyveNor
{
	using System;
    using System.Text;
	/// <summary>Provides support for 128-bit integers.</summary>
    public struct Int128 : IComparable, IFormattable, IConvertible, IComparable<Int128>, IEquatable<Int128>
    {
        private ulong _lo;
        private long _hi;

		/// <summary>Low 64-bit value.</summary>
		public ulong Low { get { return _lo; } set { _lo = value; } }
		/// <summary>High 64-bit value.</summary>
		public long High { get { return _hi; } set { _hi = value; } }

		/// <summary>Initializes a new instance of the <see cref="Int128"/> struct.</summary>
    	/// <param name="low">Low 64 bits.</param>
    	/// <param name="high">High 64 bits.</param>
        public Int128(ulong low, long high)
        {
            _lo = low;
            _hi = high;
        }

		/// <summary>Implicitly converts a 64-bit signed integer to a 128-bit signed integer.</summary>
		/// <param name="i">A 64-bit signed integer.</param>
		/// <returns>A 128-bit signed integer.</returns>
		public static implicit operator Int128(long i)
        {
            return new Int128((ulong)i, (i < 0) ? -1L : 0);
        }

		/// <summary>Implicitly converts a 64-bit unsigned integer to a 128-bit signed integer.</summary>
		/// <param name="u">A 64-bit unsigned integer.</param>
		/// <returns>A 128-bit signed integer.</returns>
		public static implicit operator Int128(ulong u)
        {
            return new Int128(u, 0);
        }

		/// <summary>Implicitly converts a 32-bit signed integer to a 128-bit signed integer.</summary>
		/// <param name="i">A 32-bit signed integer.</param>
		/// <returns>A 128-bit signed integer.</returns>
		public static implicit operator Int128(int i)
        {
            return (long)i;
        }

		/// <summary>Implicitly converts a 32-bit unsigned integer to a 128-bit signed integer.</summary>
		/// <param name="u">A 32-bit unsigned integer.</param>
		/// <returns>A 128-bit signed integer.</returns>
		public static implicit operator Int128(uint u)
        {
            return (ulong)u;
        }

		/// <summary>Implicitly converts a 16-bit signed integer to a 128-bit signed integer.</summary>
		/// <param name="i">A 16-bit signed integer.</param>
		/// <returns>A 128-bit signed integer.</returns>
		public static implicit operator Int128(short i)
        {
            return (long)i;
        }

		/// <summary>Implicitly converts a 16-bit unsigned integer to a 128-bit signed integer.</summary>
		/// <param name="u">A 16-bit unsigned integer.</param>
		/// <returns>A 128-bit signed integer.</returns>
		public static implicit operator Int128(ushort u)
        {
            return (ulong)u;
        }

		/// <summary>Implicitly converts a Unicode character to a 128-bit signed integer.</summary>
		/// <param name="c">A Unicode character.</param>
		/// <returns>A 128-bit signed integer.</returns>
		public static implicit operator Int128(char c)
        {
            return (long)c;
        }

		/// <summary>Implicitly converts an 8-bit signed integer to a 128-bit signed integer.</summary>
		/// <param name="i">An 8-bit signed integer.</param>
		/// <returns>A 128-bit signed integer.</returns>
		public static implicit operator Int128(sbyte i)
        {
            return (long)i;
        }

		/// <summary>Implicitly converts an 8-bit unsigned integer to a 128-bit signed integer.</summary>
		/// <param name="u">An 8-bit unsigned integer.</param>
		/// <returns>A 128-bit signed integer.</returns>
		public static implicit operator Int128(byte u)
        {
            return (ulong)u;
        }

		/// <summary>Performs an explicit conversion from <see cref="Int128"/> to <see cref="long"/>.</summary>
		/// <param name="a">128-bit signed integer.</param>
		/// <returns>The result of the conversion.</returns>
		public static explicit operator long(Int128 a)
        {
            return (long)a._lo;
        }

		/// <summary>Performs an explicit conversion from <see cref="Int128"/> to <see cref="ulong"/>.</summary>
		/// <param name="a">128-bit signed integer.</param>
		/// <returns>The result of the conversion.</returns>
		public static explicit operator ulong(Int128 a)
        {
            return a._lo;
        }

		/// <summary>Performs an explicit conversion from <see cref="Int128"/> to <see cref="int"/>.</summary>
		/// <param name="a">128-bit signed integer.</param>
		/// <returns>The result of the conversion.</returns>
		public static explicit operator int(Int128 a)
        {
            return (int)a._lo;
        }

		/// <summary>Performs an explicit conversion from <see cref="Int128"/> to <see cref="uint"/>.</summary>
		/// <param name="a">128-bit signed integer.</param>
		/// <returns>The result of the conversion.</returns>
		public static explicit operator uint(Int128 a)
        {
            return (uint)a._lo;
        }

		/// <summary>Performs an explicit conversion from <see cref="Int128"/> to <see cref="short"/>.</summary>
		/// <param name="a">128-bit signed integer.</param>
		/// <returns>The result of the conversion.</returns>
		public static explicit operator short(Int128 a)
        {
            return (short)a._lo;
        }

		/// <summary>Performs an explicit conversion from <see cref="Int128"/> to <see cref="ushort"/>.</summary>
		/// <param name="a">128-bit signed integer.</param>
		/// <returns>The result of the conversion.</returns>
		public static explicit operator ushort(Int128 a)
        {
            return (ushort)a._lo;
        }

		/// <summary>Performs an explicit conversion from <see cref="Int128"/> to <see cref="char"/>.</summary>
		/// <param name="a">128-bit signed integer.</param>
		/// <returns>The result of the conversion.</returns>
		public static explicit operator char(Int128 a)
        {
            return (char)a._lo;
        }

		/// <summary>Performs an explicit conversion from <see cref="Int128"/> to <see cref="sbyte"/>.</summary>
		/// <param name="a">128-bit signed integer.</param>
		/// <returns>The result of the conversion.</returns>
		public static explicit operator sbyte(Int128 a)
        {
            return (sbyte)a._lo;
        }

		/// <summary>Performs an explicit conversion from <see cref="Int128"/> to <see cref="byte"/>.</summary>
		/// <param name="a">128-bit signed integer.</param>
		/// <returns>The result of the conversion.</returns>
		public static explicit operator byte(Int128 a)
        {
            return (byte)a._lo;
        }

        // unary operators

		/// <summary>Returns the value of its operand. Implements the unary <see langword="+"/> operator.</summary>
		/// <param name="a">128-bit signed integer.</param>
		/// <returns>The value of <paramref name="a"/>, unchanged.</returns>
		public static Int128 operator +(Int128 a)
        {
            return a;
        }

		/// <summary>Computes the ones complement of its operand. That is, for each bit in this operator, if the corresponding bit in the operand is 0, the bit in this operator is set to 1; otherwise, it is set to 0. Implements the unary <see langword="~"/> operator.</summary>
		/// <param name="a">128-bit signed integer.</param>
		/// <returns>The ones complement of <paramref name="a"/>.</returns>
		public static Int128 operator ~(Int128 a)
        {
            return new Int128(~a._lo, ~a._hi);
        }

		/// <summary>Increases the value of its operand by 1. Implements the prefix <see langword="++"/> operator.</summary>
		/// <param name="a">128-bit signed integer.</param>
		/// <returns>The value of <paramref name="a"/> incremented by 1.</returns>
		public static Int128 operator ++(Int128 a)
        {
            a._lo += 1;
            if (a._lo == 0) a._hi += 1;
            return a;
        }

		/// <summary>Decreases the value of its operand by 1. Implements the prefix <see langword="--"/> operator.</summary>
		/// <param name="a">128-bit signed integer.</param>
		/// <returns>The value of <paramref name="a"/> decremented by 1.</returns>
		public static Int128 operator --(Int128 a)
        {
            if (a._lo == 0) a._hi -= 1;
            a._lo -= 1;
            return a;
        }

		/// <summary>Negates its operand. Implements the unary <see langword="-"/> operator.</summary>
		/// <param name="a">128-bit signed integer.</param>
		/// <returns>The value of <paramref name="a"/>, negated.</returns>
		public static Int128 operator -(Int128 a)
        {
            Int128 r = ~a;
            return ++r;
        }

        // binary operators
        // + - * / % & | ^ << >>

		/// <summary>Returns the value of its operands added together. Implements the binary <see langword="+"/> operator.</summary>
		/// <param name="a">128-bit signed integer.</param>
		/// <param name="b">128-bit signed integer.</param>
		/// <returns>The result of <paramref name="a"/> and <paramref name="b"/> added together.</returns>
		public static Int128 operator +(Int128 a, Int128 b)
        {
            Int128 r = a;
            ulong lo = a._lo;
            r._lo += b._lo;
            r._hi += b._hi;
			if (r._lo < lo) r._hi += 1;
            return r;
        }

		/// <summary>Returns the result of subtracting its second operand from its first operand. Implements the binary <see langword="-"/> operator.</summary>
		/// <param name="a">128-bit signed integer.</param>
		/// <param name="b">128-bit signed integer.</param>
		/// <returns>The result of <paramref name="b"/> subtracted from <paramref name="a"/>.</returns>
		public static Int128 operator -(Int128 a, Int128 b)
        {
            return a + (-b);
        }

		/// <summary>Computes the bitwise "and" of its operands. That is, each bit of the result is set to 1 if and only if the corresponding bits in the two operands are both 1. Implements the <see langword="&amp;"/> operator.</summary>
		/// <param name="a">128-bit signed integer.</param>
		/// <param name="b">128-bit signed integer.</param>
		/// <returns>The bitwise "and" of its operands.</returns>
		public static Int128 operator &(Int128 a, Int128 b)
        {
            return new Int128(a._lo & b._lo, a._hi & b._hi);
        }

		/// <summary>Computes the bitwise "or" of its operands. That is, each bit of the result is set to 1 if and only if at least one of the corresponding bits in the two operands is 1. Implements the <see langword="|"/> operator.</summary>
		/// <param name="a">128-bit signed integer.</param>
		/// <param name="b">128-bit signed integer.</param>
		/// <returns>The bitwise "or" of its operands.</returns>
		public static Int128 operator |(Int128 a, Int128 b)
        {
            return new Int128(a._lo | b._lo, a._hi | b._hi);
        }

		/// <summary>Computes the bitwise "exclusive or" of its operands. That is, each bit of the result is set to 1 if and only if exactly one of the corresponding bits in the two operands is 1. Implements the <see langword="^"/> operator.</summary>
		/// <param name="a">128-bit signed integer.</param>
		/// <param name="b">128-bit signed integer.</param>
		/// <returns>The bitwise 'exclusive or' of its operands.</returns>
		public static Int128 operator ^(Int128 a, Int128 b)
        {
            return new Int128(a._lo ^ b._lo, a._hi ^ b._hi);
        }

		/// <summary>Shifts the bits to the left. Implements the <see langword="&lt;&lt;"/> operator.</summary>
		/// <param name="a">128-bit signed integer.</param>
		/// <param name="n">Number of bits to shift <paramref name="a"/>.</param>
		/// <returns>"<paramref name="a"/> shifted <paramref name="n"/> bits to the left."</returns>
		public static Int128 operator <<(Int128 a, int n)
        {
            if (n <= 0) return a;
            if (n > 127) return 0;
            Int128 r = a;
            if (n > 63)
            {
                n -= 64;
                r._hi = (long)r._lo;
                r._lo = 0;
            }
            if (n > 0)
            {
                ulong carry = r._lo >> (64 - n);
                r._lo <<= n;
                r._hi = (r._hi << n) | (long)carry;
            }
            return r;
		}

		/// <summary>Shifts the bits to the right. Implements the <see langword="&gt;&gt;"/> operator.</summary>
		/// <param name="a">128-bit signed integer.</param>
		/// <param name="n">Number of bits to shift <paramref name="a"/>.</param>
		/// <returns>"<paramref name="a"/> shifted <paramref name="n"/> bits to the right."</returns>
		public static Int128 operator >>(Int128 a, int n)
        {
            if (n <= 0) return a;
            if (n > 127) return a < 0 ? -1 : 0;
            Int128 r = a;
            if (n > 63)
            {
                n -= 64;
                r._lo = (ulong)r._hi;
                r._hi >>= 63;
            }
            if (n > 0)
            {
                ulong carry = (ulong)(r._hi << (64 - n));
                r._hi >>= n;
                r._lo = (r._lo >> n) | carry;
            }
            return r;
        }

		/// <summary>Returns a value that indicates whether the values of two <see cref="Int128"/> objects are equal (<see langword="true"/> if <paramref name="a"/> equals <paramref name="b"/>; otherwise, <see langword="false"/>).</summary>
		/// <param name="a">128-bit signed integer.</param>
		/// <param name="b">128-bit signed integer.</param>
		/// <returns><see langword="true"/> if <paramref name="a"/> equals <paramref name="b"/>; otherwise, <see langword="false"/>.</returns>
		public static bool operator ==(Int128 a, Int128 b)
        {
            return (a._hi == b._hi) ? (a._lo == b._lo) : false;
        }
		/// <summary>Returns a value that indicates whether two specified instances of <see cref="Int128"/> are not equal. Implements the <see langword="!="/> operator.</summary>
		/// <param name="a">128-bit signed integer.</param>
		/// <param name="b">128-bit signed integer.</param>
		/// <returns>"<see langword="true"/> if <paramref name="a"/> is not equal to <paramref name="b"/>; otherwise, <see langword="false"/>."</returns>
		public static bool operator !=(Int128 a, Int128 b)
        {
            return !(a == b);
        }

		/// <summary>Returns a value that indicates whether the value of one specified instance of <see cref="Int128"/> is greater than the value of another specified instance of <see cref="Int128"/>. Implements the binary <see langword="&gt;"/> operator.</summary>
		/// <param name="a">128-bit signed integer.</param>
		/// <param name="b">128-bit signed integer.</param>
		/// <returns>"<see langword="true"/> if <paramref name="a"/> is greater than <paramref name="b"/>; otherwise, <see langword="false"/>."</returns>
		public static bool operator >(Int128 a, Int128 b)
        {
            int c = a._hi.CompareTo(b._hi);
            return (c == 0) ? (a._lo > b._lo) : (c > 0);
        }

		/// <summary>Returns a value that indicates whether the value of one specified instance of <see cref="Int128"/> is less than the value of another specified instance of <see cref="Int128"/>. Implements the binary <see langword="&lt;"/> operator.</summary>
		/// <param name="a">128-bit signed integer.</param>
		/// <param name="b">128-bit signed integer.</param>
		/// <returns>"<see langword="true"/> if <paramref name="a"/> is less than <paramref name="b"/>; otherwise, <see langword="false"/>."</returns>
		public static bool operator <(Int128 a, Int128 b)
        {
            int c = a._hi.CompareTo(b._hi);
            return (c == 0) ? (a._lo < b._lo) : (c < 0);
        }

		/// <summary>Returns a value that indicates whether the value of one instance of <see cref="Int128"/> is greater than or equal to another. Implements the binary <see langword="&gt;="/> operator.</summary>
		/// <param name="a">128-bit signed integer.</param>
		/// <param name="b">128-bit signed integer.</param>
		/// <returns>"<see langword="true"/> if <paramref name="a"/> is not less than <paramref name="b"/>; otherwise, <see langword="false"/>."</returns>
		public static bool operator >=(Int128 a, Int128 b)
        {
            return !(a < b);
        }

		/// <summary>Returns a value that indicates whether the value of one instance of <see cref="Int128"/> is less than or equal to another. Implements the binary <see langword="&lt;="/> operator.</summary>
		/// <param name="a">128-bit signed integer.</param>
		/// <param name="b">128-bit signed integer.</param>
		/// <returns>"<see langword="true"/> if <paramref name="a"/> is not greater than <paramref name="b"/>; otherwise, <see langword="false"/>."</returns>
		public static bool operator <=(Int128 a, Int128 b)
        {
            return !(a > b);
        }

		/// <summary>Returns the product of its operands. Implements the binary <see langword="*"/> operator.</summary>
		/// <param name="a">128-bit signed integer.</param>
		/// <param name="b">128-bit signed integer.</param>
		/// <returns>The product of its operands <paramref name="a"/> and <paramref name="b"/>.</returns>
		public static Int128 operator *(Int128 a, Int128 b)
        {
            uint aa = (uint)(a._hi >> 32);
            uint ab = (uint)(a._hi & 0xFFFFFFFF);
            uint ba = (uint)(a._lo >> 32);
            uint bb = (uint)(a._lo & 0xFFFFFFFF);

            ulong ca = (ulong)(b._hi >> 32);
            ulong cb = (ulong)(b._hi & 0xFFFFFFFF);
            ulong da = b._lo >> 32;
            ulong db = b._lo & 0xFFFFFFFF;

            return
                  (Int128)(db * bb)
                + ((Int128)(db * ba) << 32)
                + new Int128(0, (long)(db * ab))
                + new Int128(0, (long)(db * aa << 32))
                + ((Int128)(da * bb) << 32)
                + new Int128(0, (long)(da * ba))
                + new Int128(0, (long)(da * ab << 32))
                + new Int128(0, (long)(cb * bb))
                + new Int128(0, (long)(cb * ba << 32))
                + new Int128(0, (long)(ca * bb << 32));
        }

		/// <summary>Divides two 128-bit values treated as unsigned, returning both quotient and remainder.</summary>
		/// <param name="dividend">The dividend.</param>
		/// <param name="divisor">The divisor.</param>
		/// <param name="quotient">The quotient.</param>
		/// <param name="remainder">The remainder.</param>
		public static void UnsignedDivMod(Int128 dividend, Int128 divisor, out Int128 quotient, out Int128 remainder)
        {
            if (divisor == 0) throw new DivideByZeroException();
            quotient = dividend;
            remainder = 0;

            for (int i = 0; i < 128; ++i)
            {
                remainder = remainder << 1;

                if (quotient < 0)
                {
                    remainder._lo |= 1;
                }

                quotient = quotient << 1;

                if (remainder >= divisor) // subtraction is performed only when result will be >= 0
                {
                    remainder -= divisor;
                    quotient++;
                }
            }
        }

		/// <summary>Divides two 128-bit signed integers, returning both quotient and remainder.</summary>
		/// <param name="dividend">The dividend.</param>
		/// <param name="divisor">The divisor.</param>
		/// <param name="quotient">The quotient.</param>
		/// <param name="remainder">The remainder, with the sign of the dividend.</param>
		public static void DivMod(Int128 dividend, Int128 divisor, out Int128 quotient, out Int128 remainder)
        {
            int signDividend = 1;
            int signDivisor = 1;
            if (dividend < 0) { signDividend = -1; dividend = -dividend; }
            if (divisor < 0) { signDivisor = -1; divisor = -divisor; }
            int signQuotient = signDivisor * signDividend;
            UnsignedDivMod(dividend, divisor, out quotient, out remainder);
            quotient *= signQuotient;
            remainder *= signDividend;
        }

		/// <summary>Divides its first operand by its second. Implements the binary <see langword="/"/> operator.</summary>
		/// <param name="a">A 128-bit signed integer.</param>
		/// <param name="b">A 128-bit signed integer.</param>
		/// <returns>"<paramref name="a"/> divided by <paramref name="b"/>."</returns>
		public static Int128 operator /(Int128 a, Int128 b)
        {
            Int128 quotient, remainder;
            DivMod(a, b, out quotient, out remainder);
            return quotient;
        }

		/// <summary>Computes the remainder after dividing its first operand by its second. Implements the binary <see langword="%"/> operator.</summary>
		/// <param name="a">A 128-bit signed integer.</param>
		/// <param name="b">A 128-bit signed integer.</param>
		/// <returns>"<paramref name="a"/> modulo <paramref name="b"/>."</returns>
		public static Int128 operator %(Int128 a, Int128 b)
        {
            Int128 quotient, remainder;
            DivMod(a, b, out quotient, out remainder);
            return remainder;
        }

		/// <summary>Returns the hash code for this instance.</summary>
		/// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
		public override int GetHashCode()
		{
			long hash = _hi ^ (long)_lo;
			return (int)((hash >> 32) ^ (hash & 0xFFFFFFFF));
		}

		/// <summary>Compares this instance to a specified 128-bit signed integer and indicates whether this instance is less than, equal to, or greater than the specified 128-bit signed integer.</summary>
		/// <param name="other">A 128-bit signed integer to compare.</param>
		/// <returns>A 32-bit signed integer that indicates whether the value of this instance is less than, equal to, or greater than the value of the <paramref name="other"/> parameter. The return value can be one of the following: -1 if this instance is less than value;  0 if this instance is equal to value;  1 if this instance is greater than value.</returns>
		public int CompareTo(Int128 other)
        {
            int c = _hi.CompareTo(other._hi);
            return (c != 0) ? c : _lo.CompareTo(other._lo);
        }

        int IComparable.CompareTo(object obj)
        {
            if (obj == null) return 1;
            return CompareTo((Int128)obj);
        }

		/// <summary>Determines whether this instance and a specified object, which must also be a 128-bit signed integer, have the same value.</summary>
		/// <param name="other">A 128-bit signed integer to compare.</param>
		/// <returns><see langword="true"/> when the value of the parameter equals the value of this instance; otherwise, <see langword="false"/>.</returns>
		public bool Equals(Int128 other)
        {
            return this == other;
        }

		/// <summary>Returns the <see cref="System.TypeCode"/> for this instance.</summary>
		/// <returns>The enumerated constant, <see cref="System.TypeCode.Object"/>.</returns>
		public TypeCode GetTypeCode()
        {
            return TypeCode.Object;
        }
        bool IConvertible.ToBoolean(IFormatProvider provider)
        {
            return (_lo != 0 || _hi != 0);
        }
        byte IConvertible.ToByte(IFormatProvider provider)
        {
            if (this < 0) throw new OverflowException();
            if (this > byte.MaxValue) throw new OverflowException();
            return (byte)this;
        }
        char IConvertible.ToChar(IFormatProvider provider)
        {
            if (this < '\0') throw new OverflowException();
            if (this > char.MaxValue) throw new OverflowException();
            return (char)this;
        }
        DateTime IConvertible.ToDateTime(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }
        decimal IConvertible.ToDecimal(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }
        double IConvertible.ToDouble(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }
        short IConvertible.ToInt16(IFormatProvider provider)
        {
            if (this < short.MinValue) throw new OverflowException();
            if (this > short.MaxValue) throw new OverflowException();
            return (short)this;
        }
        int IConvertible.ToInt32(IFormatProvider provider)
        {
            if (this < int.MinValue) throw new OverflowException();
            if (this > int.MaxValue) throw new OverflowException();
            return (int)this;
        }
        long IConvertible.ToInt64(IFormatProvider provider)
        {
            if (this < long.MinValue) throw new OverflowException();
            if (this > long.MaxValue) throw new OverflowException();
            return (long)this;
        }
        sbyte IConvertible.ToSByte(IFormatProvider provider)
        {
            if (this < sbyte.MinValue) throw new OverflowException();
            if (this > sbyte.MaxValue) throw new OverflowException();
            return (sbyte)this;
        }
        float IConvertible.ToSingle(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }
        string IConvertible.ToString(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }
        object IConvertible.ToType(Type conversionType, IFormatProvider provider)
        {
            IConvertible ic = this;
            if (conversionType == typeof(bool)) return ic.ToBoolean(provider);
            if (conversionType == typeof(byte)) return ic.ToByte(provider);
            if (conversionType == typeof(char)) return ic.ToChar(provider);
            if (conversionType == typeof(DateTime)) return ic.ToDateTime(provider);
            if (conversionType == typeof(decimal)) return ic.ToDecimal(provider);
            if (conversionType == typeof(double)) return ic.ToDouble(provider);
            if (conversionType == typeof(short)) return ic.ToInt16(provider);
            if (conversionType == typeof(int)) return ic.ToInt32(provider);
            if (conversionType == typeof(long)) return ic.ToInt64(provider);
            if (conversionType == typeof(sbyte)) return ic.ToSByte(provider);
            if (conversionType == typeof(float)) return ic.ToSingle(provider);
            if (conversionType == typeof(string)) return ic.ToString(provider);
            if (conversionType == typeof(ushort)) return ic.ToUInt16(provider);
            if (conversionType == typeof(uint)) return ic.ToUInt32(provider);
            if (conversionType == typeof(ulong)) return ic.ToUInt64(provider);
            if (conversionType == typeof(Int128)) return this;
            throw new InvalidCastException();
        }
        ushort IConvertible.ToUInt16(IFormatProvider provider)
        {
            if (this < ushort.MinValue) throw new OverflowException();
            if (this > ushort.MaxValue) throw new OverflowException();
            return (ushort)this;
        }
        uint IConvertible.ToUInt32(IFormatProvider provider)
        {
            if (this < uint.MinValue) throw new OverflowException();
            if (this > uint.MaxValue) throw new OverflowException();
            return (uint)this;
        }
        ulong IConvertible.ToUInt64(IFormatProvider provider)
        {
            if (this < ulong.MinValue) throw new OverflowException();
            if (this > ulong.MaxValue) throw new OverflowException();
            return (ulong)this;
        }

		/// <summary>Returns the string representation of the value of this instance.</summary>
		/// <returns>The string representation of the value of this instance consisting of an optional -, and a sequence of digits ranging from 0 to 9 with no leading zeroes.</returns>
		/// <example>The following code example displays the textual representation of 128-bit integers.
		/// <code><![CDATA[
		/// Console.WriteLine(Int128.MaxValue);
		/// // Output: 170141183460469231731687303715884105727
		/// Console.WriteLine(Int128.MinValue);
		/// // Output: -170141183460469231731687303715884105728
		/// ]]></code></example>
		public override string ToString()
        {
            return ToString(null, null);
        }

		/// <summary>Converts the value of the current 128-bit integer to its equivalent string representation using the specified string format.</summary>
		/// <param name="format">A format string. "n" or "N" returns a string consisting of an optional -, and a sequence of digits ranging from 0 to 9 with no leading zeroes, grouped by commas. "x" or "X" returns "0x" followed by 32 hexadecimal digits in uppercase. Any other value returns the digits without grouping.</param>
		/// <param name="formatProvider">Not used.</param>
		/// <returns>The string representation of the value of this instance.</returns>
		/// <example>The following code example displays the decimal value 5465 using both the "n" and "x" formats.
		/// <code><![CDATA[
		/// Int128 aa = 5465;
		/// Console.WriteLine(aa.ToString("n", null));
		/// // Output: 5,465
		/// Console.WriteLine(aa.ToString("x", null));
		/// // Output: 0x00000000000000000000000000001559
		/// ]]></code></example>
		public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format))
                return FormatNumber(false);
            if (format[0] == 'X' || format[0] == 'x')
                return FormatHex();
            if (format[0] == 'N' || format[0] == 'n')
                return FormatNumber(true);
            return FormatNumber(false);
        }

        private string FormatNumber(bool bUseSeparators)
        {
            StringBuilder sb = new StringBuilder();
            Int128 val = (this >= 0) ? this : -this;
            int c = 0;
            do
            {
                if (bUseSeparators)
                {
                    if (++c > 3) { sb.Append(','); c = 1; }
                }
                Int128 divisor = 10, quotient, remainder;
                UnsignedDivMod(val, divisor, out quotient, out remainder);
                sb.Append((char)('0' + remainder));
                val = quotient;
            } while (val > 0);
            if (this < 0) sb.Append('-');
            for (int i = 0, n = sb.Length - 1; i < n; ++i, --n)
            {
                char a = sb[i];
                sb[i] = sb[n];
                sb[n] = a;
            }
            return sb.ToString();
        }

        private string FormatHex()
        {
            StringBuilder sb = new StringBuilder(Int128.size);
            int i = 0;
            while (i < Int128.size) { sb.Append('0'); ++i; };
            Int128 next = this;
            int bitPos = Int128.size - 1;
            while (next != 0)
            {
                Int128 remainder;
                Int128 divisor = 0x10;
                UnsignedDivMod(next, divisor, out next, out remainder);
                int n = (int)remainder;
                char c;
                if (n < 10) c = (char)('0' + n);
                else c = (char)('A' + (n - 10));
                sb[bitPos--] = c;
            }
            return "0x" + sb.ToString();
        }

		/// <summary>Converts the string representation of a number to its <see cref="Int128"/> equivalent.</summary>
		/// <param name="s">A string that represents the number to convert: optional white space, an optional sign, decimal digits and optional white space.</param>
		/// <returns>A 128-bit signed integer equivalent to the number contained in <paramref name="s"/>.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="s"/> is <see langword="null"/>.</exception>
		/// <exception cref="FormatException"><paramref name="s"/> does not represent a 128-bit signed integer in a valid format.</exception>
		/// <exception cref="OverflowException"><paramref name="s"/> represents a number that is less than <see cref="MinValue"/> or greater than <see cref="MaxValue"/>.</exception>
		public static Int128 Parse(string s)
        {
            Int128 result = 0;
            if (s == null) throw new ArgumentNullException(nameof(s));
            int i = 0;
            while (i < s.Length && char.IsWhiteSpace(s[i])) ++i;
            if (i >= s.Length) throw new FormatException("");
            Int128 sign = 1;
            if (s[i] == '+') ++i;
            else if (s[i] == '-') { ++i; sign = -1; };
            if (i >= s.Length || !char.IsAsciiDigit(s[i])) throw new FormatException("");
            Int128 lastBeforeOverflow = MaxValue / 10;
            for (; i < s.Length && char.IsAsciiDigit(s[i]); ++i)
            {
                int v = s[i] - '0';
                if (result > lastBeforeOverflow) throw new OverflowException();
                result = result * 10 + v;
                if ((result._hi & long.MinValue) != 0 && (result._lo != 0 || (result._hi & long.MaxValue) != 0))
                    throw new OverflowException();
            }
            while (i < s.Length && char.IsWhiteSpace(s[i])) ++i;
            if (i < s.Length) throw new FormatException("");
            if (sign > 0 && result < 0) throw new OverflowException();
            if (sign < 0) result = -result;

			return result;
        }

		/// <summary>Converts the string representation of a Int128 value to its <see cref="Int128"/> equivalent. A return value indicates whether the operation succeeded.</summary>
		/// <param name="s">A string containing a number to convert.</param>
		/// <param name="result">When this method returns, contains the 128-bit signed integer value equivalent to the number contained in <paramref name="s"/> if the conversion succeeded, or zero if the conversion failed. The conversion fails if the <paramref name="s"/> parameter is <see langword="null"/>, has an invalid format, or represents a number less than <see cref="MinValue"/> or greater than <see cref="MaxValue"/>. This parameter is passed uninitialized.</param>
		/// <returns><see langword="true"/> if <paramref name="s"/> was converted successfully; otherwise, <see langword="false"/>.</returns>
		public static bool TryParse(string s, out Int128 result)
        {
            try
            {
                result = Parse(s);
                return true;
            }
            catch
            {
                result = 0;
                return false;
            }
        }
        const int size = 32;

		/// <summary>Represents the largest possible value of <see cref="Int128"/>. This field is constant. Its value is 170,141,183,460,469,231,731,687,303,715,884,105,727.</summary>
		public static readonly Int128 MaxValue = new Int128(ulong.MaxValue, 0x7FFFFFFFFFFFFFFF);
		/// <summary>Represents the smallest possible value of <see cref="Int128"/>. This field is constant. Its value is -170,141,183,460,469,231,731,687,303,715,884,105,728.</summary>
		public static readonly Int128 MinValue = new Int128(0, unchecked((long)0x8000000000000000));

    }
}
