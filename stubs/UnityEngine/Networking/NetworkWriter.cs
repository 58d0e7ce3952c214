// Stand-in for Unity's networking (UNET low-level API): NetworkWriter, a growing little-endian byte buffer.
using System;
using System.Buffers.Binary;
using System.Text;

namespace UnityEngine.Networking
{
    public class NetworkWriter
    {
        byte[] __buffer = new byte[64];
        int __position;

        public byte[] ToArray()
        {
            var bytes = new byte[__position];
            Array.Copy(__buffer, bytes, __position);
            return bytes;
        }

        public void Write(byte value)
        {
            __Reserve(1)[0] = value;
        }

        public void Write(bool value)
        {
            Write((byte)(value ? 1 : 0));
        }

        public void Write(short value)
        {
            BinaryPrimitives.WriteInt16LittleEndian(__Reserve(2), value);
        }

        public void Write(int value)
        {
            BinaryPrimitives.WriteInt32LittleEndian(__Reserve(4), value);
        }

        public void Write(float value)
        {
            Write(BitConverter.SingleToInt32Bits(value));
        }

        /// <summary>UTF-8 bytes after their packed length; null is written as "".</summary>
        public void Write(string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value ?? "");
            WriteBytesAndSize(bytes, bytes.Length);
        }

        public void Write(Vector2 value)
        {
            Write(value.x);
            Write(value.y);
        }

        public void Write(byte[] buffer, int count)
        {
            if (count > 0)
            {
                new ReadOnlySpan<byte>(buffer, 0, count).CopyTo(__Reserve(count));
            }
        }

        /// <summary>Seven bits a byte, low bits first, the high bit marking more: values below 128 take one byte.</summary>
        public void WritePackedUInt32(uint value)
        {
            while (value >= 0x80)
            {
                Write((byte)(value | 0x80));
                value >>= 7;
            }
            Write((byte)value);
        }

        /// <summary>
        /// The count goes in packed seven-bit form here, while UNET's WriteBytesAndSize writes it
        /// as a two-byte UInt16.
        /// </summary>
        public void WriteBytesAndSize(byte[] buffer, int count)
        {
            count = buffer == null ? 0 : Math.Max(0, Math.Min(count, buffer.Length));
            WritePackedUInt32((uint)count);
            Write(buffer, count);
        }

        Span<byte> __Reserve(int count)
        {
            if (__position + count > __buffer.Length)
            {
                Array.Resize(ref __buffer, Math.Max(__buffer.Length * 2, __position + count));
            }
            var span = new Span<byte>(__buffer, __position, count);
            __position += count;
            return span;
        }
    }
}
