/*
 * Converts SECS-II data items between a bracketed text form, such as <L [2] <U1 [1] 5> <A [3]
 * "abc">>, and item objects, and defines the multi-byte character, unsigned integer and list item
 * types. Parsing is recursive: ConvertMessageToItem reads one item from its first '<', and for a
 * list calls itself once per declared child, using each returned length to find where the next
 * child starts. Formatting walks the item tree the other way and indents each nesting level. The
 * item classes override the DataItem<T> byte hooks and report how many bytes each value took.
 */
using System;
using System.Linq;

namespace Semi.Secs.Items
{
public static class DataItemMessageFormat
{
    /// <summary>
    /// Parses the whole string as one item and returns null when it is empty or malformed, or when
    /// any part of its tree fails. Text after the first complete item is ignored.
    /// </summary>
    public static IDataItem ConvertMessagesToItems(string message)
    {
        IDataItem item;
        if (ConvertMessageToItem(message, 0, message.Length - 1, out item) == -1) return null;
        return item;
    }
    /// <summary>
    /// Returns the characters the item took, from its opening '&lt;' through its closing '&gt;', or
    /// -1 on any error; item stays null on the early failures. start_index and end_index are
    /// inclusive positions in pre_message, and the skip to the first '&lt;' stops early once three
    /// or fewer characters remain.
    /// </summary>
    public static int ConvertMessageToItem(string pre_message, int start_index, int end_index, out IDataItem item)
    {
        while(start_index + 2< end_index && pre_message[start_index] != '<') start_index++;
        // Positions found below are relative to this substring, so the recursive call adds
        // start_index to turn a child's position back into a pre_message position.
        string message = pre_message.Substring(start_index, end_index - start_index + 1);
        item = null;
        // An empty input arrives with end_index -1, gives an empty substring and fails here.
        if(message.Length <3)
        {
            log.ErrorFormat("Message is too short (Minimum Length:3) : {0}", message);
            return -1;
        }

        int start_idx = message.IndexOf('<');
        if(start_idx == -1)
        {
            log.ErrorFormat("Not found '<' start tag error. : {0}", message);
            return -1;
        }

        int sub_start_idx = message.IndexOf('<', start_idx + 1 );
        int close_idx = message.IndexOf('>', start_idx + 1);

        if(close_idx == -1)
        {
            log.ErrorFormat("Not found '>' end tag error. : {0}", message);
            return -1;
        }

        // The item is a list when another '<' comes before the first '>'. In the example above,
        // the nested '<' at 7 precedes the '>' at 16, so the list branch runs; an empty list
        // written <L [0] > has no inner '<' and goes to the single-item branch.
        bool isList = sub_start_idx != -1 && sub_start_idx < close_idx;
        if (isList)
        {
            // Captures type code, declared child count and an optional backtick-quoted name,
            // numbered as groups 1, 2 and 3 by declaration order; the children are left to the
            // loop below.
            var reg = new System.Text.RegularExpressions.Regex(@"(?:^<)(?<itemtype>[LBAJIUF1248]+)\s+\[(?<num>[0-9]+)\]\s+(?:`(?<itemname>.+)`\s)?(?:.*?)");
            var m = reg.Match(message);

            if(!m.Success || m.Groups.Count != 4)
            {
                log.ErrorFormat("Content is not match with regexp. : {0}", message);
                return -1;
            }
            eItemFormatCodes code = ItemFormatCodeHelper.FromAbbrevision(m.Groups[1].Value);
            if(code != eItemFormatCodes.List)
            {
                log.Error("Item is not list type. : " + message);
                return -1;
            }
            int old_start_idx = sub_start_idx;
            item = ItemFormatCodeHelper.CreateInstance(code);
            System.Diagnostics.Trace.Assert(item != null);
            item.ItemName = m.Groups[3].Value;
            int num_sub_item = System.Convert.ToInt32(m.Groups[2].Value);

            // Each pass finds the next '<' at or after old_start_idx, parses the child from there
            // and moves old_start_idx just past that child's '>'. Any child error aborts the whole
            // list. In the example, the first child starts at 7 and takes 10 characters, so the
            // search resumes at 17 and finds the second child at 18.
            for (int i = 0; i < num_sub_item; i++)
            {
                int new_progress_idx = message.IndexOf('<', old_start_idx);

                IDataItem sub_item = null;
                int dist = ConvertMessageToItem(pre_message, start_index + new_progress_idx, end_index, out sub_item);
                if (dist == -1) return -1;
                old_start_idx = new_progress_idx + dist;

                if (sub_item != null) item.AddItem(sub_item);
            }
            // The list's own '>' is the first one after its last child; the returned span for the
            // two-child example is 32 characters.
            close_idx = message.IndexOf('>', old_start_idx);
            if (close_idx == -1){
                log.ErrorFormat("Not found closure(>) character. : {0}", message);
                return -1;
            }
            return (close_idx - start_idx + 1);
        }
        else
        {
            var close_single = message.Substring(start_idx, close_idx - start_idx + 1);
            // Same header pattern plus group 4, the data between optional double quotes, anchored
            // to the closing '>'. Only text up to the first '>' is matched, so close_single is one
            // item.
            var reg = new System.Text.RegularExpressions.Regex(@"(?:^<)(?<itemtype>[LBAJIUF1248]+)\s+\[(?<num>[0-9]+)\]\s+(?:`(?<itemname>.+)`\s)?(?:""?)?(?<data>.*?)(?:""?)?\s*(?:>$)");
            var m = reg.Match(close_single);
            if (m.Success)
            {
                if(m.Groups.Count == 5)
                {
                    eItemFormatCodes code = ItemFormatCodeHelper.FromAbbrevision(m.Groups[1].Value);
                    if (code == eItemFormatCodes.Invalid)
                    {
                        log.ErrorFormat("Invalid ItemFormat Code : {0}", close_single);
                        return -1;
                    }
                    item = ItemFormatCodeHelper.CreateInstance(code);
                    System.Diagnostics.Trace.Assert(item != null);
                    item.ItemName = m.Groups[3].Value;
                    var str = m.Groups[4].Value;
                    DataItemFactory.ConvertStringToItem(item, code, str);
                    var num = System.Convert.ToInt32(m.Groups[2].Value);
                    // A declared count that differs from the parsed values only logs a warning;
                    // the item keeps what the data produced.
                    if (num != item.Count)
                    {
                        log.Warn("Number and number of item are not match. : " + close_single);
                    }
                }
                else
                {
                    log.Error("Log Format Does not match with regex : " + close_single);
                }
            }
            else
            {
                log.ErrorFormat("Content is not match with regexp. : {0}", close_single);
                return -1;
            }

            // For <U1 [1] 5> this returns 10.
            return close_single.Length;
        }
    }
    /// <summary>
    /// Any exception while formatting is logged and becomes an empty string. Children are formatted
    /// through this method too, so a failing child becomes an empty line while its parent still
    /// completes.
    /// </summary>
    public static string ConvertItemsToMessages(IDataItem item, string prefix = "", string indent = "    ")
    {
        try {
            return ConvertItemsToMessages_Sub(item, prefix, indent);

        } catch(System.Exception e) 
        {
            log.Fatal(e.Message, e);
        }

        return "";
    }

