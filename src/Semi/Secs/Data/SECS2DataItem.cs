namespace Semi.Secs.Data
   
{
    /// <summary>
    /// <para> - 호스트로 부터 SF에 정의되지 않은 장비 ID를 수신했을 때, 그 메시지를 폐기한 후, 호스트에게 통보한다. </para>
    /// </summary>
    public class HostExceptionUnrecognizedDeviceIDS9F1 : System.Exception
    {
        public HostExceptionUnrecognizedDeviceIDS9F1(string strMsg = "") : base (strMsg) {}
    }
    /// <summary>
    /// <para> - 호스트로 부터 SF에 정의되지 않은 스트림을 수신했을 때, 그 메시지를 폐기한 후, 호스트에게 통보한다. </para>
    /// </summary>
    public class HostExceptionUnrecognizedStreamS9F3 : System.Exception
    {
        public HostExceptionUnrecognizedStreamS9F3(string strMsg = "") : base (strMsg) { }
    }
    /// <summary>
    /// <para> - 호스트로 부터 SF에 정의되지 않은 펑션을 수신했을 때, 그 메시지를 폐기한 후, 호스트에게 통보한다. </para>
    /// </summary>
    public class HostExceptionUnrecognizedFunctionS9F5 : System.Exception
    {
        public HostExceptionUnrecognizedFunctionS9F5(string strMsg = "") : base (strMsg) { }
    }
    /// <summary>
    /// <para> - 아이템 포멧이 다르거나, Item Count 가 맞지 않은 경우, 장비는 이 메시지를 호스트에게 통보해야 한다. </para>
    /// </summary>
    public class HostExceptionIllegalDataS9F7 : System.Exception
    {
        public HostExceptionIllegalDataS9F7(string strMsg = "") : base (strMsg) { }
    }
    /// <summary>
    /// <para> - 호스트로의 통신(Communication)Timeout이 발생했을 때, 장비는 이 메시지를 PI로 보고한다. </para>
    /// </summary>
    public class HostExceptionTransationTimeOutS9F9 : System.Exception
    {
        public HostExceptionTransationTimeOutS9F9(string strMsg = ""): base (strMsg)
        {
        }
    }
    /// <summary>
    /// <para> - 호스트로 부터 수신된 데이터 길이가 장비의 설계 사양을 초과한 경우, 그 메시지를 폐기하고 호스트에게 통보한다. </para>
    /// </summary>
    public class HostExceptionDataTooLongS9F11 : System.ApplicationException
    {
        /// <summary>
        /// Unlike the other S9 exceptions, this one derives from ApplicationException, so a catch
        /// for ApplicationException takes only this one.
        /// </summary>
        public HostExceptionDataTooLongS9F11(string strMsg = "" ) : base (strMsg) 
        {
        }
    }

    /// <summary>
    /// Pairs a numeric ID with its display name.
    /// </summary>
    public class SECS2IDNameItem
    {
        public uint ID { get; set; }
        public string Name { get; set; }
        public SECS2IDNameItem()
        {
            // Name starts empty rather than null, and ID stays 0.
            Name = "";
        }

        /// <summary>
        /// The name is stored as passed, so null is kept if given.
        /// </summary>
        public SECS2IDNameItem(uint ceid, string name)
        {
            this.ID = ceid;
            this.Name = name;
        }
    }
}
