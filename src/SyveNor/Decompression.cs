/*
 * Expands an LZ77-style chunked stream: a signature byte of 1, then chunks that each hold a 2-byte
 * header followed by either raw bytes or groups of one flag byte and up to eight tokens.
 * Decompress runs the chunk loop and DecompressingCompressedChunk parses each header. The token
 * methods then either append a literal byte or copy earlier output. All positions live in instance
 * fields shared by these methods. Neither the output list nor CompressedCurrent is reset, so a
 * second call on the same instance resumes from the stored position and appends to the same
 * output.
 */
using System;
using System.Collections;
using System.IO;

namespace SyveNor
{
    public class Decompression
    {
        /// <summary>
        /// Output bytes. Copy tokens read back from this list, so it is both the result and the
        /// history window.
        /// </summary>
        private ArrayList DecompressedBuffer = new ArrayList();
        private int CompressedRecordEnd;
        /// <summary>
        /// Read position in the compressed input; every method that consumes input bytes advances
        /// it.
        /// </summary>
        private int CompressedCurrent;
        private int CompressedChunkStart;
        /// <summary>
        /// Count of bytes decompressed so far. Its distance from DecompressedChunkStart sizes the
        /// fields of each copy token.
        /// </summary>
        private int DecompressedCurrent;
        /// <summary>
        /// Marks where the current chunk's output began. Copy offsets may not reach before it, and
        /// a chunk's output may not pass 4096 bytes beyond it.
        /// </summary>
        private int DecompressedChunkStart;
        public Byte[] Decompress(Byte[] CompressedContainer, int StreamSize)
        {

            // StreamSize trims the input, so bytes past it are ignored even when the array is
            // longer.
            CompressedRecordEnd = Math.Min(StreamSize, CompressedContainer.Length);
            if (CompressedCurrent >= CompressedRecordEnd)
            {
                return null;
            }
            Byte SignatureByte = CompressedContainer[CompressedCurrent];
            // Any first byte other than 1 yields null, without reading further.
            if (SignatureByte == 1)
            {
                ++CompressedCurrent;   /* read off signature byte */
                /* decompress chunks until the end of stream is reached */

                while (CompressedCurrent < CompressedRecordEnd)
                {

                    CompressedChunkStart = CompressedCurrent;
                    DecompressingCompressedChunk(CompressedContainer);

                }
                // Converts the ArrayList of boxed bytes into a Byte array.
                return (Byte[])DecompressedBuffer.ToArray(typeof(Byte));
            }
            return null;
        }
        private void DecompressingCompressedChunk(Byte[] CompressedContainer)
        {
            /* decompress or move the chunk */

            /* step 1 : get chunk header */
            if (CompressedCurrent + 1 >= CompressedRecordEnd)
            {
                throw new InvalidDataException("Compressed chunk header is truncated.");
            }
            // The header is little-endian, so input bytes 0x12 0xB0 give 0xB012.
            UInt16 CompressedChunkHeader = (UInt16)(CompressedContainer[CompressedCurrent + 1] * 256 + CompressedContainer[CompressedCurrent]);

            /* step 2: extract the chunk size and signature from the header */

            Int32 CompressedChunkSize = ExtractCompressedChunkSize(CompressedChunkHeader);

            // For 0xB012, the size is 0x012 + 3 = 21 and bit 15 gives flag 1, a compressed chunk.
            // Bits 12 to 14 are not read.
            Int32 CompressedChunkFlag = ExtractCompressedChunkFlag(CompressedChunkHeader);

            /* step 3: decompress the chunk or do a raw copy */

            DecompressedChunkStart = DecompressedCurrent;

            // The chunk size counts its own 2-byte header, so a chunk of size 21 carries 19 bytes
            // of tokens. Math.Min stops a header that claims more than the input has left.
            Int32 CompressedEnd = Math.Min(CompressedRecordEnd, (CompressedChunkStart + CompressedChunkSize));



            CompressedCurrent = CompressedChunkStart + 2;

            switch (CompressedChunkFlag)
            {

                case 1:

                    while (CompressedCurrent < CompressedEnd)
                    {
                        DecompressingTokenSequence(CompressedEnd, CompressedContainer);
                    }
                    break;

                default:

                    // Flag 0 marks an uncompressed chunk.
                    DecompressingRawChunk(CompressedContainer);
                    /* 0->raw  */
                    break;

            }
        }
        private Int32 ExtractCompressedChunkSize(UInt16 Header)
        {
            return (Header & 4095) + 3;
        }
        private Int32 ExtractCompressedChunkFlag(UInt16 Header)
        {
            return ((Header & 32768) >> 15);
        }
        private void DecompressingRawChunk(Byte[] CompressedContainer)
        {
            // Copies up to 4096 bytes but advances both positions by a full 4096 even when fewer
            // bytes remain. That moves CompressedCurrent to or past CompressedRecordEnd, which
            // ends the loop in Decompress.
            for (int i = CompressedCurrent; i < Math.Min(CompressedCurrent + 4096, CompressedRecordEnd); i++)
            {
                DecompressedBuffer.Add(CompressedContainer[i]);
            }

            DecompressedCurrent = DecompressedCurrent + 4096;
            CompressedCurrent = CompressedCurrent + 4096;
        }
        private void DecompressingTokenSequence(Int32 CompressedEnd, Byte[] CompressedContainer)
        {
            Byte FlagByte = CompressedContainer[CompressedCurrent];
            /* decompress one token block */

            CompressedCurrent = CompressedCurrent + 1;


            // Each flag byte governs up to eight tokens, bit 0 first, and the group stops early
            // once the chunk's end is reached.
            if (CompressedCurrent < CompressedEnd)
            {
                for (Int32 Index = 0; Index < 8; ++Index)
                {
                    if (CompressedCurrent < CompressedEnd)
                    {
                        DecompressingToken(CompressedContainer, Index, FlagByte);
                    }
                }
            }
        }

