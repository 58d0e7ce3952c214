// Stand-in for Unity's networking (UNET low-level API): NetworkReader, reading what NetworkWriter wrote.
using System;
using System.Buffers.Binary;
using System.Text;

namespace UnityEngine.Networking
{
    public class NetworkReader
    {
        readonly byte[] __buffer;
        int __position;

        public NetworkReader() : this(new byte[0])
        {
        }

        public NetworkReader(byte[] buffer)
        {
            __buffer = buffer ?? new byte[0];
        }

        public uint Position
        {
            get { return (uint)__position; }
        }

        public int Length
        {
            get { return __buffer.Length; }
        }

        public byte ReadByte()
        {
            return __Take(1)[0];
        }

        public bool ReadBoolean()
        {
            return ReadByte() != 0;
        }

        public short ReadInt16()
        {
            return BinaryPrimitives.ReadInt16LittleEndian(__Take(2));
        }

        public int ReadInt32()
        {
            return BinaryPrimitives.ReadInt32LittleEndian(__Take(4));
        }

        public float ReadSingle()
        {
            return BitConverter.Int32BitsToSingle(ReadInt32());
        }

        public string ReadString()
        {
            // This stub reads the string's length as a packed uint32, unlike UNET's ReadString,
            // which reads a 16-bit length.
            return Encoding.UTF8.GetString(__Take((int)ReadPackedUInt32()));
        }

        public Vector2 ReadVector2()
        {
            return new Vector2(ReadSingle(), ReadSingle());
        }

        public byte[] ReadBytes(int count)
        {
            return __Take(count).ToArray();
        }

        /// <summary>
        /// This stub reads 7 value bits per byte, low bits first, and a set top bit means more
        /// bytes follow; UNET uses a different packed encoding, so values written by Unity's
        /// NetworkWriter would read back differently here.
        /// </summary>
        public uint ReadPackedUInt32()
        {
            uint value = 0;
            for (var shift = 0; shift < 35; shift += 7)
            {
                var b = ReadByte();
                value |= (uint)(b & 0x7f) << shift;
                if (b < 0x80)
                {
                    return value;
                }
            }
            throw new IndexOutOfRangeException("packed value too long");
        }

        public byte[] ReadBytesAndSize()
        {
            return ReadBytes((int)ReadPackedUInt32());
        }

        ReadOnlySpan<byte> __Take(int count)
        {
            if (count < 0 || count > __buffer.Length - __position)
            {
                throw new IndexOutOfRangeException("NetworkReader: read past the end (" + count + " bytes at " + __position + " of " + __buffer.Length + ")");
            }
            var span = new ReadOnlySpan<byte>(__buffer, __position, count);
            __position += count;
            return span;
        }
    }
}
