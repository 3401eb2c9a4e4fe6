namespace Semi.Secs
{
    public class HSMSMessageEventArgs
    {
        public HSMSMessage Message { get; set; }
        /// <summary>
        /// linked message은 이벤트 핸들러 타 스레드 호출시만 설정됨..
        /// </summary>
        public HSMSMessage LinkedMessage { get; set; }
        /// <summary>
        /// primary message : request or non-response message, including control message.
        /// </summary>
        public HSMSMessage PrimaryMessage
        {
            get
            {
                // Message must be set before this is read. Any header not flagged as a request
                // yields LinkedMessage, which may be null.
                if (this.Message.Header.IsRequestMessage)
                    return this.Message;
                else
                    return this.LinkedMessage;
            }
        }
        public HSMSMessage SecondaryMessage
        {
            get
            {
                // Mirror of PrimaryMessage: a non-response header yields LinkedMessage, possibly
                // null.
                if (this.Message.Header.IsResponseMessage)
                    return this.Message;
                else
                    return this.LinkedMessage;
            }
        }

        /// <summary>
        /// 이벤트 핸들러에서 별도로 처리하지 하는 경우 설정
        /// </summary>
        public bool IsProcessed { get; set; }

        public HSMSMessageEventArgs()
        {
        }
    }
}
