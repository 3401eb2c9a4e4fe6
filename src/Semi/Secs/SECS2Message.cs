using log4net;
using Semi.Secs.Items;
using Semi.Secs.Utils;

namespace Semi.Secs
{
    /// <summary>
    /// Class SECS2Message
    /// </summary>
    public class SECS2Message
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SECS2Message));

        /// <summary>
        /// Named values for the wbit argument of the stream/function constructor.
        /// </summary>
        public const bool WAIT_BIT_TRUE = true;
        public const bool WAIT_BIT_FALSE = false;

        protected HSMSHeader m_Header;

        #region Properties

        public IDataItem Secs2Data { get; set; }

        /// <summary>
        /// 객체의 이름을 저장하기 위해 사용함. SML 기반의 SECS2 Parser를 이용하는 경우 메시지에
        /// StreamFunction 별로 정의된 최상위 DataItem만을 설정함.
        /// </summary>
        public string ItemName { get; set; } 

        #endregion

        #region Constructor
        /// <summary>
        /// Class SECS2Message 생성자. 데이터 전혀 없음.
        /// </summary>
        public SECS2Message()
        {
            m_Header = new HSMSHeader();
            Secs2Data = null;
            // Set to empty rather than null, so the logging checks for a name see no name.
            ItemName = "";
        }
        /// <summary>
        /// Class SECS2Message 생성자. Stream, Function을 설정.
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="func"></param>
        /// <param name="wbit"></param>
        public SECS2Message(byte stream, byte func, bool wbit)
            : this()
        {
            SetStreamFunction(stream, func, wbit);
        }

        /// <summary>
        /// Class SECS2Message 생성자. 
        /// </summary>
        /// <param name="req"></param>
        public SECS2Message(HSMSMessage req) {
            // This constructor does not chain to this(), so ItemName stays null and the header
            // comes from req. If decoding fails, the header is kept and only the data is cleared.
            if (!FromHSMSMessage(req))
                Secs2Data = null;
        }
        #endregion

        #region Properties

        /// <summary>
        /// HSMS Header의 SType, PType, S, F가 설정되면 true.
        /// 즉, SECS2 메시지의 기본 요건이 설정되었는지 확인.
        /// </summary>
        public bool IsHeaderInitialized {
            // A message with stream 0 fails the check and is refused by SECS2Lib.PostMessage.
            get { return m_Header.IsSecsMessage && m_Header.SecsStream > 0 && m_Header.SecsFunction >= 0; }
        }

        /// <summary>
        /// HSMS Protocol의 Header 정보.
        /// </summary>
        public HSMSHeader Header
        {
            get { return m_Header; }
            set { m_Header = value; }
        }
        #endregion

        #region Set Header Items

        /// <param name="stream"></param>
        /// <param name="func"></param>
        /// <param name="bWaitBit"></param>
        public void SetStreamFunction(byte stream, byte func, bool bWaitBit)
        {
            m_Header.SecsStream = stream;
            m_Header.SecsFunction = func;
            m_Header.IsWbit = bWaitBit;
        }
        /// <summary>
        /// Property Secs2Stream
        /// </summary>
        public int Secs2Stream
        {
            get { return this.m_Header.SecsStream; }
            set { this.m_Header.SecsStream = value;}
       }
        /// <summary>
        /// Property Secs2Function
        /// </summary>
        public int Secs2Function
        {
            get { return this.m_Header.SecsFunction; }
            set { this.m_Header.SecsFunction = value; }
        }
        /// <summary>
        /// SECS2 데이터를 설정함.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool SetData(IDataItem data)
        {
            Secs2Data = data;
            return true;
        }
        #endregion

        #region Methods

        /// <summary>
        /// SECS2 메시지를 송신하기 위해서 HSMS 메시지로 변환시킴.
        /// </summary>
        /// <returns></returns>
        public virtual HSMSMessage ToHSMSMessage()
        {
            HSMSMessage msg = new HSMSMessage();
            // The HSMS message gets its own header clone. SECS2Lib.PostMessage copies SystemBytes
            // and SessionID back after Post.
            msg.Header = this.m_Header.Clone();

            // With no data, the HSMS message carries only a header.
            if (Secs2Data != null)
            {
                msg.Data = Secs2Data.GetBytes();
            }
            return msg;
        }
        /// <summary>
        /// SECS2 메시지를 수신했을 때, HSMS 메시지로 부터 생성하는 메서드.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public virtual bool FromHSMSMessage(HSMSMessage message)
        {
            // The header is taken from the message before decoding, so it stays set even when
            // decoding fails.
            m_Header = message.Header;
            //OK for S2,3,4,5F0, F1... etc.
            if (message.Length >= 2)
            {
                // When Length is under 2, the body is not decoded and the call still succeeds.
                Secs2Data = DataItemFactory.CreateDataItem(message.Data, 0);
                if (Secs2Data == null)
                    return false;

                int iItemLength = Secs2Data.FromBytes(message.Data, 0);
                // The body must be exactly one top-level item. Trailing or missing bytes return
                // false, with Secs2Data left holding the partial item.
                if (iItemLength != message.Data.Length)
                {
                    log.ErrorFormat("Found invalid data length on converting HSMS[{0}] to SECS2 Data[{1}]",
                        message.Data.Length, iItemLength );
                    return false;
                }
            }
            return true;
        }

        public override string ToString()
        {
            return string.Format("S{0}F{1}", Header.SecsStream, Header.SecsFunction);
        }

        /// <summary>
        /// 오프라인 모드에서 송신할 수 있는 메시지인지?
        /// </summary>
        /// <returns></returns>
        public virtual bool IsAllowedToTransmitForOfflineMode()
        {
            // In offline mode only S1F1, S1F2 and S1F13 to S1F18 may be sent.
            if( this.Secs2Stream ==1 && (Secs2Function == 1 || Secs2Function == 2 || Secs2Function == 13 || Secs2Function == 14 || Secs2Function == 15 || Secs2Function == 16 ||
                Secs2Function == 17 || Secs2Function == 18 ))
            {
                return true;
            }
            return false; 
        }
        /// <summary>
        /// Creates the response message
        /// </summary>
        /// <param name="message"></param>
        /// <returns>created response message</returns>
        public static SECS2Message CreateResponseMessage(SECS2Message message) {
            SECS2Message response = new SECS2Message();
            // The response starts with a header derived from the request and no data.
            response.Header = message.Header.CloneForRes();
            return response;
        }
        /// <summary>
        /// Creates the response message
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public static SECS2Message CreateResponseMessage(HSMSMessage message) {
            SECS2Message response = new SECS2Message();
            response.Header = message.Header.CloneForRes();
            return response;
        }

        #endregion
    }
}
