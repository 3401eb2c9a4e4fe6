/*
 * Flattens a received item tree into one depth-first list in the constructor, then hands the items
 * out one at a time through a shared read index. Callers must read in the same order the tree was
 * built. GetList returns a list's item count, and that list's children follow it directly. Reading
 * past the end, or reading a non-list as a list, throws HostExceptionIllegalDataS9F7.
 */
using System.Collections.Generic;
using Semi.Secs.Data;
using Semi.Secs.Items;

namespace Semi.Secs
{
    /// <summary>
    /// Class CRecvMsg : 수신한 아이템 트리를 순서대로(depth first) 한 번에 하나씩 읽는다.
    /// </summary>
    public class CRecvMsg
    {
        private List<IDataItem> m_listItems = new List<IDataItem>();
        private int m_nReadIndex = 0;

        public CRecvMsg(IDataItem data)
        {
            AddItems(data);
        }

        /// <summary>
        /// Pre-order walk: a list is stored before its children, so L[A, L[B]] becomes L, A, L, B,
        /// which is exactly the order GetList and the Get methods consume.
        /// </summary>
        private void AddItems(IDataItem item)
        {
            m_listItems.Add(item);
            if (item.IsList())
            {
                for (int i = 0; i < item.Count; i++)
                    AddItems(item.SubList(i));
            }
        }

        private IDataItem GetNext()
        {
            if (m_nReadIndex >= m_listItems.Count)
                throw new HostExceptionIllegalDataS9F7("No more item to read.");
            return m_listItems[m_nReadIndex++];
        }

        /// <summary>
        /// 다음 리스트의 아이템 개수.
        /// </summary>
        public int GetList()
        {
            IDataItem item = GetNext();
            if (!item.IsList())
                throw new HostExceptionIllegalDataS9F7("Item is not a list.");
            return item.Count;
        }

        public uint GetU4()
        {
            return GetNext().ElementAt<uint>(0);
        }

        public string GetAscii()
        {
            return GetNext().GetString();
        }
    }
}