    /// <summary>
    /// Writes prefix&lt;abbr [count] followed by a backtick-quoted name and a space when the name
    /// is set. List children go on their own lines one indent deeper, and the list's '&gt;' goes on
    /// a new line at its own prefix. Character items are one quoted run, as &lt;A [3] "abc"&gt;;
    /// other values each get a trailing space, so two U2 values give &lt;U2 [2] 1 2 &gt;. An item
    /// with no elements closes right after the header, as &lt;U1 [0] &gt;, which the parser reads
    /// back.
    /// </summary>
    public static string ConvertItemsToMessages_Sub(IDataItem item, string prefix = "", string indent = "    ")
    {
        if (item == null) return "";

        System.Text.StringBuilder result = new System.Text.StringBuilder();

        int num = item.Count;

        var item_name = (item.ItemName != null && item.ItemName.Length > 0) ? (string.Format("`{0}` ", item.ItemName)) : "";

        result.AppendFormat("{0}<{1} [{2}] {3}", prefix, ItemFormatCodeHelper.GetAbbrevision( item.Header.ItemFormat), item.Count, item_name);
        if (num > 0 )
        {

            if (item.IsList() )
            {
                for (int i = 0; i < num; i++)
                {
                    var si = item.SubList(i);
                    // A null child is only logged; the loop goes on and the wrapper turns it into
                    // an empty line.
                    if(si == null)
                    {
                        log.ErrorFormat("SubItem is not type of IDataItem. Parent Information Follow below\r\n" +
                            "Name : {0}\r\nDataType : {1}\r\nHeader : {2}\r\nValue : {3}", item.ItemName, item.Header.ItemFormat, item.Header.ToString(), Utils.Helper.GetFormattedHexString(item.GetBytes()));

                    }
                    result.AppendLine();
                    result.Append(ConvertItemsToMessages(si, prefix + indent, indent));
                }
                result.AppendFormat("\r\n{0}>", prefix);
            }
            else 
            {
                if(item.Header.ItemFormat == eItemFormatCodes.ASCII || item.Header.ItemFormat == eItemFormatCodes.MultiChar)
                {
                    result.Append("\"" );

                    for (int i = 0; i < num; i++)
                    {
                        var tmp = item.ToStringAt(i);
                        // A null value is logged and then appended, which adds nothing to the
                        // builder.
                        if (tmp == null)
                        {
                            log.ErrorFormat("SubItem has 'null' value. Parent Information Follow below\r\n" +
                                "Name : {0}\r\nDataType : {1}\r\nHeader : {2}\r\nValue : {3}", item.ItemName, item.Header.ItemFormat, item.Header.ToString(), Utils.Helper.GetFormattedHexString(item.GetBytes()));
                        }
                        result.Append(tmp);
                    }
                    result.Append("\"" );
                }
                else 
                {
                    for(int i =0; i < num; i++)
                    {
                        var tmp = item.ToStringAt(i);
                        if (tmp == null)
                        {
                            log.ErrorFormat("SubItem has 'null' value. Parent Information Follow below\r\n" +
                                "Name : {0}\r\nDataType : {1}\r\nHeader : {2}\r\nValue : {3}", item.ItemName, item.Header.ItemFormat, item.Header.ToString(), Utils.Helper.GetFormattedHexString(item.GetBytes()));
                        }
                        result.Append(tmp + " ");

                    }
                }

                result.Append(">" );
            }
        }
        else 
        {
            result.Append(">" );
        }

        return result.ToString();
    }
    static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(DataItemMessageFormat));
}

