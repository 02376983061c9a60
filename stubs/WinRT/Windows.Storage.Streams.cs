// Stand-in for the Windows Runtime byte buffer: Windows.Storage.Streams.IBuffer, byte[].AsBuffer()
// (System.Runtime.InteropServices.WindowsRuntime) and CryptographicBuffer.CopyToByteArray (Windows.Security.Cryptography).
using System;
using Windows.Storage.Streams;

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Length { get; }
    }

    internal sealed class ArrayBuffer : IBuffer
    {
        private readonly byte[] _bytes;

        internal ArrayBuffer(byte[] bytes)
        {
            _bytes = bytes;
        }

        public uint Length
        {
            get
            {
                return (uint)_bytes.Length;
            }
        }

        internal byte[] ToArray()
        {
            return (byte[])_bytes.Clone();
        }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        public static IBuffer AsBuffer(this byte[] source)
        {
            if (null == source)
            {
                throw new ArgumentNullException(nameof(source));
            }

            return new ArrayBuffer(source);
        }
    }
}

namespace Windows.Security.Cryptography
{
    public static class CryptographicBuffer
    {
        public static void CopyToByteArray(IBuffer buffer, out byte[] value)
        {
            if (null == buffer)
            {
                value = null;
                return;
            }

            ArrayBuffer arrayBuffer = buffer as ArrayBuffer;

            // Only buffers made by this stub's AsBuffer are accepted; Windows copies from any
            // IBuffer.
            if (null == arrayBuffer)
            {
                throw new ArgumentException("not a buffer of this stand-in", nameof(buffer));
            }

            value = arrayBuffer.ToArray();
        }
    }
}
