namespace Semi.Secs
{
    /// <summary>
    /// Adds SECS2 views of the HSMS messages; the copy constructor carries over IsProcessed and
    /// both HSMS messages from the given args.
    /// </summary>
    public class SECS2MessageEventArgs : HSMSMessageEventArgs
    {
        public SECS2Message Secs2Message { get; set; }
        /// <summary>
        /// 수신 이벤트 핸들러 타 스레드에서 응답시에 응답 SECS2 메시지 저장.
        /// </summary>
        public SECS2Message LinkedSecs2Message { get; set; }
        /// <summary>
        /// Class SECS2MessageEventArgs 기본 생성자.
        /// </summary>
        public SECS2MessageEventArgs()
        {
        }

        /// <summary>
        /// Creates the instance...
        /// </summary>
        /// <param name="hsms"></param>
        public SECS2MessageEventArgs(HSMSMessageEventArgs hsms) {
            //args
            IsProcessed = hsms.IsProcessed;
            //hsms
            Message = hsms.Message;
            LinkedMessage = hsms.LinkedMessage;
            //conv.
            Secs2Message = new SECS2Message( hsms.Message );
            // LinkedMessage is optional; when it is absent, LinkedSecs2Message stays null instead
            // of being converted.
            if (hsms.LinkedMessage != null) {
                LinkedSecs2Message = new SECS2Message(hsms.LinkedMessage);
            }
        }
    }
}
