using System;


namespace Unity.IO.Compression
{
    class CopyEncoder
    {
        const int PaddingSize = 5;
        const int MaxUncompressedBlockSize = 65536;

        public void GetBlock(DeflateInput input, OutputBuffer output, bool isFinal)
        {
            int count = 0;
            if (input != null)
            {
                count = Math.Min(input.Count, output.FreeBytes - PaddingSize - output.BitsInBuffer);
                if (count > MaxUncompressedBlockSize - PaddingSize) count = MaxUncompressedBlockSize - PaddingSize;
            }

            // We output 3 bits to indicate block type, 
            // The output stream will probably be non-byte-alligned after we write uncompressed data, 
            // so we can write all the padding bits out.
            if (isFinal)
                output.WriteBits(3, 0x1);
            else
                output.WriteBits(3, 0x0);

            output.FlushBits();

            // We also need to write out Len and NLen after output is alligned which should happen inside output.FlushBits();
            // Len and NLen are really just uint16
            WriteLenNLen((UInt16)count, output);

            // Write uncompressed data if we have any.
            if ((input != null) && (count > 0))
            {
                output.WriteBytes(input.Buffer, input.StartIndex, count);
                input.ConsumeBytes(count);
            }
        }

        void WriteLenNLen(UInt16 len, OutputBuffer output)
        {
            output.WriteUInt16(len);
            UInt16 nlen = (UInt16)(~len);
            output.WriteUInt16(nlen);
        }

    }
}
