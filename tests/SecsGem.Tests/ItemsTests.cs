/*
 * Checks the SECS-II data item layer and the helpers around it. It covers binary round trips for
 * every item format, the choice of length bytes, refusal of truncated input, and multi-byte
 * character encodings. It also covers SML-style text written and parsed both ways, text-to-value
 * conversion with symbol lookup, endian converters and hex dumps, XML and path helpers, message
 * names, and the transaction lock. Decode is the shared check that the factory picks the item from
 * the first byte and that FromBytes consumes the whole buffer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Semi.Gem.State;
using Semi.Secs;
using Semi.Secs.Items;
using Semi.Secs.Utils;
using Xunit;

namespace SecsGem.Tests
{
    public class ItemsTests
    {
        private static IDataItem Decode(byte[] bytes)
        {
            // The factory builds the item from the format byte, and FromBytes must report exactly
            // the buffer length as consumed.
            var item = DataItemFactory.CreateDataItem(bytes, 0);
            Assert.Equal(bytes.Length, item.FromBytes(bytes, 0));
            return item;
        }

        [Fact]
        public void EveryFormat_RoundTripsThroughBytes()
        {
            // One item of each format plus a nested list, so a single encode and decode covers
            // them all.
            var items = new DataList
            {
                new DataList { new DataItemUInt8(7) },
                new DataItemBinary(0x00, 0xFF),
                new DataItemBoolean(true, false),
                new DataItemASCII("abc"),
                new DataItemInt8(-8),
                new DataItemInt16(-1600),
                new DataItemInt32(-320000),
                new DataItemInt64(-6400000000L),
                new DataItemUInt16(1600),
                new DataItemUInt32(3200000000u),
                new DataItemUInt64(6400000000UL),
                new DataItemFloat32(1.5f),
                new DataItemFloat64(-2.25),
                new DataItemMultiChar("xy"),
            };

            var decoded = Decode(items.GetBytes());

            Assert.Equal(items.Count, decoded.Count);
            for (int i = 0; i < items.Count; i++)
            {
                var expected = items[i];
                var actual = decoded.SubList(i);
                Assert.Equal(expected.Header.ItemFormat, actual.Header.ItemFormat);
                Assert.Equal(expected.Count, actual.Count);
                // Values are compared through ToStringAt, so one loop handles every element type.
                for (int j = 0; j < expected.Count; j++)
                    Assert.Equal(expected.ToStringAt(j), actual.ToStringAt(j));
            }
            Assert.Equal(7, decoded.SubList(0).SubList(0).ElementAt<byte>(0));
        }

        [Theory]
        [InlineData(255, 1)]
        [InlineData(256, 2)]
        [InlineData(65536, 3)]
        public void LengthBytes_FollowTheItemLength(int length, int length_bytes)
        {
            var bytes = new DataItemBinary(new byte[length]).GetBytes();

            // The first byte is the format code shifted left by 2, combined with the number of
            // length bytes. For Binary (0x08) and 256 bytes that is 0x22, and the total size is 1
            // + 2 + 256 = 259.
            Assert.Equal((0x08 << 2) | length_bytes, bytes[0]);
            Assert.Equal(1 + length_bytes + length, bytes.Length);
            Assert.Equal(length, Decode(bytes).Count);
        }

        [Fact]
        public void DataTooShortForItsLength_IsRefused()
        {
            var bytes = new DataItemASCII("abcd").GetBytes();
            // Dropping the last byte leaves the header claiming 4 characters with only 3 present.
            Array.Resize(ref bytes, bytes.Length - 1);

            Assert.Throws<ArgumentOutOfRangeException>(() => Decode(bytes));
        }

        [Fact]
        public void MultiChar_DecodesMultiByteCharactersUpToTheLastOne()
        {
            var bytes = new DataItemMultiChar("한글").GetBytes();
            // Two header bytes, two bytes of encoding code, then 6 bytes of text at three per
            // character.
            Assert.Equal(2 + 2 + 6, bytes.Length);

            Assert.Equal("한글", Decode(bytes).GetString());

            var euc_jp = new DataItemMultiChar("あ") { EncodingCode = eItemEncodingCode.EUC_JP }.GetBytes();
            // EUC-JP encodes あ as A4 A2 and EUC-KR encodes 가 as B0 A1. Only the trailing text
            // bytes are checked.
            Assert.Equal(new byte[] { 0xA4, 0xA2 }, euc_jp[^2..]);
            Assert.Equal("あ", Decode(euc_jp).GetString());
            var euc_kr = new DataItemMultiChar("가") { EncodingCode = eItemEncodingCode.EUC_KR }.GetBytes();
            Assert.Equal(new byte[] { 0xB0, 0xA1 }, euc_kr[^2..]);
            Assert.Equal("가", Decode(euc_kr).GetString());
        }

        [Fact]
        public void Sml_WrittenItemsParseBackWithTheirNames()
        {
            var root = new DataList
            {
                new DataItemASCII("PPID-1") { ItemName = "PPID" },
                new DataList { new DataItemUInt32(1, 2) { ItemName = "SVIDS" } },
                new DataItemBinary(0x0A),
                new DataItemBoolean(true),
            };
            root.ItemName = "root";

            // Item names written into the text must come back on the parsed items. Writing the
            // parsed tree again must give identical text.
            var text = DataItemMessageFormat.ConvertItemsToMessages(root);
            var parsed = DataItemMessageFormat.ConvertMessagesToItems(text);

            Assert.Equal("root", parsed.ItemName);
            Assert.Equal(4, parsed.Count);
            Assert.Equal("PPID", parsed.SubList(0).ItemName);
            Assert.Equal("PPID-1", parsed.SubList(0).GetString());
            Assert.Equal("SVIDS", parsed.SubList(1).SubList(0).ItemName);
            Assert.Equal(new uint[] { 1, 2 }, parsed.SubList(1).SubList(0).Elements<uint>());
            Assert.Equal(eItemFormatCodes.UInt32, parsed.SubList(1).SubList(0).Header.ItemFormat);
            Assert.Equal((byte)0x0A, parsed.SubList(2).ElementAt<byte>(0));
            Assert.True(parsed.SubList(3).ElementAt<bool>(0));
            Assert.Equal(text, DataItemMessageFormat.ConvertItemsToMessages(parsed));
        }

        [Fact]
        public void Sml_BadTextGivesNoItem()
        {
            // Each input is malformed: an unknown type, a missing closing bracket, empty text, and
            // an item with no count. All of them give null rather than a partial tree.
            Assert.Null(DataItemMessageFormat.ConvertMessagesToItems("<X [1] 3"));
            Assert.Null(DataItemMessageFormat.ConvertMessagesToItems("<L [1] \n  <U4 [1] 3>"));
            Assert.Null(DataItemMessageFormat.ConvertMessagesToItems(""));
            Assert.Null(DataItemMessageFormat.ConvertMessagesToItems("<L [2] <U4 [1] 3> <U4 3>>"));
        }

        [Fact]
        public void TextAndValues_ConvertBothWays()
        {
            // Binary and Boolean values are written one by one, each followed by a space. ASCII is
            // written as the plain string.
            Assert.Equal("0A FF ", DataItemFactory.ConvertObjectToString(eItemFormatCodes.Binary, new DataItemBinary(0x0A, 0xFF)));
            Assert.Equal("T F ", DataItemFactory.ConvertObjectToString(eItemFormatCodes.Boolean, new DataItemBoolean(true, false)));
            Assert.Equal("abc", DataItemFactory.ConvertObjectToString(eItemFormatCodes.ASCII, new DataItemASCII("abc")));

            // Hex is read regardless of case. Boolean accepts words such as "Yes" as well as
            // digits.
            Assert.Equal((byte)0xFF, DataItemFactory.ConvertStringToObject(eItemFormatCodes.Binary, "ff"));
            Assert.Equal(true, DataItemFactory.ConvertStringToObject(eItemFormatCodes.Boolean, "Yes"));
            Assert.Equal(false, DataItemFactory.ConvertStringToObject(eItemFormatCodes.Boolean, "0"));
            Assert.Equal(-5L, DataItemFactory.ConvertStringToObject(eItemFormatCodes.Int64, "-5"));

            var binary = new DataItemBinary();
            // "0A0B C" yields 3 bytes: whitespace splits the tokens, each pair of hex digits is
            // one byte, and the single digit C becomes 0x0C.
            Assert.Equal(3, DataItemFactory.ConvertStringToItem(binary, eItemFormatCodes.Binary, "0A0B C"));
            Assert.Equal(new byte[] { 0x0A, 0x0B, 0x0C }, binary);

            var numbers = new DataItemInt32();
            // Commas, spaces and tabs all separate numbers.
            Assert.Equal(3, DataItemFactory.ConvertStringToItem(numbers, eItemFormatCodes.Int32, "1, 2\t-3"));
            Assert.Equal(new[] { 1, 2, -3 }, numbers);

            // JIS8 has no item type to create. AddItem refuses null and leaves the item empty.
            Assert.Null(eItemFormatCodes.JIS8.CreateInstance("x"));
            var refused = new DataItemUInt8();
            Assert.False(refused.AddItem(null));
            Assert.Empty(refused);
        }

        [Fact]
        public void ConvertStringToItem_ResolvesSymbols()
        {
            var symbols = new List<SECS2SymbolItem>
            {
                new SECS2SymbolItem { Name = "MaxCount", ItemType = eItemFormatCodes.UInt16, Value = "12 13" },
            };
            var item = new DataItemUInt16();

            // A symbol is replaced by its stored Value, parsed with its ItemType, so "12 13" adds
            // two UInt16 values. An unknown name adds nothing and returns 0.
            Assert.Equal(2, DataItemFactory.ConvertStringToItem(item, eItemFormatCodes.Symbol, "MaxCount", symbols));
            Assert.Equal(new ushort[] { 12, 13 }, item);
            Assert.Equal(0, DataItemFactory.ConvertStringToItem(new DataItemUInt16(), eItemFormatCodes.Symbol, "Unknown", symbols));
        }

        [Fact]
        public void ByteOrder_AndHexDump()
        {
            Assert.Equal(new byte[] { 0x12, 0x34, 0x56, 0x78 }, BigEndianConverter.GetBytes(0x12345678));
            // Offset 1 skips the leading zero byte.
            Assert.Equal(0x12345678u, BigEndianConverter.ToUInt32(new byte[] { 0, 0x12, 0x34, 0x56, 0x78 }, 1));
            Assert.Equal(-2.5, BigEndianConverter.ToDouble(BigEndianConverter.GetBytes(-2.5), 0));
            Assert.Equal(new byte[] { 0x78, 0x56, 0x34, 0x12 }, LittleEndianConverter.GetBytes(0x12345678));
            Assert.Equal((short)0x1234, LittleEndianConverter.ToInt16(new byte[] { 0x34, 0x12 }, 0));
            Assert.Equal(1.5f, LittleEndianConverter.ToFloat(LittleEndianConverter.GetBytes(1.5f), 0));

            var bytes = new byte[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 };
            // By default bytes are grouped four to a block with two spaces between blocks and a
            // four-space indent. Passing 4 as the third argument breaks the line after every four
            // bytes, and prefix replaces the indent.
            Assert.Equal("    00-01-02-03  04-05-06-07  08-09", Helper.GetFormattedHexString(bytes));
            Assert.Equal("    00-01-02-03\r\n    04-05-06-07", bytes.GetFormattedHexString(0, 8, 4));
            Assert.Equal(">02-03", bytes.GetFormattedHexString(2, 2, prefix: ">"));
        }

        public class Settings
        {
            public string Name { get; set; }
            public int Count { get; set; }
            public string Label { get { return Name + "-" + Count; } }
        }

        [Fact]
        public void Helper_SavesAndLoadsXmlAndPaths()
        {
            // A unique temp folder keeps runs apart. The file sits in a "sub" folder that does not
            // exist yet, so saving must create it.
            var folder = Path.Combine(Path.GetTempPath(), "secsgem-" + Guid.NewGuid().ToString("N"));
            var file = Path.Combine(folder, "sub", "settings.xml");
            try
            {
                Assert.True(Helper.SaveObjectToXml(new Settings { Name = "eqp", Count = 3 }, file));
                Assert.Equal(3, Helper.LoadObjectFromXml<Settings>(file).Count);

                var into = new Settings();
                Assert.True(Helper.LoadObjectFromXml(into, file));
                Assert.Equal("eqp", into.Name);
                // A missing file gives null from the generic load and false from the load into an
                // existing object.
                Assert.Null(Helper.LoadObjectFromXml<Settings>(file + ".missing"));
                Assert.False(Helper.LoadObjectFromXml(into, file + ".missing"));

                Assert.True(Helper.CreateFolderIfNotExist(Path.Combine(folder, "made")));
                Assert.True(Directory.Exists(Path.Combine(folder, "made")));
                Assert.False(Helper.CreateFolderIfNotExist(""));
                Assert.Equal(Path.Combine("sub", "settings.xml"), Helper.GetRelativeFilePath(folder, file));
            }
            finally
            {
                Directory.Delete(folder, true);
            }

            // Absolute names are refused. A relative name is resolved next to the assembly.
            Assert.Null(Helper.AssemblyRelativeFilename("/absolute"));
            Assert.EndsWith(Path.DirectorySeparatorChar + "GemLink.db", Helper.AssemblyRelativeFilename("GemLink.db"));
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "a.txt"),
                Helper.AppDataFolderRelativeFilename("a.txt"));
            Assert.Equal(eCommState.Communicating, Helper.EnumParse<eCommState>("Communicating"));
            Assert.True(Helper.SetLocalTime(new DateTime(2026, 12, 10, 12, 0, 0)));
        }

        [Fact]
        public void MessageNames_AndTransactionLock()
        {
            Assert.Equal("Are You Threre (R)", SECS2MessageNames.GetMessageName(1, 1));
            // A stream with no known name gives an empty string.
            Assert.Equal("", SECS2MessageNames.GetMessageName(99, 1));

            // The event starts signalled, so the outer SecsTransactionObject takes it at once.
            var key = new AutoResetEvent(true);
            using (new SecsTransactionObject(key))
            {
                Assert.False(key.WaitOne(0));
                // The inner object cannot get the key within its timeout of 10. Disposing it must
                // not release a key it never held, which the false result after it shows.
                using (new SecsTransactionObject(key, 10))
                {
                }
                Assert.False(key.WaitOne(0));
            }
            // Disposing the outer holder signals the key again.
            Assert.True(key.WaitOne(0));
        }
    }
}