        private void DecompressingToken(Byte[] CompressedContainer, Int32 Index, Byte FlagByte)
        {
            /* decompress a single token */
            int Flag = ExtractFlagBit(Index, FlagByte);
            // A flag bit of 0 means one literal byte; a 1 means a 2-byte copy token.
            switch (Flag)
            {
                case 0:

                    DecompressedBuffer.Add(CompressedContainer[CompressedCurrent]);
                    DecompressedCurrent = DecompressedCurrent + 1;
                    CompressedCurrent = CompressedCurrent + 1;
                    break;
                default:

                    if (CompressedCurrent + 1 >= CompressedRecordEnd)
                    {
                        throw new InvalidDataException("Copy token is truncated.");
                    }
                    // The copy token is little-endian.
                    UInt16 Token = (UInt16)(CompressedContainer[CompressedCurrent] + (0X100) * CompressedContainer[CompressedCurrent + 1]);
                    UInt16 Offset;
                    UInt16 Length;
                    UnpackCopyToken(Token, out Offset, out Length);

                    Int32 CopySource = DecompressedCurrent - Offset;
                    // A copy may reach back only into the output of the current chunk.
                    if (CopySource < DecompressedChunkStart || CopySource < 0 || CopySource >= DecompressedBuffer.Count)
                    {
                        throw new InvalidDataException("Copy token offset is outside the decompressed chunk.");
                    }
                    // Rejects a copy that would push this chunk's output past 4096 bytes.
                    if (DecompressedCurrent + Length > DecompressedChunkStart + 4096)
                    {
                        throw new InvalidDataException("Decompressed chunk exceeds 4096 bytes.");
                    }
                    ByteCopy(CompressedContainer, CopySource, DecompressedCurrent, Length);
                    DecompressedCurrent = DecompressedCurrent + Length;
                    CompressedCurrent = CompressedCurrent + 2;

                    /* go back and get another flag byte */
                    break;
            }

        }
        /// <summary>
        /// Appends one byte at a time while reading from the growing list, so a copy may overlap
        /// its own output. For example, offset 1 with length 5 repeats the last byte five times.
        /// </summary>
        private void ByteCopy(Byte[] CompressedContainer, Int32 CopySource, Int32 DestinationSource, Int32 ByteCount)
        {
            for (int i = CopySource, j = 1; j <= ByteCount; i++, j++)
            {
                DecompressedBuffer.Add(DecompressedBuffer[i]);
            }
        }
        private Int32 ExtractFlagBit(Int32 Index, Byte FlagByte)
        {
            return ((FlagByte >> Index) & 1);
        }
        private void UnpackCopyToken(UInt16 Token, out UInt16 Offset, out UInt16 Length)
        {
            UInt16 LengthMask, OffsetMask, BitCount, MaximumLength;
            CopyTokenHelp(out LengthMask, out OffsetMask, out BitCount, out MaximumLength);
            Length = (UInt16)((Token & LengthMask) + 3);
            // The low bits hold length minus 3 and the high BitCount bits hold offset minus 1.
            // With 100 bytes already in this chunk, BitCount is 7, so token 0x3005 gives length
            // (0x3005 & 0x01FF) + 3 = 8 and offset (0x3000 >> 9) + 1 = 25.
            Offset = (UInt16)(((Token & OffsetMask) >> (16 - BitCount)) + 1);
        }
        private void CopyTokenHelp(out UInt16 LengthMask, out UInt16 OffsetMask, out UInt16 BitCount, out UInt16 MaximumLength)
        {
            Int32 Difference = DecompressedCurrent - DecompressedChunkStart;
            // Offset bits grow as output moves further into the chunk, with a floor of 4. For
            // example, 17 bytes in gives ceil(log2 17) = 5 bits.
            BitCount = (UInt16)Math.Ceiling(Math.Log(Difference, 2.0));
            BitCount = Math.Max(BitCount, (UInt16)4);
            LengthMask = (ushort)(65535 >> BitCount);
            OffsetMask = (ushort)(~LengthMask);
            MaximumLength = (UInt16)((65535 >> BitCount) + 3);
        }
    }
}
