/*
 * Holds text as one char per byte, mapping each received byte straight to a char and each char
 * back to its low eight bits.
 */
using System.Linq;

namespace Semi.Secs.Items
{
    public class DataItemASCII : DataItem<char>
    {
        public DataItemASCII() : base()
        {
            Header.ItemFormat = eItemFormatCodes.ASCII;
        }

        public DataItemASCII(params char[] ch) : this()
        {
            Items.AddRange(ch);
        }

        public DataItemASCII(string str) : this(str.ToArray())
        {
        }

        protected override int ConvertBytesToItem(byte[] arr, int start_idx, out char val)
        {
            val = (char)arr[start_idx];
            return 1;
        }

        protected override byte[] ConvertItemToBytes(char val)
        {
            // The cast keeps only the low byte, so a char above 0xFF does not round-trip.
            return new byte[] { (byte)val };
        }

        /// <summary>
        /// Concatenates the elements in order; an empty item gives "".
        /// </summary>
        public string GetAsString()
        {
            return Items.Aggregate<char,string>("", 
                (t1, ch) => t1 + ch.ToString());
        }
    }
}
