/*
 * Builds a SECS-II message body from calls made in document order. A stack of unfinished lists
 * makes each new item land in the innermost open list. SetList(n) adds an empty list and, when n
 * is above 0, opens it for the next n items; the list is closed once it holds them all. An item
 * added while no list is open is passed to SetData. ResponseMsg starts a reply whose header comes
 * from CloneForRes.
 */
using System.Collections.Generic;
using Semi.Secs.Items;
using Semi.Secs.Utils;

namespace Semi.Secs
{
    /// <summary>
    /// Class CSecs2Message : SECS2 메시지의 데이터를 호출 순서대로 만든다.
    /// SetList(n) 은 다음 n 개의 아이템으로 채워지는 리스트를 연다.
    /// </summary>
    public class CSecs2Message : SECS2Message
    {
        /// <summary>
        /// 아직 채워지지 않은 리스트와 그 아이템 개수.
        /// </summary>
        private Stack<MyTuple<DataList, int>> m_stackOpenList = new Stack<MyTuple<DataList, int>>();

        private CSecs2Message()
        {
        }

        public CSecs2Message(byte stream, byte func, bool wbit)
            : base(stream, func, wbit)
        {
        }

        /// <summary>
        /// Creates the response message
        /// </summary>
        public static CSecs2Message ResponseMsg(SECS2Message message)
        {
            CSecs2Message response = new CSecs2Message();
            response.Header = message.Header.CloneForRes();
            return response;
        }

        public void SetList(int count)
        {
            DataList list = new DataList();
            AddItem(list);
            // A zero-count list is never pushed, so L[0] stays empty and the next item goes to the
            // enclosing list. For example, SetList(2), SetU4, SetList(0), then SetString builds
            // L[U4, L[], A] and then another top-level item.
            if (count > 0)
                m_stackOpenList.Push(new MyTuple<DataList, int>(list, count));
        }

        public void SetU4(uint value)
        {
            AddItem(new DataItemUInt32(value));
        }

        public void SetString(string value)
        {
            AddItem(new DataItemASCII(value));
        }

        public void SetBinary(byte[] value)
        {
            AddItem(new DataItemBinary(value));
        }

        private void AddItem(IDataItem item)
        {
            if (m_stackOpenList.Count == 0)
            {
                SetData(item);
                return;
            }

            MyTuple<DataList, int> open = m_stackOpenList.Peek();
            open.T1.Add(item);
            if (open.T1.Count == open.T2)
                m_stackOpenList.Pop();
        }
    }
}
