using Semi.Secs.Utils;

namespace Semi.Secs
{
    /// <summary>
    /// Class HSMSHeader : the 10 bytes message header of SEMI E37, big-endian.
    /// SessionID(2), Byte2(W-bit + stream), Byte3(function), PType, SType, SystemBytes(4).
    /// </summary>
    public class HSMSHeader
    {
        #region Properties

        public ushort SessionID { get; set; }
        public byte Byte2 { get; set; }
        public byte Byte3 { get; set; }
        public byte PType { get; set; }
        public byte SType { get; set; }
        public uint SystemBytes { get; set; }

        /// <summary>
        /// T3 검사에서 응답 대기 시간이 초과된 경우 설정됨.
        /// </summary>
        public bool IsReplyTimeout { get; set; }
        /// <summary>
        /// Spool 된 데이터이면 응답을 기다리지 않음.
        /// </summary>
        public bool IsSpoolingData { get; set; }

        /// <summary>
        /// Byte2 의 bit 7.
        /// </summary>
        public bool IsWbit
        {
            get { return (Byte2 & 0x80) != 0; }
            // Only bit 7 changes, and the stream bits are kept.
            set { Byte2 = (byte)(value ? (Byte2 | 0x80) : (Byte2 & 0x7F)); }
        }
        /// <summary>
        /// Byte2 의 bit 0~6.
        /// </summary>
        public int SecsStream
        {
            get { return Byte2 & 0x7F; }
            // The stream is masked to 7 bits and the W-bit is kept. For example, 130 is stored as
            // 2.
            set { Byte2 = (byte)((Byte2 & 0x80) | (value & 0x7F)); }
        }
        public int SecsFunction
        {
            get { return Byte3; }
            // Truncated to one byte. For example, 256 is stored as 0.
            set { Byte3 = (byte)value; }
        }

        /// <summary>
        /// SType 0 : SECS-II data message.
        /// </summary>
        public bool IsSecsMessage
        {
            get { return SType == HSMSLib.STYPE_DATA_MESSAGE; }
        }
        /// <summary>
        /// Reply : data message of even function, Select.rsp, Deselect.rsp, Linktest.rsp, Reject.req.
        /// </summary>
        public bool IsResponseMessage
        {
            get
            {
                // For a data message, an even function is a reply. For example, S1F2 answers S1F1.
                if (IsSecsMessage)
                    return (SecsFunction % 2) == 0;
                return SType == HSMSLib.STYPE_SELECT_RES || SType == HSMSLib.STYPE_DESELECT_RES ||
                    SType == HSMSLib.STYPE_LINKTEST_RES || SType == HSMSLib.STYPE_REJECT_REQ;
            }
        }
        public bool IsRequestMessage
        {
            get { return !IsResponseMessage; }
        }
        /// <summary>
        /// W-bit data primary, Select.req, Deselect.req, Linktest.req.
        /// </summary>
        public bool IsRequiredResponseMessage
        {
            get
            {
                // A data message expects a reply only when it has an odd function and the W-bit
                // set.
                if (IsSecsMessage)
                    return IsRequestMessage && IsWbit;
                return SType == HSMSLib.STYPE_SELECT_REQ || SType == HSMSLib.STYPE_DESELECT_REQ ||
                    SType == HSMSLib.STYPE_LINKTEST_REQ;
            }
        }
        #endregion

        #region Methods

        public HSMSHeader Clone()
        {
            // Shallow copy, which also carries IsReplyTimeout and IsSpoolingData.
            return (HSMSHeader)MemberwiseClone();
        }

        /// <summary>
        /// 응답 메시지의 Header. SessionID, SystemBytes 를 유지하고, data message 이면 같은 stream, function + 1, W-bit 해제.
        /// control message 의 SType, Byte2, Byte3 는 호출하는 곳에서 설정함.
        /// </summary>
        public HSMSHeader CloneForRes()
        {
            // A fresh header: PType 0, W-bit clear and both flags false.
            HSMSHeader res = new HSMSHeader();
            res.SessionID = SessionID;
            res.SType = SType;
            res.SystemBytes = SystemBytes;
            if (IsSecsMessage)
            {
                res.SecsStream = SecsStream;
                // For example, S1F1 gives S1F2. Function 255 wraps to 0 through the byte setter.
                res.SecsFunction = SecsFunction + 1;
            }
            return res;
        }

        public byte[] GetBytes()
        {
            // Layout: bytes 0-1 SessionID, 2 Byte2, 3 Byte3, 4 PType, 5 SType, 6-9 SystemBytes.
            byte[] bytes = new byte[10];
            BigEndianConverter.GetBytes(SessionID).CopyTo(bytes, 0);
            bytes[2] = Byte2;
            bytes[3] = Byte3;
            bytes[4] = PType;
            bytes[5] = SType;
            BigEndianConverter.GetBytes(SystemBytes).CopyTo(bytes, 6);
            return bytes;
        }

        public void Parse(byte[] bytes, int start_index)
        {
            // Reads 10 bytes from start_index, so the array must hold start_index + 10 bytes.
            SessionID = BigEndianConverter.ToUInt16(bytes, start_index);
            Byte2 = bytes[start_index + 2];
            Byte3 = bytes[start_index + 3];
            PType = bytes[start_index + 4];
            SType = bytes[start_index + 5];
            SystemBytes = BigEndianConverter.ToUInt32(bytes, start_index + 6);
        }
        #endregion
    }
}
