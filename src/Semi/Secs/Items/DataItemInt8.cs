/*
 * Stores 8-bit signed integers, one byte per element.
 */
namespace Semi.Secs.Items
{
    public class DataItemInt8 : DataItem<sbyte>
    {
        public DataItemInt8() : base()
        {
            Header.ItemFormat = eItemFormatCodes.Int8;
        }

        public DataItemInt8(params sbyte[] ns) : this()
        {
            Items.AddRange(ns);
        }

        protected override int ConvertBytesToItem(byte[] arr, int start_idx, out sbyte val)
        {
            // The cast reinterprets the bits, so 0xFF reads as -1, and writing -1 gives 0xFF
            // again.
            val = (sbyte)arr[start_idx];
            return 1;
        }

        protected override byte[] ConvertItemToBytes(sbyte val)
        {
            return new byte[] {  (byte)val };
        }
    }
}
