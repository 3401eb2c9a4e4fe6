/*
 * Converts numbers to and from least-significant-byte-first order regardless of the machine's own
 * order. GetBytes starts from BitConverter's machine-order output and reverses it on big-endian
 * machines. The To methods copy the needed bytes into a machine-order buffer and then call
 * BitConverter on it.
 */
using System;

namespace Semi.Secs.Utils
{
    public class LittleEndianConverter
    {
        /// <summary>
        /// The two selectors map an output position to a source position within a span of len
        /// bytes. On a big-endian machine the order is reversed (position 0 of 4 reads index 3); on
        /// a little-endian machine the bytes stay in place.
        /// </summary>
        private static Func<int, int, int> BigEndianMachineSelector = (x, len) => len - 1 - x;
        private static Func<int, int, int> LittleEndianMachineSelector = (x, len) => x;

        public static byte[] GetBytes(Int32 n)
        {
            // GetBytes(0x01020304) gives 04 03 02 01 on any machine.
            var bytes = BitConverter.GetBytes(n);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }
        public static byte[] GetBytes(UInt32 n)
        {
            var bytes = BitConverter.GetBytes(n);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }
        public static byte[] GetBytes(Int16 n)
        {
            var bytes = BitConverter.GetBytes(n);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }
        public static byte[] GetBytes(UInt16 n)
        {
            var bytes = BitConverter.GetBytes(n);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }
        public static byte[] GetBytes(Int64 n)
        {
            var bytes = BitConverter.GetBytes(n);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }
        public static byte[] GetBytes(UInt64 n)
        {
            var bytes = BitConverter.GetBytes(n);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }
        public static byte[] GetBytes(float n)
        {
            var bytes = BitConverter.GetBytes(n);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }
        public static byte[] GetBytes(Double n)
        {
            var bytes = BitConverter.GetBytes(n);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }

        /// <summary>
        /// Copies count bytes starting at start_index into a new array in machine order, leaving
        /// the source unchanged. It throws IndexOutOfRangeException if fewer than count bytes
        /// remain.
        /// </summary>
        static byte[] GetReorderedBytes(byte[] bytes, int start_index, int count)
        {
            byte[] ret = new byte[count];
            var change_idx = BitConverter.IsLittleEndian ? LittleEndianMachineSelector : BigEndianMachineSelector;
            for(int i = 0; i < count; ++i)
            {
                ret[i] = bytes[start_index + change_idx(i, count)];
            }
            return ret;
        }

        /// <summary>
        /// Each To method reads exactly the width of its type: 8, 4 or 2 bytes.
        /// </summary>
        public static double ToDouble(byte[] bytes, int start_index)
        {
            var b = GetReorderedBytes(bytes, start_index, 8);
            return BitConverter.ToDouble(b, 0);
        }

        public static float ToFloat(byte[] bytes, int start_index)
        {
            var b = GetReorderedBytes(bytes, start_index, 4);
            return BitConverter.ToSingle(b, 0);
        }
        public static Int64 ToInt64(byte[] bytes, int start_index)
        {
            var b = GetReorderedBytes(bytes, start_index, 8);
            return BitConverter.ToInt64(b, 0);
        }
        public static UInt64 ToUInt64(byte[] bytes, int start_index)
        {
            var b = GetReorderedBytes(bytes, start_index, 8);
            return BitConverter.ToUInt64(b, 0);
        }
        public static Int32 ToInt32(byte[] bytes, int start_index)
        {
            var b = GetReorderedBytes(bytes, start_index, 4);
            return BitConverter.ToInt32(b, 0);
        }
        public static UInt32 ToUInt32(byte[] bytes, int start_index)
        {
            var b = GetReorderedBytes(bytes, start_index, 4);
            return BitConverter.ToUInt32(b, 0);
        }
        public static Int16 ToInt16(byte[] bytes, int start_index)
        {
            var b = GetReorderedBytes(bytes, start_index, 2);
            return BitConverter.ToInt16(b, 0);
        }
        public static UInt16 ToUInt16(byte[] bytes, int start_index)
        {
            var b = GetReorderedBytes(bytes, start_index, 2);
            return BitConverter.ToUInt16(b, 0);
        }
    }
}
