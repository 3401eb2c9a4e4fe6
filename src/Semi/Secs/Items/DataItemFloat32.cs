/*
 * Stores 32-bit floats, delegating the byte order to BigEndianConverter in both directions.
 */
using Semi.Secs.Utils;

namespace Semi.Secs.Items
{
    public class DataItemFloat32 : DataItem<float>
    {
        public DataItemFloat32() : base()
        {
            Header.ItemFormat = eItemFormatCodes.Float;
        }

        public DataItemFloat32(params float[] ns) : this()
        {
            Items.AddRange(ns);
        }

        protected override int ConvertBytesToItem(byte[] arr, int start_idx, out float val)
        {
            val = BigEndianConverter.ToFloat(arr, start_idx);
            // Returning 4 tells the base loop how far to advance for each element.
            return 4;
        }

        protected override byte[] ConvertItemToBytes(float val)
        {
            return BigEndianConverter.GetBytes(val);
        }
    }
}
