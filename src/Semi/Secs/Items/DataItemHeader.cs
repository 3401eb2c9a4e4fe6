using Semi.Secs.Utils;
using System;
using System.Diagnostics;

/* ITEM FORMAT DEFINITION
	LITST =		000000	= (0x00)   : The number of item is 1st length-bytes depending on length
	BINARY =	001000	= (0x08)   : 1st length
	BOOLEAN =	001001	= (0x09)
	ASCII =		010000	= (0x10)   : 1st length, for print
	JIS8 =		010001	= (0x11)	 : 반드시 ASCII 로 매핑할 수 없으므로 ignore
	CHAR2 =		010010	= (0x12)	 : int 9 -> "9": 1st length
	8 BIT INT =	011000	= (0x18)   : are written MSB first = Big Endian
	16 BIT INT=	011001	= (0x19)   : are written MSB first = Big Endian
	32 BT INT=	011010	= (0x1A)   : are written MSB first = Big Endian
	64 BT INT=	011011	= (0x1B)   : are written MSB first = Big Endian
	64 BT FLT=	100000	= (0x20)   : written MSB first
	32 BT FLT=	100100	= (0x24)   : written MSB first
	8 BIT UINT=	101000	= (0x28)   : are always written MSB first
	16 BIT UINT=	101001	= (0x29)   : written MSB first
	32 BIT UINT=	101010	= (0x2A)   : written MST first
    64 BIT UINT= 101011 = (0x2B)   : written MST first
*/

namespace Semi.Secs.Items
{
    /// <summary>
    /// Packet case in Packet-Size, begin with the length-byte
    /// 1B Starting-Code, header, Contents
    ///                   6 Bit + 2 Bit = Format-Code + length-code
    /// length-code = 00000001b(1) for 1byte length, 00000010b(2) for 2bytes length, 00000011b(3) for 3bytes length
    ///   
    /// Regarding Endian-ness, byte orders use Big-Endian, and so do the length bytes
    /// </summary>
    public class DataItemHeader
    {
        public eItemFormatCodes ItemFormat { get; set; }
        public int Length { get; set; }

        public DataItemHeader()
        {
            this.ItemFormat = eItemFormatCodes.Invalid;
            this.Length = 0;
        }

        /// <summary>
        /// Picks the fewest length bytes that can hold Length: 255 needs 1, 300 needs 2, and 65536
        /// needs 3. Only the low three bytes are ever written.
        /// </summary>
        public int GetNumOfLengthBytes()
        {
            int bytes = 1;

            if (Length >= 65536) /* If size >= 2^16 */
                bytes = 3;
            else if (Length >= 256) /* If size >= 2^8 */
                bytes = 2;

            return bytes; /* else (size < 256)*/
        }

        public byte[] GetBytes()
        {
            int num_of_bytes = GetNumOfLengthBytes();

            byte[] ret = new byte[1 + num_of_bytes];
            // Format code goes in the upper six bits and the length-byte count in the lower two,
            // e.g. ASCII (0x10) with 1 length byte gives 0x41.
            ret[0] = (byte)(((byte)ItemFormat << 2) + (num_of_bytes & 3));

            var len_bytes = BigEndianConverter.GetBytes(Length);

            for (int i = 0; i < num_of_bytes; ++i)
            {
                // Copies the low bytes of the big-endian int into ret[1..n], most significant
                // first: 300 gives 00 00 01 2C, written as 01 2C.
                ret[num_of_bytes - i] = len_bytes[3 - i];
            }

            return ret;
        }

        /// <summary>
        /// Returns the bytes consumed (format byte plus length bytes), or 0 when there is no byte
        /// at start_index.
        /// </summary>
        public virtual int FromBytes(byte[] header, int start_index)
        {
            if (header == null || header.Length < (start_index + 1))
                return 0;

            ItemFormat = GetItemFormat(header, start_index);

            // The low two bits give 0 to 3 length bytes. With 0, Length is 0 and only the format
            // byte is consumed.
            int byte_len = header[start_index] & 3;
            // The last length byte sits at start_index + byte_len, so that index must lie inside
            // the array.
            if (start_index + byte_len >= header.Length)
                throw new ArgumentOutOfRangeException(nameof(header), "Length bytes exceed the received data.");

            byte[] bytes = new byte[4];
            for (int i = 0; i < byte_len; ++i)
            {
                // Right-aligns the length bytes in a 4-byte buffer so a big-endian Int32 read
                // gives the value, e.g. 01 2C gives 300.
                bytes[4 - byte_len + i] = header[start_index + i + 1];
            }

            Length = BigEndianConverter.ToInt32(bytes, 0);
            return byte_len + 1;
        }

        public static eItemFormatCodes GetItemFormat(byte[] header, int start_index)
        {
            // The upper six bits of the format byte are the format code.
            return (eItemFormatCodes)(byte)(header[start_index] >> 2);
        }
    }
}
