/*
 * Stores 64-bit doubles, delegating the byte order to BigEndianConverter in both directions.
 */
using Semi.Secs.Utils;

namespace Semi.Secs.Items
{
    public class DataItemFloat64 : DataItem<double>
    {
        public DataItemFloat64() : base()
        {
            Header.ItemFormat = eItemFormatCodes.Double;
        }

        public DataItemFloat64(params double[] ns) : this()
        {
            Items.AddRange(ns);
        }

        protected override int ConvertBytesToItem(byte[] arr, int start_idx, out double val)
        {
            val = BigEndianConverter.ToDouble(arr, start_idx);
            // Returning 8 tells the base loop how far to advance for each element.
            return 8;
        }

        protected override byte[] ConvertItemToBytes(double val)
        {
            return BigEndianConverter.GetBytes(val);
        }
    }
}
