namespace Semi.Gem.State
{
    //===============================================================
    //[enum.CommunicationState]
    public enum eCommState
    {
        /// <summary>
        /// Undefined is 0, so an unassigned field or default(eCommState) reads as Undefined.
        /// </summary>
        Undefined,

        /// <summary>
        /// 未啟動通訊功能或是執行 S1F13 時收到對方的 COMMACK != 0
        /// </summary>
        Disabled,

        /// <summary>
        /// 通訊失敗或斷線的狀態
        /// </summary>
        NotCommunicating,

        /// <summary>
        /// Enable 通訊功能後, 設備主機模擬人單方面傳送 S1F13, 等待 CR 的延遲時間
        /// </summary>
        EqpInitConn_WaitDelay,

        /// <summary>
        /// 設備主機模擬人送出 S1F13 等待回應中
        /// </summary>
        EqpInitConn_WaitCRA,

        /// <summary>
        /// 設備主機模擬人等待接收主機 S1F13 中
        /// </summary>
        HostInitConn_WaitCR,

        /// <summary>
        /// 設備主機模擬人與主機之間通訊成功後
        /// </summary>
        Communicating
    }


    //===============================================================
    //[enum.SpoolingState]
    public enum eSpoolingState
    {
        Inactive, Active, Full, Purge, Transmit, NoSpoolOutput, PowerOff, PowerOn
    }


    //===============================================================
    //[enum.ControlState]
    public enum eControlState
    {
        /// <summary>
        /// Numbering starts at 1 and skips 2, so default(eControlState) and a cast from 2 give
        /// values with no named member.
        /// </summary>
        EqiupmentOffline = 1, HostOffline = 3, Local = 4, Remote = 5
    }


    //===============================================================
    //[enum.eDataCollectionMode]
    public enum eDataCollectionMode
    {
        /// <summary>
        /// EventReport is 0 and therefore the default mode.
        /// </summary>
        EventReport, AnnotatedEventReport
    }
}
