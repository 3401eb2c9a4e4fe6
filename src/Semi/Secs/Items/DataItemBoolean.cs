/*
 * Stores truth values, one byte each.
 */
namespace Semi.Secs.Items
{
    public class DataItemBoolean : DataItem<bool>
    {
        public DataItemBoolean() : base()
        {
            Header.ItemFormat = eItemFormatCodes.Boolean;
        }

        public DataItemBoolean(params bool[] ns) : this()
        {
            Items.AddRange(ns);
        }

        protected override int ConvertBytesToItem(byte[] arr, int start_idx, out bool val)
        {
            // Any nonzero byte reads as true, while writing always emits 1 or 0, so 0x05
            // round-trips as 0x01.
            val = arr[start_idx] != 0 ? true : false;
            return 1;
        }

        protected override byte[] ConvertItemToBytes(bool val)
        {
            return new byte[] { (byte)(val ? 1 : 0)};
        }
    }
}
