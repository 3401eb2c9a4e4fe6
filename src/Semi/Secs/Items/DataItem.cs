/*
 * Encodes and decodes one SECS item whose elements share one type. GetBytes writes any body header
 * and each element through subclass hooks, then sets Header.Length and puts the header bytes in
 * front. FromBytes reads the header, checks the declared length against the buffer, and decodes
 * elements until that length is used up. Subclasses supply the element conversions, and Items is
 * exposed through the list-style members.
 */
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Semi.Secs.Items
{
    /// <summary>
    /// base class of data item for binary, boolean, ascii and int types
    /// </summary>
    public abstract class DataItem<T> : IDataItem<T>
    {
        /// <summary>
        /// Element storage, protected so subclass constructors can bulk-add with AddRange.
        /// FromBytes appends here without clearing, so decoding into a non-empty instance keeps the
        /// earlier elements first.
        /// </summary>
        protected List<T> Items;
        public DataItemHeader Header { get; set; }
        public string ItemName { get; set; }
        static readonly ILog log = LogManager.GetLogger(typeof(DataItem<T>));

        /// <summary>
        /// Starts with no elements and an Invalid-format header of length 0; each subclass
        /// constructor then sets its own format code.
        /// </summary>
        public DataItem()
        {
            Items = new List<T>();
            Header = new DataItemHeader();
            ItemName = "";
        }

        /// <summary>
        /// Returns the encoded item, or null after logging if any step throws. Example: an Int32
        /// item holding 1, 2 and 3 gives a 12-byte body, so Header.Length becomes 12. Since that is
        /// under 256, one length byte is used, and the result is a 2-byte header plus 12 bytes.
        /// </summary>
        public virtual byte[] GetBytes()
        {
            try
            {
                List<byte> bytes = new List<byte>();

                // 리스트 아이템이면 Header 다음에 오는 5바이트의 Body Header 를 먼저 출력한다.
                byte[] bodyHeader = ConvertBodyHeaderToBytes();
                if (bodyHeader != null && bodyHeader.Length > 0)
                    bytes.AddRange(bodyHeader);

                // 각각의 아이템을 출력한다.
                for (int i = 0; i < Items.Count; ++i)
                {
                    var item = Items[i];
                    var item_bytes = ConvertItemToBytes(item);
                    Trace.Assert(item_bytes != null);
                    bytes.AddRange(item_bytes);
                }

                Header.Length = bytes.Count;

                // 리스트의 아이템 길이는 전체 Member 의 개수를 표함
                if (ItemFormatCodeHelper.IsList(Header.ItemFormat))
                {
                    Header.Length = Items.Count;
                }

                // Header 부분은 모든 Length 가 추정되어진 이후 계산되어지기 때문에, 가장 마지막에 연산을 한다.
                var header = Header.GetBytes();
                // The header's length-byte count (1, 2 or 3) depends on the final Length, which is
                // why the header can only be built at this point.
                bytes.InsertRange(0, header);

                return bytes.ToArray();
            }
            catch (Exception e)
            {
                log.ErrorFormat(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Returns the total bytes consumed, header included, so a caller can step to the next
        /// item. Example: an Int16 header declaring Length 6 with one length byte gives header_len
        /// 2. Three 2-byte elements are then read, and 8 is returned.
        /// </summary>
        public virtual int FromBytes(byte[] bytes, int start_index)
        {
            Trace.Assert(bytes != null);

            int header_len = Header.FromBytes(bytes, start_index);
            Trace.Assert(header_len > 0);

            int read_idx = start_index + header_len;

            // The same byte bound is applied to lists, even though their Length counts members.
            if (Header.Length < 0 || Header.Length > bytes.Length - read_idx)
            {
                log.ErrorFormat("Item length({0}) exceeds remaining bytes({1})", Header.Length, bytes.Length - read_idx);
                throw new ArgumentOutOfRangeException(nameof(bytes), "Item length exceeds the received data.");
            }

            // The body header's size seeds the counter, so it counts toward Header.Length; the
            // default is 0.
            int body_header_len = ConvertBytesToBodyHeader(bytes, read_idx);
            EstimateItemCount(); // asserts that the length holds whole items

            if (ItemFormatCodeHelper.IsList(Header.ItemFormat))
            {
                // For lists the loop runs once per member, adding the bytes each member used.
                for (int i = 0; i < Header.Length; ++i)
                {
                    body_header_len += ConvertBytesToItem(bytes, read_idx + body_header_len, out T item);
                    Add(item);
                }
            }
            else
            {
                var item_size = ItemFormatCodeHelper.DataTypeSize(Header.ItemFormat);
                // Reads elements until the consumed count reaches the declared length. The
                // end-of-array guard applies only when the format reports a positive fixed size.
                while (body_header_len < Header.Length)
                {
                    if (item_size > 0 && read_idx + body_header_len + item_size > bytes.Length)
                    {
                        log.Error("Item data exceeds the received data.");
                        throw new ArgumentOutOfRangeException(nameof(bytes), "Item data exceeds the received data.");
                    }
                    body_header_len += ConvertBytesToItem(bytes, read_idx + body_header_len, out T item);
                    Add(item);
                }

                // An element size that does not divide the length overshoots it. For example, a
                // length of 5 with 2-byte elements stops at 6 when more data follows.
                if (body_header_len != Header.Length)
                {
                    log.Error("Two Size are Different. Readed != Header.Length");
                    Trace.Assert(false, "Two Size are Different. Readed != Header.Length");
                }
            }

            return header_len + body_header_len;
        }

        /// <summary>
        /// 아이템을 출력형식으로 변환한다.
        /// </summary>
        protected virtual byte[] ConvertItemToBytes(T item)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 입력된 bytes[start_index] 부터 아이템으로의 변환을 수행한다. 변환종료후 읽은 bytes 의 길이를 반환한다.
        /// </summary>
        protected virtual int ConvertBytesToItem(byte[] bytes, int start_index, out T t)
        {
            throw new NotImplementedException();
        }

        protected virtual byte[] ConvertBodyHeaderToBytes()
        {
            return new byte[0];
        }

        protected virtual int ConvertBytesToBodyHeader(byte[] bytes, int start_index)
        {
            return 0;
        }

        /// <summary>
        /// For lists this is the member count. For fixed-size formats it is Length divided by the
        /// element size, so 12 bytes of 4-byte elements gives 3, and 10 bytes gives -1.
        /// </summary>
        protected virtual int EstimateItemCount()
        {
            if (ItemFormatCodeHelper.IsList(Header.ItemFormat))
                return Header.Length;

            var itemSize = ItemFormatCodeHelper.DataTypeSize(Header.ItemFormat);

            if (itemSize <= 0)
                return -1;

            if (Header.Length % itemSize != 0)
            {
                Trace.Assert(false, "Header.Length % ItemSize Is Not Zero(0)");
                return -1;
            }

            return Header.Length / itemSize;
        }


        public int IndexOf(T item) => Items.IndexOf(item);
        public void Insert(int index, T item) => Items.Insert(index, item);
        public void RemoveAt(int index) => Items.RemoveAt(index);

        public T this[int index]
        {
            get => Items[index];
            set => Items[index] = value;
        }

        public void Add(T item) => Items.Add(item);

        public void Clear() => Items.Clear();

        public bool Contains(T item) => Items.Contains(item);

        public void CopyTo(T[] array, int array_index) => Items.CopyTo(array, array_index);

        public int Count => Items.Count;

        public bool IsReadOnly => false;

        public bool Remove(T item) => Items.Remove(item);

        public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => Items.GetEnumerator();

        public object ElementAt(int index) => Items[index];

        /// <summary>
        /// Takes obj as is when it is a T, and converts IConvertible values with
        /// Convert.ChangeType, which throws on text such as "x" for int. Anything else is refused
        /// with false.
        /// </summary>
        public bool AddItem(object obj)
        {
            T val = default(T);
            if (obj is T)
            {
                val = (T)obj;
            }
            else if (obj is IConvertible)
            {
                val = (T)Convert.ChangeType(obj, typeof(T));
            }
            else
            {
                return false;
            }

            if(val != null)
            {
                Items.Add(val);
                return true;
            }

            return false;
        }

        public override string ToString()
        {
            return string.Format("{0}[{1}] : {2}", Header.ItemFormat, Items.Count, string.Join(", ", Items.Select(x => x.ToString()).ToArray()));
        }

        public virtual string ToStringAt(int index)
        {
            var o = Items[index];
            // Binary elements print as two uppercase hex digits; for example, 10 becomes "0A".
            if (Header.ItemFormat == eItemFormatCodes.Binary)
            {
                return Convert.ToByte(o).ToString("X2");
            }
            return o.ToString();
        }
    }


}
