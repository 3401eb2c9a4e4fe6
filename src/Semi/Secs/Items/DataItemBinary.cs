/*
 * Stores raw bytes, one element per byte, copied unchanged in both directions.
 */
namespace Semi.Secs.Items
{
    public class DataItemBinary : DataItem<byte>
    {
        public DataItemBinary() : base()
        {
            Header.ItemFormat = eItemFormatCodes.Binary;
        }

        public DataItemBinary(params byte[] ns) : this()
        {
            Items.AddRange(ns);
        }

        /// <summary>
        /// Every element consumes exactly one byte, so the byte count equals the element count.
        /// </summary>
        protected override int ConvertBytesToItem(byte[] arr, int start_idx, out byte val)
        {
            val = arr[start_idx];
            return 1;
        }

        protected override byte[] ConvertItemToBytes(byte val)
        {
            return new byte[] { val };
        }
    }
}
