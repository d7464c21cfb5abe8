// Stand-in for the Unity.IO.Compression plug-in: GZipStream hands on to System.IO.Compression, and the two
// deflate types that the game's CopyEncoder uses (DeflateInput, OutputBuffer: a bit buffer written LSB-first).
using System;
using System.IO;

namespace Unity.IO.Compression
{
    public enum CompressionMode { Decompress = 0, Compress = 1 }

    public class GZipStream : Stream
    {
        private readonly System.IO.Compression.GZipStream _inner;

        public GZipStream(Stream stream, CompressionMode mode) : this(stream, mode, false) { }

        public GZipStream(Stream stream, CompressionMode mode, bool leaveOpen)
        {
            _inner = new System.IO.Compression.GZipStream(stream, mode == CompressionMode.Compress
                ? System.IO.Compression.CompressionMode.Compress : System.IO.Compression.CompressionMode.Decompress, leaveOpen);
        }

        public Stream BaseStream { get { return _inner.BaseStream; } }
        public override bool CanRead { get { return _inner.CanRead; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return _inner.CanWrite; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override void Flush() { _inner.Flush(); }
        public override int Read(byte[] array, int offset, int count) { return _inner.Read(array, offset, count); }
        public override void Write(byte[] array, int offset, int count) { _inner.Write(array, offset, count); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
        protected override void Dispose(bool disposing) { if (disposing) _inner.Dispose(); base.Dispose(disposing); }
    }

    /// <summary>The bytes still to compress: Count bytes of Buffer from StartIndex.</summary>
    public class DeflateInput
    {
        public byte[] Buffer { get; set; }
        public int Count { get; set; }
        public int StartIndex { get; set; }

        public void ConsumeBytes(int n)
        {
            if (n < 0 || n > Count) throw new ArgumentOutOfRangeException(nameof(n));
            StartIndex += n;
            Count -= n;
        }
    }

    /// <summary>Deflate's output: bits are packed least significant first, bytes go into the buffer given.</summary>
    public class OutputBuffer
    {
        private byte[] _buffer;
        private int _pos;
        private uint _bitBuf;
        private int _bitCount;

        public OutputBuffer() { }
        public OutputBuffer(byte[] output) { UpdateBuffer(output); }

        public void UpdateBuffer(byte[] output) { _buffer = output; _pos = 0; }

        public int BytesWritten { get { return _pos; } }
        public int FreeBytes { get { return _buffer.Length - _pos; } }
        /// <summary>The bytes that the pending bits will take once flushed (counted with one to spare, as the encoder reserves).</summary>
        public int BitsInBuffer { get { return _bitCount / 8 + 1; } }

        /// <summary>Appends the low <paramref name="n"/> bits (at most 16) of <paramref name="bits"/>.</summary>
        public void WriteBits(int n, uint bits)
        {
            if (n < 0 || n > 16) throw new ArgumentOutOfRangeException(nameof(n));
            _bitBuf |= (bits & ((1u << n) - 1)) << _bitCount;
            _bitCount += n;
            if (_bitCount >= 16)
            {
                _buffer[_pos++] = (byte)_bitBuf;
                _buffer[_pos++] = (byte)(_bitBuf >> 8);
                _bitBuf >>= 16;
                _bitCount -= 16;
            }
        }

        /// <summary>Writes the pending bits out, the last byte padded with zeros: the output is byte-aligned after.</summary>
        public void FlushBits()
        {
            while (_bitCount > 0)
            {
                _buffer[_pos++] = (byte)_bitBuf;
                _bitBuf >>= 8;
                _bitCount = Math.Max(0, _bitCount - 8);
            }
            _bitBuf = 0;
        }

        /// <summary>Writes a 16-bit value little-endian.</summary>
        public void WriteUInt16(ushort value)
        {
            if (_bitCount == 0) { _buffer[_pos++] = (byte)value; _buffer[_pos++] = (byte)(value >> 8); }
            else WriteBits(16, value);
        }

        public void WriteBytes(byte[] byteArray, int offset, int count)
        {
            if (_bitCount == 0) { Array.Copy(byteArray, offset, _buffer, _pos, count); _pos += count; }
            else for (int i = 0; i < count; i++) WriteBits(8, byteArray[offset + i]);
        }
    }
}
