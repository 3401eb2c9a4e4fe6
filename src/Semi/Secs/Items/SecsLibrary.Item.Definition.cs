/*
 * Core SECS item definitions: the format code carried in an item's header, the text encoding
 * codes, and the IDataItem contract for converting an item to and from bytes and exposing its
 * elements. IDataItem<T> joins that contract with IList<T>. A typed item can therefore be reached
 * through the object-based ElementAt and AddItem as well as through ordinary typed list access.
 */
using System;
using System.Collections.Generic;

namespace Semi.Secs.Items
{
    //==============================================================================
    //[enum.eItemFormatCodes]
    public enum eItemFormatCodes : byte
    {
        /// <summary>
        /// Each value is set explicitly and grouped by kind: list, binary and boolean, text, signed
        /// integers, floating point, then unsigned integers. Symbol and Invalid sit apart at the
        /// top of the byte range.
        /// </summary>
        List = 0,

        Binary = 8,
        Boolean = 9,

        ASCII = 16,
        JIS8 = 17,
        MultiChar = 18,

        Int64 = 24,
        Int8 = 25,
        Int16 = 26,
        Int32 = 28,

        Double = 32,
        Float = 36,

        UInt64 = 40,
        UInt8 = 41,
        UInt16 = 42,
        UInt32 = 44,

        Symbol = 238,

        Invalid = 255
    }

    //==============================================================================
    //[enum.eItemEncodingCode]
    public enum eItemEncodingCode : short
    {
        None = 0,
        ISO10646_UCS2 = 1,
        UTF8 = 2,
        ISO646_1991 = 3,
        ISO8859_1 = 4,
        ISO8859_11 = 5,
        TIS620 = 6,
        IS_13194_1991 = 7,
        ShiftJIS = 8,
        EUC_JP = 9,
        EUC_KR = 10,
        SimplifiedChineseGB = 11,
        SimplifiedChineseEUC_CN = 12,
        TraditionalChineseBig5 = 13,
        TraditionalChineseEUC_TW = 14,
    }

    //==============================================================================
    //[interface.IDataItem]
    public interface IDataItem
    {
        DataItemHeader Header { set; get; }

        byte[] GetBytes();

        int FromBytes(byte[] bytes, int start_index);

        int Count { get; }

        Object ElementAt(int index);

        bool AddItem(Object obj);

        string ItemName { set; get; }

        string ToStringAt(int index);
    }

    //==============================================================================
    //[interface.IDataItem<T>]
    public interface IDataItem<T> : IDataItem, IList<T>
    {
    }
}
