/*
 * Stores 64-bit signed integers, using BigEndianConverter for both reading and writing.
 */
using System;
using Semi.Secs.Utils;

namespace Semi.Secs.Items
{
    public class DataItemInt64 : DataItem<Int64>
    {
        public DataItemInt64() : base()
        {
            Header.ItemFormat = eItemFormatCodes.Int64;
        }

        public DataItemInt64(params Int64[] ns) : this()
        {
            Items.AddRange(ns);
        }

        protected override int ConvertBytesToItem(byte[] arr, int start_idx, out Int64 val)
        {
            val = BigEndianConverter.ToInt64(arr, start_idx);
            // Each element takes 8 bytes, so the length must be a multiple of 8.
            return 8;
        }

        protected override byte[] ConvertItemToBytes(Int64 val)
        {
            return BigEndianConverter.GetBytes(val);
        }
    }
}
