using System;
using Semi.Secs.Utils;

namespace Semi.Secs
{
    /// <summary>
    /// Class HSMSMessage
    /// </summary>
    public class HSMSMessage
    {
        /// <summary>
        /// Byte size of the length field that precedes the header; it matches the four bytes of the
        /// uint m_MessageLength.
        /// </summary>
        public const int SZ_MESSAGE_LENGTH = 4;
        /// <summary>
        /// HSMSMessage Length
        /// </summary>
        protected uint m_MessageLength;
        /// <summary>
        /// HSMSHeader Object
        /// </summary>
        protected HSMSHeader m_Header;
        /// <summary>
        /// Data Buffer Array
        /// </summary>
        protected byte[] m_pdata;

        #region Message Informations

        /// <summary>
        /// Message 생성시간. Response Timeout등의 계산을 위해 사용.
        /// </summary>
        public DateTime CreatedTime { get; set; }
        /// <summary>
        /// Message의 송수신이 완료된 시간. 응답시간을 알기위해 사용됨.
        /// </summary>
        public DateTime SendRecvCompleteTime { get; set; }
        /// <summary>
        /// Message가 수신한 Message인지를 표시함.
        /// </summary>
        public bool IsRecvMessage { get; set; }
        /// <summary>
        /// Message에 대한 Binding 객체.
        /// </summary>
        public object Tag { get; set; }
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public HSMSMessage()
        {
            // MessageLength is never recomputed from Data here, so whoever fills Data must also
            // set this to the encoded size.
            this.m_MessageLength = 0;
            this.m_Header = new HSMSHeader();
            // An empty array rather than null lets Length report 0 at once; the Data setter can
            // still store null, which Length guards against.
            this.m_pdata = new byte[0];
            // Local wall-clock time; GetElapseTime measures from this, so resetting it restarts
            // the timeout count.
            this.CreatedTime = DateTime.Now;
            this.IsRecvMessage = false;
            // MinValue marks that sending or receiving has not completed yet.
            this.SendRecvCompleteTime = DateTime.MinValue;
            this.Tag = null;
        }

        #region Properties

        public uint MessageLength
        {
            get { return m_MessageLength; }
            set { m_MessageLength = value; }
        }

        public HSMSHeader Header
        {
            get { return m_Header; }
            set { m_Header = value; }
        }

        public byte[] Data
        {
            get { return m_pdata; }
            set { m_pdata = value;}
        }

        public int Length
        {
            get
            {
                if (m_pdata != null)
                {
                    return m_pdata.Length;
                }
                // not allocated..
                return 0;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Gets the byte array of HSMSMessage (big-endian).
        /// </summary>
        /// <returns></returns>
        public byte[] GetMessageLength()
        {
            // Most significant byte first, e.g. a length of 10 gives 00 00 00 0A.
            return BigEndianConverter.GetBytes(m_MessageLength);
        }

        /// <summary>
        /// Creates the response message.
        /// </summary>
        /// <returns></returns>
        public HSMSMessage CreateResponseMessage()
        {
            // The response gets a fresh CreatedTime and empty Data; only the header is derived
            // from this request.
            HSMSMessage res_msg = new HSMSMessage();

            // MessageHeader는 Request Message에서 설정해줌. SendMessage에서 자동으로 설정해줌,
            res_msg.Header = this.m_Header.CloneForRes();
            return res_msg;
        }

        /// <summary>
        /// Gets the elapsed time from creating an instance.
        /// </summary>
        /// <returns></returns>
        public double GetElapseTime()
        {
            return DateTime.Now.Subtract(CreatedTime).TotalSeconds;
        }


        public override string ToString()
        {
            var header = this.Header;
            // SystemBytes and Length are grouped by thousands, e.g. 1234567 prints as 1,234,567.
            return string.Format("SSID({0}), B2({1}), B3({2}), P({3}), S({4}), SB({5:#,##0}), Length[{6:#,##0}]",
                header.SessionID, header.Byte2, header.Byte3, header.PType, header.SType, header.SystemBytes,
                this.Length);
        }
        #endregion
    }
}
