/*
 * Extension helpers that describe SECS-II item format and encoding codes. Encoding codes map to
 * .NET encodings, after the code-pages provider is registered so names such as shift_jis and
 * euc-kr resolve. Format codes are classified, converted to and from the abbreviations used in the
 * bracketed message text, sized, and turned into empty items of the matching class. The item-level
 * helpers apply the same checks through an item's header format and add typed element access
 * through Convert.ChangeType.
 */
namespace Semi.Secs.Items
{
    public static class ItemEncodingCodeHelper
    {
        /// <summary>
        /// Runs once before the first encoding lookup; without the provider, GetEncoding fails for
        /// the legacy code pages below on runtimes that do not include them by default.
        /// </summary>
        static ItemEncodingCodeHelper()
        {
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
        }
        /// <summary>
        /// UCS-2 maps to Encoding.Unicode, which is UTF-16 little-endian. Any other code is logged
        /// and gives null, which the multi-byte character item asserts against.
        /// </summary>
        public static System.Text.Encoding GetCurrentEncoding(this eItemEncodingCode code)
        {
            switch(code)
            {
                case eItemEncodingCode.ISO10646_UCS2:           return System.Text.Encoding.Unicode;
                case eItemEncodingCode.UTF8:                    return System.Text.Encoding.UTF8;
                case eItemEncodingCode.ISO646_1991:             return System.Text.Encoding.ASCII;
                case eItemEncodingCode.ISO8859_1:               return System.Text.Encoding.GetEncoding("iso-8859-1");
                case eItemEncodingCode.ISO8859_11:              return System.Text.Encoding.GetEncoding("iso-8859-11");
                case eItemEncodingCode.ShiftJIS:                return System.Text.Encoding.GetEncoding("shift_jis");
                case eItemEncodingCode.EUC_JP:                  return System.Text.Encoding.GetEncoding("euc-jp");
                case eItemEncodingCode.EUC_KR:                  return System.Text.Encoding.GetEncoding("euc-kr");
                case eItemEncodingCode.SimplifiedChineseGB:     return System.Text.Encoding.GetEncoding("gb2312");
                case eItemEncodingCode.SimplifiedChineseEUC_CN: return System.Text.Encoding.GetEncoding("EUC-CN");
                case eItemEncodingCode.TraditionalChineseBig5:  return System.Text.Encoding.GetEncoding("big5");
                default:
                    log.Error("Invalide or Not Supported Encoding Code : " + (short)code);
                    return null;
            }
        }
        static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(ItemEncodingCodeHelper));
    }
    public static class ItemFormatCodeHelper
    {
        /// <summary>
        /// The same set as IsMultiByteCharacter below, plus ASCII.
        /// </summary>
        public static bool IsCharacter(this eItemFormatCodes code)
        {
            switch(code)
            {
                case eItemFormatCodes.ASCII:
                case eItemFormatCodes.JIS8:
                case eItemFormatCodes.MultiChar:
                    {
                        return true;
                    }
                default:
                    break;
            }
            return false;
        }
        public static bool IsMultiByteCharacter(this eItemFormatCodes code)
        {
            switch(code)
            {
                case eItemFormatCodes.JIS8:
                case eItemFormatCodes.MultiChar:
                    return true;

            }
            return false;
        }
        public static bool IsList(this eItemFormatCodes code)
        {
            return code == eItemFormatCodes.List;
        }
        /// <summary>
        /// Covers the four signed and four unsigned widths; Float, Double, Boolean and Binary are
        /// not integers.
        /// </summary>
        public static bool IsInteger(this eItemFormatCodes code)
        {
            return IsSignedInteger(code) || IsUnsignedInteger(code);
        }
        public static bool IsSignedInteger(this eItemFormatCodes code)
        {
            switch (code)
            {
                case eItemFormatCodes.Int32:
                case eItemFormatCodes.Int8:
                case eItemFormatCodes.Int16:
                case eItemFormatCodes.Int64:
                    return true;
                default:
                    break;
            }
            return false;
        }
        public static bool IsUnsignedInteger(this eItemFormatCodes code)
        {
            switch (code)
            {
                case eItemFormatCodes.UInt32:
                case eItemFormatCodes.UInt8:
                case eItemFormatCodes.UInt16:
                case eItemFormatCodes.UInt64:
                    return true;
                default:
                    break;
            }
            return false;
        }
        /// <summary>
        /// True when code equals one of the targets, so code.Any(UInt8, UInt16) tests two formats
        /// at once; with no targets it is false.
        /// </summary>
        static public bool Any(this eItemFormatCodes code, params eItemFormatCodes[] targets)
        {
            foreach (var item in targets)
            {
                if (code == item) return true;
            }
            return false;
        }
        public static bool IsRealNumber(this eItemFormatCodes code)
        {
            return code == eItemFormatCodes.Float || code == eItemFormatCodes.Double;
        }
        /// <summary>
        /// Integers plus Float and Double; Boolean and Binary are excluded.
        /// </summary>
        public static bool IsNumber(this eItemFormatCodes code)
        {
            return code.IsRealNumber() || code.IsInteger();
        }
        public static bool IsBool(this eItemFormatCodes code)
        {
            return code == eItemFormatCodes.Boolean;
        }
        public static bool IsBinary(this eItemFormatCodes code)
        {
            return code == eItemFormatCodes.Binary;
        }
        public static bool IsValid(this eItemFormatCodes code)
        {
            return code != eItemFormatCodes.Invalid ;
        }
        /// <summary>
        /// Abbreviations written in the item text header, such as "U4" for UInt32 and "2B" for
        /// MultiChar; a code with no case gives an empty string.
        /// </summary>
        public static string GetAbbrevision(this eItemFormatCodes code)
        {
            switch(code)
            {
                case eItemFormatCodes.List:         return "L";
                case eItemFormatCodes.Binary:       return "B";
                case eItemFormatCodes.Boolean:      return "BL";
                case eItemFormatCodes.ASCII:        return "A";
                case eItemFormatCodes.JIS8:         return "J";
                case eItemFormatCodes.MultiChar:    return "2B";
                case eItemFormatCodes.Int8:         return "I1";
                case eItemFormatCodes.Int16:        return "I2";
                case eItemFormatCodes.Int32:        return "I4";
                case eItemFormatCodes.Int64:        return "I8";
                case eItemFormatCodes.UInt8:        return "U1";
                case eItemFormatCodes.UInt16:       return "U2";
                case eItemFormatCodes.UInt32:       return "U4";
                case eItemFormatCodes.UInt64:       return "U8";
                case eItemFormatCodes.Float:        return "F4";
                case eItemFormatCodes.Double:       return "F8";
                case eItemFormatCodes.Symbol:       return "SB";
                case eItemFormatCodes.Invalid:      return "FF";
            }
            return "";
        }
        /// <summary>
        /// Trims and upper-cases first, so " u4" parses as UInt32. Unknown text returns Invalid,
        /// the same result as an explicit "FF".
        /// </summary>
        public static eItemFormatCodes FromAbbrevision(string ab)
        {
            ab = ab.Trim().ToUpper();
            switch(ab)
            {
                case "L":    return eItemFormatCodes.List ;
                case "B":    return eItemFormatCodes.Binary ;
                case "BL":    return eItemFormatCodes.Boolean ;
                case "A":    return eItemFormatCodes.ASCII ;
                case "J":    return eItemFormatCodes.JIS8 ;
                case "2B":    return eItemFormatCodes.MultiChar ;
                case "I1":    return eItemFormatCodes.Int8 ;
                case "I2":    return eItemFormatCodes.Int16 ;
                case "I4":    return eItemFormatCodes.Int32 ;
                case "I8":    return eItemFormatCodes.Int64 ;
                case "U1":    return eItemFormatCodes.UInt8 ;
                case "U2":    return eItemFormatCodes.UInt16 ;
                case "U4":    return eItemFormatCodes.UInt32 ;
                case "U8":    return eItemFormatCodes.UInt64 ;
                case "F4":    return eItemFormatCodes.Float ;
                case "F8":    return eItemFormatCodes.Double ;
                case "SB":    return eItemFormatCodes.Symbol ;
                case "FF":    return eItemFormatCodes.Invalid ;
            }
            return eItemFormatCodes.Invalid;
        }
        /// <summary>
        /// Bytes per element for fixed-width formats: 1, 2, 4 or 8. JIS8 and MultiChar give 0, as
        /// do unlisted codes, so 0 does not tell these apart; List gives 1.
        /// </summary>
        public static int DataTypeSize(this eItemFormatCodes code)
        {
            switch (code)
            {
                case eItemFormatCodes.Binary:
                case eItemFormatCodes.Boolean:
                case eItemFormatCodes.ASCII:
                case eItemFormatCodes.Int8:
                case eItemFormatCodes.UInt8:
                    return 1;
                case eItemFormatCodes.JIS8:
                case eItemFormatCodes.MultiChar:
                    return 0 ;
                case eItemFormatCodes.Int16:
                case eItemFormatCodes.UInt16:
                    return 2;
                case eItemFormatCodes.Int32:
                case eItemFormatCodes.Float:
                case eItemFormatCodes.UInt32:
                    return 4;
                case eItemFormatCodes.Int64:
                case eItemFormatCodes.Double:
                case eItemFormatCodes.UInt64:
                    return 8 ;
                case eItemFormatCodes.List:
                    return 1;
                default:
                    break;
            }
            return 0;
        }
        /// <summary>
        /// Returns a new empty item whose class matches code. JIS8, Invalid and unlisted codes give
        /// null, which the text parser asserts against.
        /// </summary>
        public static IDataItem CreateInstance(this eItemFormatCodes code)
        {
            switch (code)
            {
                case eItemFormatCodes.List:
                    return new DataList() ;
                case eItemFormatCodes.Invalid:
                    break;
                case eItemFormatCodes.Binary:
                    return new DataItemBinary();
                case eItemFormatCodes.Boolean:
                    return new DataItemBoolean();
                case eItemFormatCodes.ASCII:
                    return new DataItemASCII();
                case eItemFormatCodes.JIS8:
                    return null;
                case eItemFormatCodes.MultiChar:
                    return new DataItemMultiChar();
                case eItemFormatCodes.Int8:
                    return new DataItemInt8();
                case eItemFormatCodes.Int16:
                    return new DataItemInt16();
                case eItemFormatCodes.Int32:
                    return new DataItemInt32();
                case eItemFormatCodes.Int64:
                    return new DataItemInt64();
                case eItemFormatCodes.UInt8:
                    return new DataItemUInt8();
                case eItemFormatCodes.UInt16:
                    return new DataItemUInt16();
                case eItemFormatCodes.UInt32:
                    return new DataItemUInt32();
                case eItemFormatCodes.UInt64:
                    return new DataItemUInt64();
                case eItemFormatCodes.Float:
                    return new DataItemFloat32();
                case eItemFormatCodes.Double:
                    return new DataItemFloat64();
                default:
                    break;
            }

            return null;
        }
        /// <summary>
        /// For ASCII and MultiChar, arg is taken as a string, and a MultiChar item gets one element
        /// per character; a non-string arg becomes null there. Other codes get an empty item with
        /// arg added as its single element, or null when the code has no item class.
        /// </summary>
        public static IDataItem CreateInstance(this eItemFormatCodes code, object arg)
        {
            switch (code)
            {
                case eItemFormatCodes.ASCII:
                    return new DataItemASCII(arg as string);
                case eItemFormatCodes.MultiChar:
                    return new DataItemMultiChar(arg as string);
                default:
                    break;
            }

            var item = code.CreateInstance();
            if (item != null)
                item.AddItem(arg);
            return item;
        }
    }
    /// <summary>
    /// Each check forwards the item's header format to ItemFormatCodeHelper, so it reflects the
    /// declared format and not the values held.
    /// </summary>
    public static class IDataItemHelper
    {
        public static bool IsCharacter(this IDataItem item)
        {
            return ItemFormatCodeHelper.IsCharacter(item.Header.ItemFormat);
        }
        public static bool IsMultiByteCharacter(this IDataItem item)
        {
            return ItemFormatCodeHelper.IsMultiByteCharacter(item.Header.ItemFormat);
        }
        public static bool IsList(this IDataItem item)
        {
            return ItemFormatCodeHelper.IsList(item.Header.ItemFormat);
        }
        /// <summary>
        /// Empty means no elements in any format; a list with no children is empty.
        /// </summary>
        public static bool IsEmpty(this IDataItem item)
        {
            return item.Count == 0;
        }
        public static bool IsInteger(this IDataItem item)
        {
            return ItemFormatCodeHelper.IsInteger(item.Header.ItemFormat);
        }
        public static bool IsSignedInteger(this IDataItem item)
        {
            return ItemFormatCodeHelper.IsSignedInteger(item.Header.ItemFormat);
        }
        public static bool IsUnsignedInteger(this IDataItem item)
        {
            return ItemFormatCodeHelper.IsUnsignedInteger(item.Header.ItemFormat);
        }
        public static bool IsRealNumber(this IDataItem item)
        {
            return ItemFormatCodeHelper.IsRealNumber(item.Header.ItemFormat);
        }
        public static bool IsNumber(this IDataItem item)
        {
            return ItemFormatCodeHelper.IsNumber(item.Header.ItemFormat);
        }
        public static bool IsBool(this IDataItem item)
        {
            return ItemFormatCodeHelper.IsBool(item.Header.ItemFormat);
        }
        public static bool IsBinary(this IDataItem item)
        {
            return ItemFormatCodeHelper.IsBinary(item.Header.ItemFormat);
        }
        public static bool IsValid(this IDataItem item)
        {
            return ItemFormatCodeHelper.IsValid(item.Header.ItemFormat);
        }

        /// <summary>
        /// An IConvertible element goes through Convert.ChangeType, so a UInt8 value 200 read as
        /// int gives 200, while an out-of-range narrowing throws OverflowException. Other elements,
        /// such as a child item in a list, are cast directly and throw InvalidCastException unless
        /// they are already T.
        /// </summary>
        public static T ElementAt<T>(this IDataItem item, int index = 0)
        {
            var obj = item.ElementAt(index);
            if(obj != null && obj is System.IConvertible)
            {
                obj = System.Convert.ChangeType(obj, typeof(T));
                if(obj == null)
                {
                    throw new System.InvalidCastException();
                }
            }
            return (T)obj;
        }

        /// <summary>
        /// SECSItem 을 GemVar 등의 데이터로 변환할 때 호출합니다.
        ///  Host 가 Equipment 로 보낸 Primitive Type 은,
        ///  원래의 Item을 보전해야 할 필요가 없으므로,
        ///  엔코딩하지 않은 값 그대로 가져 옵니다.
        /// </summary>
        /// <typeparam name="T"> C# Type </typeparam>
        /// <param name="index"> index </param>
        /// <returns>실제 사용하는 데이터 타입을 반환합니다. </returns>
        public static T GetValue<T>(this IDataItem item, int index = 0)
        {
            var obj = item.ElementAt(index);
            if(obj != null && obj is System.IConvertible)
            {
                obj = System.Convert.ChangeType(obj, typeof(T));
                if(obj == null)
                {
                    throw new System.InvalidCastException();
                }
            }
            else if(obj != null && obj is IDataItem)
            {
                // Unlike ElementAt<T>, a nested item is unwrapped to its first element, so for a
                // list whose child at index is <U4 [1] 7>, GetValue<int>(index) gives 7 instead of
                // failing the cast.
                var ditem = obj as IDataItem;
                obj = ditem.ElementAt<T>(0);
            }
            return (T)obj;
        }

        /// <summary>
        /// Null when the element is not an item, as for any value of a non-list item.
        /// </summary>
        public static IDataItem SubList(this IDataItem item, int index)
        {
            return item.ElementAt(index) as IDataItem;
        }

        /// <summary>
        /// Yields lazily and reads Count on every step.
        /// </summary>
        public static System.Collections.IEnumerable Elements(this IDataItem item)
        {
            for (int i = 0; i < item.Count; i++)
            {
                yield return item.ElementAt(i);
            }
        }
        public static System.Collections.Generic.IEnumerable<T> Elements<T>(this IDataItem item)
        {
            for(int i =0; i < item.Count; i++)
            {
                yield return item.ElementAt<T>(i);
            }
        }
        /// <summary>
        /// Converts every element to char and joins them; an element that cannot become a char
        /// throws from the conversion.
        /// </summary>
        public static string GetString(this IDataItem item)
        {
            return new string(System.Linq.Enumerable.ToArray(Elements<char>(item)));
        }


        /// <summary>
        /// Tries the conversion of one element only, and any exception from the lookup or the
        /// conversion gives false. A true result says nothing about the other elements.
        /// </summary>
        public static bool IsTypeMatch<T>(this IDataItem item, int index = 0)
        {
            bool rtn;
            try
            {
                item.ElementAt<T>(index);
                rtn = true;
            }
            catch (System.Exception)
            {
                rtn = false;
            }
            return rtn;
        }

        /// <summary>
        /// Stricter than IsTypeMatch: compares the declared format with the PreferredType of a new
        /// ItemBase&lt;T&gt; and never looks at the values. An Invalid format gives false.
        /// </summary>
        public static bool IsTypeSame<T>(this IDataItem item, int index = 0)
        {
            var template = new Gem.Item.ItemBase<T>();
            return item.IsValid() && (item.Header.ItemFormat == template.PreferredType);
        }

    }
}
