using System;

namespace SyveNor
{
    [Flags]
    public enum UintFormat
    {
        // mask of the layout choice
        Format = 0x0F,
        FormatSegmented = 0x01,

        // mask of the digit grouping choice
        Group = 0xF0,
        DoNotGroupDigits = 0x10
    }
}