public class DataItemMultiChar : DataItem<char>
{
    /// <summary>
    /// Encoding copied into each new instance; changing it affects only instances created
    /// afterwards.
    /// </summary>
    public static eItemEncodingCode DefaultEncodingCode { get; set; }
    static DataItemMultiChar() 
    {
        DefaultEncodingCode = eItemEncodingCode.UTF8;
    }
    public eItemEncodingCode EncodingCode { get; set; }

    public DataItemMultiChar()
    {
        Header.ItemFormat = eItemFormatCodes.MultiChar;
        EncodingCode = DefaultEncodingCode;
    }

    public DataItemMultiChar(params char[] ch) : this()
    {
        Items.AddRange(ch);
    }

    public DataItemMultiChar(string str) : this(str.ToArray())
    {
    }

    protected override int ConvertBytesToBodyHeader(byte[] bytes, int start_index)
    {
        // Reads the big-endian short at start_index as the encoding code and reports 2 bytes
        // consumed. An unsupported value is stored as is, and later encoding lookups for it return
        // null.
        EncodingCode = (eItemEncodingCode) Utils.BigEndianConverter.ToInt16(bytes, start_index);
        return 2;
    }
    protected override byte[] ConvertBodyHeaderToBytes()
    {
        return Utils.BigEndianConverter.GetBytes((short)EncodingCode);
    }


    /// <summary>
    /// Decodes one character by trying windows of 1, 2, 3 and more bytes from start_idx with a
    /// fresh decoder and no flush, so an incomplete multi-byte sequence counts as zero characters.
    /// The first window that yields a character sets the value and the byte count: UTF-8 EA B0 80
    /// gives 0, 0, then 1 character, so 3 bytes are consumed.
    /// </summary>
    protected override int ConvertBytesToItem(byte[] arr, int start_idx, out char val)
    {
        var encoding = ItemEncodingCodeHelper.GetCurrentEncoding(EncodingCode);
        System.Diagnostics.Trace.Assert(encoding != null);

        val = (char)0;

        for (int i = start_idx + 1; i <= arr.Length; i++)
        {
            var len = encoding.GetDecoder().GetCharCount(arr, start_idx, i - start_idx, false);
            if(len > 0)
            {
                val = encoding.GetString(arr, start_idx, i - start_idx ).ElementAt(0);
                // A window that yields more than one character, such as a surrogate pair, keeps
                // only the first and logs a warning.
                if (len != 1)
                {
                    log.Warn(string.Format("GetCharCount is not one(1) but {0}", len));
                }

                return i - start_idx;
            }
        }

        // No window decoded a character: val stays 0 and all remaining bytes count as consumed.
        return arr.Length - start_idx;
    }
    /// <summary>
    /// The byte length varies with the encoding, for example 1 to 3 bytes for one UTF-8 char.
    /// </summary>
    protected override byte[] ConvertItemToBytes(char val)
    {
        var encoding = ItemEncodingCodeHelper.GetCurrentEncoding(EncodingCode);
        System.Diagnostics.Trace.Assert(encoding != null);
        return encoding.GetBytes(new char[] { val });
    }
    static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(DataItemMultiChar));
}
public class DataItemUInt16 : DataItem<UInt16>
{
    public DataItemUInt16()
    {
        Header.ItemFormat = eItemFormatCodes.UInt16;
    }

