/*
 * Bridges the binary and text forms of items. It creates an empty item of the right type from a
 * format code, renders elements as text, and parses text back into elements through AddItem,
 * resolving symbol names first.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Semi.Secs.Utils;

namespace Semi.Secs.Items
{
    public static class DataItemFactory
    {
        static readonly ILog log = LogManager.GetLogger(typeof(DataItemFactory));

        /// <summary>
        /// Returns an empty instance chosen by the format code in the first byte; the caller must
        /// still run FromBytes on it. Returns null when bytes is null or start_index lies past the
        /// end.
        /// </summary>
        public static IDataItem CreateDataItem(byte[] bytes, int start_index)
        {
            if (bytes == null)
            {
                log.Error("bytes is null");
                return null;
            }

            if (bytes.Length < start_index + 1)
            {
                log.ErrorFormat("bytes len({0} is smaller than start_index({1})", bytes.Length, start_index);
                return null;
            }

            // The format code is the top six bits of that byte, with the low two bits giving the
            // length-byte count.
            var code = DataItemHeader.GetItemFormat(bytes, start_index);
            return ItemFormatCodeHelper.CreateInstance(code);
        }

        /// <summary>
        /// fmt only chooses the separator, while each element is formatted by the item's own header
        /// format. Every element, including the last, is followed by the separator: Binary 0x0A and
        /// 0xFF give "0A FF ", and ASCII chars join with nothing between them.
        /// </summary>
        public static string ConvertObjectToString(eItemFormatCodes fmt, IDataItem item)
        {
            var sb = new StringBuilder();
            string separator = " ";

            switch (fmt)
            {
                case eItemFormatCodes.ASCII:
                case eItemFormatCodes.MultiChar:
                    separator = "";
                    break;
            }

            int cnt = item.Count;
            for (int i = 0; i < cnt; ++i)
            {
                string t = "";

                // Formats with no case here leave t empty, so only the separator is appended.
                switch (item.Header.ItemFormat)
                {
                    case eItemFormatCodes.Binary:
                        t = ((byte)item.ElementAt(i)).ToString("X2");
                        break;
                    case eItemFormatCodes.Boolean:
                        t = ((bool)item.ElementAt(i)) ? "T" : "F";
                        break;

                    case eItemFormatCodes.ASCII:
                    case eItemFormatCodes.MultiChar:
                    case eItemFormatCodes.Int64:
                    case eItemFormatCodes.Int8:
                    case eItemFormatCodes.Int16:
                    case eItemFormatCodes.Int32:
                    case eItemFormatCodes.Double:
                    case eItemFormatCodes.Float:
                    case eItemFormatCodes.UInt64:
                    case eItemFormatCodes.UInt8:
                    case eItemFormatCodes.UInt16:
                    case eItemFormatCodes.UInt32:
                        t = item.ElementAt(i).ToString();
                        break;

                    case eItemFormatCodes.JIS8:
                        log.Error("JIS8 format is not supported.");
                        throw new NotImplementedException("JIS is not supported.");
                }
                sb.Append(t + separator);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Appends parsed elements to item and returns its total Count, including any elements it
        /// already held.
        /// </summary>
        public static int ConvertStringToItem(IDataItem item, eItemFormatCodes fmt, string contents, List<SECS2SymbolItem> symbols = null)
        {
            switch (fmt)
            {
                // Looks the symbol up by exact name and re-parses its stored value with the
                // symbol's own type. An unknown name, or a null list, adds nothing.
                case eItemFormatCodes.Symbol:
                    if (symbols != null)
                    {
                        var symbol = symbols.FirstOrDefault(x => x.Name.Equals(contents));
                        if (symbol != null)
                            return ConvertStringToItem(item, symbol.ItemType, symbol.Value, symbols);
                    }
                    break;

                case eItemFormatCodes.ASCII:
                case eItemFormatCodes.MultiChar:
                    contents.ToList().ForEach(x => item.AddItem(x));
                    break;

                
                // Groups hex digits into pairs, and whitespace or the end of the text ends a short
                // group. Example: "0A1 F" gives "0A", then "1" at the space, then "F" at the end,
                // producing 0x0A, 0x01 and 0x0F.
                case eItemFormatCodes.Binary:
                    contents = contents.Trim();
                    StringBuilder sb = new StringBuilder();

                    int idx = 0, len = contents.Length;
                    while (idx < len)
                    {
                        var ch = contents[idx++];
                        if (!char.IsWhiteSpace(ch))
                            sb.Append(ch);

                        if (sb.Length >= 2 || 
                            (sb.Length > 0 && char.IsWhiteSpace(ch)) ||
                            (sb.Length > 0 && idx == len))
                        {
                            var number = sb.ToString();
                            sb.Length = 0;

                            var obj = ConvertStringToObject(fmt, number);
                            Trace.Assert(obj != null);

                            item.AddItem(obj);
                        }
                    }
                    break;

                default:
                    // Splits on newline, tab, space and comma; the empty tokens from sequences
                    // like ", " are skipped.
                    string[] arr = contents.Split('\n', '\t', ' ', ',');
                    for (int i = 0; i < arr.Length; ++i)
                    {
                        string str = arr[i].Trim();
                        if (str.Length == 0)
                            continue;

                        var obj = ConvertStringToObject(fmt, str);
                        Trace.Assert(obj != null);
                        item.AddItem(obj);
                    }
                    break;
            }
            return item.Count;
        }

        /// <summary>
        /// Formats without a case here, such as ASCII, return null.
        /// </summary>
        public static object ConvertStringToObject(eItemFormatCodes item_type, string txt)
        {
            object value = null;
            switch (item_type)
            {
                case eItemFormatCodes.Binary:
                    // Parses as base 16, so "ff" gives 255 and "100" throws OverflowException.
                    value = Convert.ToByte(txt, 16);
                    break;

                case eItemFormatCodes.Boolean:
                    {
                        string[] str = { "t", "true", "1", "yes" };
                        // The match ignores case, and any other text, including "false", gives
                        // false.
                        value = str.Any(x => x.Equals(txt.ToLower()));
                    }
                    break;

                case eItemFormatCodes.Int8:
                    // The numeric parses use the current culture and throw FormatException or
                    // OverflowException on bad or out-of-range text.
                    value = sbyte.Parse(txt);
                    break;
                case eItemFormatCodes.Int16:
                    value = short.Parse(txt);
                    break;
                case eItemFormatCodes.Int32:
                    value = int.Parse(txt);
                    break;
                case eItemFormatCodes.Int64:
                    value = long.Parse(txt);
                    break;

                case eItemFormatCodes.UInt8:
                    value = byte.Parse(txt);
                    break;
                case eItemFormatCodes.UInt16:
                    value = ushort.Parse(txt);
                    break;
                case eItemFormatCodes.UInt32:
                    value = uint.Parse(txt);
                    break;
                case eItemFormatCodes.UInt64:
                    value = ulong.Parse(txt);
                    break;

                case eItemFormatCodes.Float:
                    value = float.Parse(txt);
                    break;
                case eItemFormatCodes.Double:
                    value = double.Parse(txt);
                    break;

                case eItemFormatCodes.JIS8:
                    log.Error("JIS8 format is not supported.");
                    throw new NotImplementedException("JIS is not supported.");
            }
            return value;
        }
    }
}
