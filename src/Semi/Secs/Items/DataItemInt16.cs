/*
 * Stores 16-bit signed integers, using BigEndianConverter for both reading and writing.
 */
using Semi.Secs.Utils;

namespace Semi.Secs.Items
{
    public class DataItemInt16 : DataItem<short>
    {
        public DataItemInt16() : base()
        {
            Header.ItemFormat = eItemFormatCodes.Int16;
        }

        public DataItemInt16(params short[] ns) : this()
        {
            Items.AddRange(ns);
        }

        protected override int ConvertBytesToItem(byte[] arr, int start_idx, out short val)
        {
            val = BigEndianConverter.ToInt16(arr, start_idx);
            // Each element takes 2 bytes, so the declared length must be even.
            return 2;
        }

        protected override byte[] ConvertItemToBytes(short val)
        {
            return BigEndianConverter.GetBytes(val);
        }
    }
}