    public DataItemUInt16(params UInt16[] ns) : this()
    {
        Items.AddRange(ns);
    }
    /// <summary>
    /// Two bytes in big-endian order; the UInt32 and UInt64 types below follow the same pattern
    /// with 4 and 8.
    /// </summary>
    protected override int ConvertBytesToItem(byte[] arr, int start_idx, out UInt16 val)
    {
        val = Utils.BigEndianConverter.ToUInt16(arr, start_idx);
        return 2;
    }
    protected override byte[] ConvertItemToBytes(UInt16 val)
    {
        return Utils.BigEndianConverter.GetBytes(val);
    }
}
public class DataItemUInt32 : DataItem<UInt32>
{
    public DataItemUInt32()
    {
        Header.ItemFormat = eItemFormatCodes.UInt32;
    }

    public DataItemUInt32(params UInt32[] ns) : this()
    {
        Items.AddRange(ns);
    }
    protected override int ConvertBytesToItem(byte[] arr, int start_idx, out UInt32 val)
    {
        val = Utils.BigEndianConverter.ToUInt32(arr, start_idx);
        return 4;

    }
    protected override byte[] ConvertItemToBytes(UInt32 val)
    {
        return Utils.BigEndianConverter.GetBytes(val);
    }
}
public class DataItemUInt64 : DataItem<UInt64>
{
    public DataItemUInt64()
    {
        Header.ItemFormat = eItemFormatCodes.UInt64;
    }

    public DataItemUInt64(params UInt64[] ns) : this()
    {
        Items.AddRange(ns);
    }
    protected override int ConvertBytesToItem(byte[] arr, int start_idx, out UInt64 val)
    {
        val = Utils.BigEndianConverter.ToUInt64(arr, start_idx);
        return 8;
    }
    protected override byte[] ConvertItemToBytes(UInt64 val)
    {
        return Utils.BigEndianConverter.GetBytes(val);
    }
}
public class DataItemUInt8 : DataItem<Byte>
{
    public DataItemUInt8()
    {
        Header.ItemFormat = eItemFormatCodes.UInt8;
    }
    public DataItemUInt8(params byte[] ns) : this()
    {
        Items.AddRange(ns);
    }
    /// <summary>
    /// One raw byte, with no byte-order handling.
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

/// <summary>
/// Each element is a whole child item with its own header, so lists can nest.
/// </summary>
public class DataList : DataItem<IDataItem>
{
    static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(DataList));
    public DataList()
    {
        Header.ItemFormat = eItemFormatCodes.List;
    }
    /// <summary>
    /// The factory reads the child's header at start_idx; null means too few bytes for a header and
    /// ends the parse with an exception. The child then reads its own data, and its FromBytes
    /// result is returned as the bytes this element used.
    /// </summary>
    protected override int ConvertBytesToItem(byte[] arr, int start_idx, out IDataItem val)
    {
        val = DataItemFactory.CreateDataItem(arr, start_idx);
        if (val == null)
        {
            log.Error("HSMS Data Doesn't Have Enougth Length. To read header data, need at least two bytes.");
            System.Diagnostics.Trace.Assert(false, "HSMS Data Doesn't Have Enougth Length. To read header data, need at least two bytes.");

            throw new System.InvalidOperationException() ;
        }
        return val.FromBytes(arr, start_idx);
    }
    protected override byte[] ConvertItemToBytes(IDataItem val)
    {
        return val.GetBytes();
    }
}
}
