/*
 * Stores 32-bit signed integers, using BigEndianConverter for both reading and writing.
 */
using Semi.Secs.Utils;

namespace Semi.Secs.Items
{
    public class DataItemInt32 : DataItem<int>
    {
        public DataItemInt32() : base()
        {
            Header.ItemFormat = eItemFormatCodes.Int32;
        }

        public DataItemInt32(params int[] ns) : this()
        {
            Items.AddRange(ns);
        }

        protected override int ConvertBytesToItem(byte[] arr, int start_idx, out int val)
        {
            val = BigEndianConverter.ToInt32(arr, start_idx);
            // Each element takes 4 bytes, so the length must be a multiple of 4.
            return 4;
        }

        protected override byte[] ConvertItemToBytes(int val)
        {
            return BigEndianConverter.GetBytes(val);
        }
    }
}
