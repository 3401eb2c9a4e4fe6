/*
 * Holds one named symbol: its item format code, its value kept as a string, and a description.
 */
using Semi.Secs.Items;

namespace Semi.Secs
{
    public class SECS2SymbolItem
    {
        public string Name { get; set; }
        public eItemFormatCodes ItemType { get; set; }
        public string Value { get; set; }
        public string Description { get; set; }
    }
}
