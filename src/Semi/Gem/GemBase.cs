/*
 * Implements the equipment (or host) side of the GEM layer on top of the HSMS and SECS-II
 * libraries. The constructor registers the built-in constants, status variables and events, and
 * subscribes to link-state changes and received messages. OnSecs2MessageReceived screens each
 * message for session ID, size, communication state and control state, then hands it to a
 * per-stream handler; handlers reply themselves, call an overridable hook, or throw a typed
 * exception that the dispatcher turns into an S9 reply. A patrol thread started by RunStateLoop
 * drives the S1F13 handshake, and every outgoing message passes PostMessage's state checks.
 * Constants, report definitions and event links are loaded from and saved to m_gemDB; reports must
 * be loaded before event links.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using Semi.Gem.Config;
using Semi.Gem.Dictionary;
using Semi.Gem.Item;
using Semi.Gem.State;
using Semi.Secs;
using Semi.Secs.Data;
using Semi.Secs.Items;
using Semi.Secs.Utils;
using log4net;

namespace Semi.Gem
{
    /// <summary>
    /// this class define gem specific objects, events, messages
    /// user have to serialize or deserialize this class, for setting 
    /// user have to inherit this class, to append user method   
    /// </summary>
    public class GemBase
    {
        /// <summary>
        /// gem communication system
        /// </summary>
        public Semi.Secs.HSMSLib m_hsmsLib { get; protected set; }
        /// <summary>
        /// Bound to m_hsmsLib in the constructor. PostMessage sends through it without waiting, and
        /// the Query* methods use it to wait for a reply.
        /// </summary>
        public Semi.Secs.SECS2Lib m_secs2Lib { get; protected set; }

        /// <summary>        
        /// vids of material_name, basi_model_name and code_info.. 
        /// m_commonDictionary..
        /// </summary> 
        public List<GemVar> m_listGemVID { get; protected set; }
        /// <summary>
        /// equipment constants..  
        /// eqp_const_name, const_data_type, max_value, min_value, def_value, unit.. 
        /// </summary>
        public List<IGemConstant> m_listGemECID { get; protected set; }        
        /// <summary>
        /// events defined in equipment 
        /// event_num, event_description
        /// </summary>
        public List<GemEvent> m_listGemCEID { get; protected set; }
        /// <summary>
        /// reports defined in equipment
        /// report_id, vids
        /// </summary>
        public List<GemReport> m_listGemReports { get; protected set; }
        /// <summary>
        /// alarms defined in equipment 
        /// alarm_num, alarm_text
        /// </summary>
        public List<GemAlarm> m_listGemAlarms { get; protected set; }

        /// <summary>
        /// Built with a reference to this object. Its MDLN and SOFTREV items form the body of the
        /// S1F2 reply, the S1F13 request and the S1F14 reply when this side is the equipment.
        /// </summary>
        public CommonDictionary m_commonDict { get; protected set; }
        public ItemDefaultType m_defaultType { get; protected set; }

        /// <summary>
        /// Used as a one-at-a-time gate by EventReport. It is created signalled, so the first
        /// WaitOne passes at once and each Set lets exactly one waiting caller through.
        /// </summary>
        protected System.Threading.AutoResetEvent EventReportLock { get; set; }

        /// <summary>
        /// indication equipment communication terminal type ex) Host or Equipment
        /// NOTE : it must be set before calling open.
        /// </summary>
        public eGemTerminalType m_enumTerminalType { get; set; }        
        /// <summary>
        /// to use host initiated connect
        /// </summary>
        public bool m_bUseHostInitiatedConnect { get; set; }
        /// <summary>
        /// store the positng terminal message for 
        /// the trouble shooting
        /// </summary>
        public Queue<TerminalMessage> m_queueTerminalMsgHistory { get; protected set; }

        /// <summary>
        /// Sleep time in milliseconds between passes of the patrol loop. RunStateLoop sets it to
        /// 150, so a value assigned before that call is overwritten.
        /// </summary>
        public int m_CheckStatePeriod { get; set; }

        /// <summary>
        /// Backing store for constants, report definitions and event links. The load and save
        /// methods that touch report or event links lock on this object.
        /// </summary>
        public GemDatabase m_gemDB { get; set; }

        /// <summary>
        /// The class writes through this log4net logger directly. This is separate from the virtual
        /// LogNormal, LogError and similar hooks, which do nothing until a subclass overrides them.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(GemBase));

        #region GEM ITEMS
        /// <summary>
        /// ECID 101 ~ ...
        /// </summary>
        public Semi.Gem.Item.GemConstant<string> m_ecidEqpName { get; protected set; }
        /// <summary>
        /// ECID 102. Nothing in this class copies it into the HSMS session ID; SetConnectionInfo,
        /// SetPassiveMode and SetActiveMode set that value directly.
        /// </summary>
        public Semi.Gem.Item.GemConstant<UInt16> m_ecidSessionID { get; protected set; }
        /// <summary>
        /// ECID 103. Whenever its value changes, OnLinkTestIntervalChanged copies it into
        /// HSMSLib.LinkTestPeriod.
        /// </summary>
        public Semi.Gem.Item.GemConstant<UInt32> m_ecidHsmsLinkTestInterval { get; protected set; }
        /// <summary>
        /// ECID 104, in seconds. The patrol loop uses it twice: as the wait for an S1F14 reply, and
        /// as the pause before a new S1F13 after that wait runs out.
        /// </summary>
        public Semi.Gem.Item.GemConstant<UInt32> m_ecidEstablishCommunicationTimeout { get; protected set; }
        /// <summary>
        /// ECID 105. Selects how S2F17 replies are formatted and how S2F18 and S2F31 text is
        /// parsed: 0 is the 12-character form, 1 the 16-character form, 2 the form with a UTC
        /// offset.
        /// </summary>
        public Semi.Gem.Item.GemConstant<UInt32> m_ecidTimeFormat { get; protected set; }
        /// <summary>
        /// Time period until sending next inqurying message throught T3..
        /// </summary>
        public Semi.Gem.Item.GemConstant<UInt32> m_ecidT3Timeout { get; protected set; }
        /// <summary>
        /// Time period until sending next inquiring message..
        /// </summary>
        public Semi.Gem.Item.GemConstant<UInt32> m_ecidT5Timeout { get; protected set; }
        /// <summary>
        /// Time period until sending next inquiring message for controling session..
        /// </summary>
        public Semi.Gem.Item.GemConstant<UInt32> m_ecidT6Timeout { get; protected set; }
        /// <summary>
        /// Time period until sending next inquiring message.. abount timeout of connect.. 
        /// </summary>
        public Semi.Gem.Item.GemConstant<UInt32> m_ecidT7Timeout { get; protected set; }
        /// <summary>
        /// Time period until sending next inquiring message for receinving continued messages..
        /// </summary>
        public Semi.Gem.Item.GemConstant<UInt32> m_ecidT8Timeout { get; protected set; }

        /// <summary>
        /// ECID 111. ReportS6F1TraceData passes it as the reply-expected flag of each S6F1 it
        /// builds.
        /// </summary>
        public Semi.Gem.Item.GemConstant<bool> m_ecidUseS6F1Reply { get; protected set; }

        /// <summary>
        /// SVID 200 ~ 299
        /// </summary>
        public Semi.Gem.Item.GemSVar<Semi.Gem.State.eCommState> svidCommState { get; protected set; }
        /// <summary>
        /// SVID 201. Its change handler copies the old value into SVID 202. Both the receive path
        /// and PostMessage block most traffic while it is EqiupmentOffline or HostOffline.
        /// </summary>
        public Semi.Gem.Item.GemSVar<Semi.Gem.State.eControlState> svidControlState { get; protected set; }
        /// <summary>
        /// SVID 202. Only ControlState_ValueChanged writes it, so it always holds the value SVID
        /// 201 had just before its latest change.
        /// </summary>
        public Semi.Gem.Item.GemSVar<Semi.Gem.State.eControlState> svidPreviousControlState { get; protected set; }

        /// <summary>
        /// default supported event.. 
        /// </summary>
        public Semi.Gem.Item.GemEvent ControlStateOffLine { get; protected set; }
        /// <summary>
        /// CEIDs 1001 to 1003 are registered in RegisterCEID. Of these three events, only
        /// ControlStateOffLine gets special treatment: PostMessage lets an S6F11 or S6F13 carrying
        /// its CEID through while offline.
        /// </summary>
        public Semi.Gem.Item.GemEvent ControlStateLocal { get; protected set; }
        public Semi.Gem.Item.GemEvent ControlStateRemote { get; protected set; }
        #endregion

        /// <summary>
        /// Trace jobs currently running. OnS2F23, AddTrace and OnPeriod all lock on this list
        /// before reading or changing it.
        /// </summary>
        private List<CTraceData> m_listTrace = new List<CTraceData>();
        /// <summary>
        /// Time the current pause between S1F13 attempts began. The patrol loop checks it in the
        /// EqpInitConn_WaitDelay state.
        /// </summary>
        private System.DateTime RecentTimeCommDelayBegin = System.DateTime.MinValue;
        /// <summary>
        /// Time the latest S1F13 was sent. The patrol loop compares it with the
        /// establish-communication timeout in the EqpInitConn_WaitCRA state.
        /// </summary>
        private System.DateTime RecentTimeWaitTimeBegin = System.DateTime.MinValue;

        /// <summary>
        /// GEM initialization..         
        /// </summary>
        public GemBase()
        {
            // These defaults make this side an equipment that starts the S1F13 handshake itself.
            // Both values are read later by the patrol loop and by the message handlers, so they
            // must be changed before Open.
            m_bUseHostInitiatedConnect = false; // user must set it..
            m_enumTerminalType = eGemTerminalType.Equipment; // user must set it.. 

            // Created in the signalled state, so the first EventReport does not block.
            EventReportLock = new AutoResetEvent(true);

            // Only creates the store. The registered lists are filled from it when the Load*
            // methods are called.
            m_gemDB = new GemDatabase(); // create and load..            

            m_hsmsLib = new HSMSLib();
            m_secs2Lib = new SECS2Lib();
            // Links the SECS-II layer to the HSMS transport before any handler is subscribed, so
            // that messages and sends both go through the same link.
            m_secs2Lib.SetHSMSLib(m_hsmsLib);
            
            // init for item vector
            m_listGemVID = new List<GemVar>();
            m_listGemECID = new List<IGemConstant>();
            m_listGemCEID = new List<GemEvent>();            
            m_listGemReports = new List<GemReport>();
            m_listGemAlarms = new List<GemAlarm>();
            m_queueTerminalMsgHistory = new Queue<TerminalMessage>();

            m_commonDict = new CommonDictionary(this);
            m_defaultType = new ItemDefaultType();

            // A move from not connected to connected resets the communication state, which makes
            // the patrol loop start the handshake again.
            m_hsmsLib.ConnectionStateChanged += OnHsmsConnectionStateChanged;
            // Every received SECS-II message enters the class through OnSecs2MessageReceived.
            m_secs2Lib.SECS2MessageReceived += OnSecs2MessageReceived;

            // The built-in items are registered first. The three lists are then sorted using the
            // comparison the item classes define. Lookups elsewhere search by ID, so the order
            // only shows in "all items" replies, which follow list order.
            RegisterECID();
            RegisterSVID();
            RegisterCEID();

            m_listGemECID.Sort();
            m_listGemVID.Sort();
            m_listGemCEID.Sort();
        }

        /// <summary>
        /// Creates ECIDs 101 to 111 and subscribes handlers so that edits to the link test interval
        /// and the T3 to T8 timeouts are pushed into HSMSLib. It then adds all eleven constants to
        /// m_listGemECID.
        /// </summary>
        private void RegisterECID()
        {
            m_ecidEqpName = new GemConstant<string>(101, "EqpName", "AP-MR-01", "AP-MR-01", "AP-MR-01", "AP-MR-01", "", true);
            m_ecidSessionID = new GemConstant<UInt16>(102, "SessionID", 0, 0, ushort.MaxValue, 0, "", true);
            m_ecidHsmsLinkTestInterval = new GemConstant<UInt32>(103, "HSMSLinkTestInterval", 120, 10, 86400, 120, "sec", true);
            m_ecidEstablishCommunicationTimeout = new GemConstant<UInt32>(104, "EstablishCommunicationTimeout", 10, 2, 120, 10, "sec", true);
            m_ecidTimeFormat = new GemConstant<UInt32>(105, "TimeFormat", 1, 0, 1, 1, "", true);
            m_ecidT3Timeout = new GemConstant<UInt32>(106, "T3Timeout", 45, 1, 120, 45, "sec", true);
            m_ecidT5Timeout = new GemConstant<UInt32>(107, "T5Timeout", 10, 1, 240, 10, "sec", true);
            m_ecidT6Timeout = new GemConstant<UInt32>(108, "T6Timeout", 5, 1, 240, 5, "sec", true);
            m_ecidT7Timeout = new GemConstant<UInt32>(109, "T7Timeout", 10, 1, 240, 10, "sec", true);
            m_ecidT8Timeout = new GemConstant<UInt32>(110, "T8Timeout", 5, 1, 240, 5, "sec", true);
            m_ecidUseS6F1Reply = new GemConstant<bool>(111, "UseS6F1Reply", false, false, true, false, "", true);

            // The link test interval uses the untyped ValueObjectChanged event. The five timeouts
            // below use the typed ValueChanged event and share one handler.
            m_ecidHsmsLinkTestInterval.GetValue().ValueObjectChanged += OnLinkTestIntervalChanged;
            // All five timeouts share OnHsmsTimeoutValueChanged. That handler recopies all five,
            // so changing any one of them refreshes every HSMS timer.
            m_ecidT3Timeout.Data.ValueChanged += OnHsmsTimeoutValueChanged;
            m_ecidT5Timeout.Data.ValueChanged += OnHsmsTimeoutValueChanged;
            m_ecidT6Timeout.Data.ValueChanged += OnHsmsTimeoutValueChanged;
            m_ecidT7Timeout.Data.ValueChanged += OnHsmsTimeoutValueChanged;
            m_ecidT8Timeout.Data.ValueChanged += OnHsmsTimeoutValueChanged;

            m_listGemECID.Add(m_ecidEqpName);
            m_listGemECID.Add(m_ecidSessionID);
            m_listGemECID.Add(m_ecidHsmsLinkTestInterval);
            m_listGemECID.Add(m_ecidEstablishCommunicationTimeout);
            m_listGemECID.Add(m_ecidTimeFormat);
            m_listGemECID.Add(m_ecidT3Timeout);
            m_listGemECID.Add(m_ecidT5Timeout);
            m_listGemECID.Add(m_ecidT6Timeout);
            m_listGemECID.Add(m_ecidT7Timeout);
            m_listGemECID.Add(m_ecidT8Timeout);
            m_listGemECID.Add(m_ecidUseS6F1Reply);
        }

        private void RegisterSVID()
        {
            // Communication starts in NotCommunicating and control in HostOffline. Until an
            // S1F13/S1F14 exchange succeeds, PostMessage only sends S1F13, S1F14 and stream 9
            // messages.
            svidCommState = new GemSVar<eCommState>(200, "CommState", eCommState.NotCommunicating);
            svidControlState = new GemSVar<eControlState>(201, "ControlState", eControlState.HostOffline);
            svidPreviousControlState = new GemSVar<eControlState>(202, "PreviousControlState", eControlState.HostOffline);

            // Only the current control state has a change handler. The previous-state SVID is
            // written through it and is never set directly.
            svidControlState.Data.ValueChanged += ControlState_ValueChanged;

            // These are added in a different order from their IDs (201, 202, 200). The Sort in the
            // constructor reorders them afterwards.
            m_listGemVID.Add(svidControlState);
            m_listGemVID.Add(svidPreviousControlState);
            m_listGemVID.Add(svidCommState);
        }

        private void RegisterCEID()
        {
            // Each event receives this object as its owner.
            ControlStateOffLine = new GemEvent(this, 1001, "ControlStateOffLine", true);
            ControlStateLocal = new GemEvent(this, 1002, "ControlStateLocal", true);
            ControlStateRemote = new GemEvent(this, 1003, "ControlStateRemote", true);

            m_listGemCEID.Add(ControlStateOffLine);
            m_listGemCEID.Add(ControlStateLocal);
            m_listGemCEID.Add(ControlStateRemote);
        }

        /// <summary>
        /// to check the communication state and control state.. 
        /// </summary>
        public void RunStateLoop()
        {
            // Each call creates and starts a new thread running RunCheckStateLoop. Two calls
            // therefore give two threads driving the same communication state.
            m_CheckStatePeriod = 150;  // 150ms.. this must be less than T7 value..             
            m_PatrolThread = new Thread(RunCheckStateLoop);
            // A background thread does not keep the process alive, which matters because
            // RunCheckStateLoop never returns.
            m_PatrolThread.IsBackground = true;
            m_PatrolThread.Name = "GEM.Patrol";
            m_PatrolThread.Start();
        }

        #region < Gem Event >
        public event Action TimeSetReceived;
        /// <summary>
        /// Raised after an S2F18 or S2F31 time string has been applied to the local clock.
        /// </summary>
        protected void OnTimeSetReceived()
        {
            if (TimeSetReceived != null)
            {
                TimeSetReceived();
            }
        }
        public event Action<Item.TerminalMessage> TerminalMessageReceived;
        /// <summary>
        /// Appends to the history before notifying subscribers, and keeps at most 1000 entries by
        /// dropping the oldest. For example, the 1001st message causes the first one to be
        /// dequeued.
        /// </summary>
        protected virtual void OnTerminalMessageReceived(TerminalMessage term_message)
        {
            // add the teminal message into the queue..
            m_queueTerminalMsgHistory.Enqueue(term_message);
            while (m_queueTerminalMsgHistory.Count > 1000)
                m_queueTerminalMsgHistory.Dequeue();

            if (TerminalMessageReceived != null)
            {
                TerminalMessageReceived(term_message);
            }
        }
        public event Action<GemBase, Semi.Gem.Item.GemEvent> BeforeEventReport;
        /// <summary>
        /// EventReportSend raises this before reading any report variable, so a subscriber can
        /// update values and have them included in the S6F11.
        /// </summary>
        protected void OnBeforeEventReport(Semi.Gem.Item.GemEvent evt)
        {
            if (BeforeEventReport != null)
            {
                BeforeEventReport(this, evt);
            }
        }
        #endregion

        #region Secs Message Receive Event..
        /// <summary>
        /// Overridable hooks with empty bodies. ReceiveS1F2 gets the incoming message.
        /// ReceiveS1F15, ReceiveS1F17, S2F41, S2F49, S3F41, S14F9, S16F15, S16F19 and S16F21 are
        /// handed the reply built by CreateResponseMessage; since the base sends nothing for these,
        /// the peer gets no acknowledgement unless an override posts it.
        /// </summary>
        protected virtual void ReceiveS1F2(Semi.Secs.SECS2Message secs2Msg)
        {
        }
        protected virtual void ReceiveS1F15(Semi.Secs.SECS2Message secs2Msg)
        {
        }
        protected virtual void ReceiveS1F17(Semi.Secs.SECS2Message secs2Msg)
        {
        }
        /// <summary>
        /// These two hooks take the full event arguments rather than a message.
        /// </summary>
        protected virtual void ReceiveS5F3(Semi.Secs.SECS2MessageEventArgs args)
        {
        }
        protected virtual void ReceiveS5F5(Semi.Secs.SECS2MessageEventArgs args)
        {
        }
        protected virtual void ReceiveS5F7(Semi.Secs.SECS2Message secs2Msg)
        {
        }
        /// <summary>
        /// The argument object holds the command name and parameter list parsed by
        /// OnStream02Received.
        /// </summary>
        protected virtual void ReceiveS2F41(Semi.Secs.SECS2Message secs2Msg, RemoteCommandArgs arg)
        {
        }
        protected virtual void ReceiveS2F49(Semi.Secs.SECS2Message secs2Msg, RemoteCommandArgs arg)
        {
        }
        protected virtual void ReceiveS3F41(SECS2Message secs2Msg, CarrierActionArgs arg)
        {
        }
        protected virtual void ReceiveS14F9(SECS2Message secs2Msg, CreateObjectArgs arg)
        {
        }
        protected virtual void ReceiveS16F15(SECS2Message secs2Msg, PRJobMultiCreateArgs arg)
        {
        }
        protected virtual void ReceiveS16F19(Semi.Secs.SECS2Message secs2Msg)
        {
        }
        protected virtual void ReceiveS16F21(Semi.Secs.SECS2Message secs2Msg)
        {
        }
        #endregion

        #region < Virtual User Interface > 
        /// <summary>
        /// Logging hooks with empty bodies. The dispatcher and handlers call them alongside the
        /// class's own log4net output, so an override can show the same events in an application
        /// UI.
        /// </summary>
        public virtual void LogNormal(string strLog)
        {
        }
        public virtual void LogNormal(string strCJobID, string strPJobID, string strCarrierID, string strLog)
        {
        }
        public virtual void LogError(string strLog, uint nErrorCode = 0, bool bWarning = false)
        {
        }
        public virtual void LogWarning(string strLog)
        {
        }
        public virtual void LogDebug(string strLog)
        {
        }
        /// <summary>
        /// Indicator hooks: PostMessage calls CommLightSend or CommLightError depending on the send
        /// result, and the dispatcher calls CommLightRecv before routing a message to a stream
        /// handler.
        /// </summary>
        public virtual void CommLightSend()
        {
        }
        public virtual void CommLightRecv()
        {
        }
        public virtual void CommLightError()
        {
        }
        #endregion

        /// <summary>
        /// to store previous control state in svid..
        /// </summary>
        /// <param name="item"></param>
        /// <param name="prev"></param>
        /// <param name="next"></param>
        void ControlState_ValueChanged(Semi.Gem.Item.ItemBase<eControlState> item, eControlState prev, eControlState next)
        {
            // Fired by the ValueChanged event of SVID 201. For example, a change from HostOffline
            // to Remote leaves SVID 202 holding HostOffline.
            svidPreviousControlState.Data.Value = prev;
        }
        void OnHsmsConnectionStateChanged(int prev_state, int next_state)
        {
            // Only reacts to a move from NOT_CONNECTED into either connected state. Setting
            // NotCommunicating makes the next patrol pass start the handshake again; other
            // transitions do not change the communication state.
            if (prev_state == HSMSLib.NOT_CONNECTED && (next_state == HSMSLib.CONNECTED_NOT_SELECTED || next_state == HSMSLib.CONNECTED_SELECTED))
            {
                svidCommState.Data.Value = eCommState.NotCommunicating;
            }
        }
        /// <summary>
        /// Ignores which timeout changed and copies all five constants into HSMSLib, casting each
        /// from uint to int.
        /// </summary>
        void OnHsmsTimeoutValueChanged(Semi.Gem.Item.ItemBase<uint> item, uint prev, uint next)
        {
            // update timeout value..
            m_hsmsLib.T3 = (int)m_ecidT3Timeout.Data.Value;
            m_hsmsLib.T5 = (int)m_ecidT5Timeout.Data.Value;
            m_hsmsLib.T6 = (int)m_ecidT6Timeout.Data.Value;
            m_hsmsLib.T7 = (int)m_ecidT7Timeout.Data.Value;
            m_hsmsLib.T8 = (int)m_ecidT8Timeout.Data.Value;
        }

        /// <summary>
        /// Set connection informatin.. 
        /// </summary>
        /// <param name="address"></param>
        /// <param name="port"></param>
        /// <param name="active_mode"></param>
        /// <param name="session_id"></param>
        /// <param name="link_test_period"></param>
        public void SetConnectionInfo(string address, int port, bool active_mode, ushort session_id, int link_test_period)
        {
            // Copies the values straight into HSMSLib. The matching ECIDs are not updated, so a
            // later change to the link test interval ECID replaces the period set here.
            m_hsmsLib.ConnAddr = address;
            m_hsmsLib.ConnPort = port;
            m_hsmsLib.IsActiveMode = active_mode;
            m_hsmsLib.SessionID = session_id;
            m_hsmsLib.LinkTestPeriod = link_test_period;
        }
        /// <summary>
        /// Leaves ConnAddr as it was. In passive mode only the port, session ID and link test
        /// period are set.
        /// </summary>
        public void SetPassiveMode(int port, ushort session_id, int link_test_period)
        {
            m_hsmsLib.ConnPort = port;
            m_hsmsLib.IsActiveMode = false;
            m_hsmsLib.SessionID = session_id;
            m_hsmsLib.LinkTestPeriod = link_test_period;
        }
        /// <summary>
        /// Same as SetConnectionInfo, with active mode fixed to true.
        /// </summary>
        public void SetActiveMode(string address, int port, ushort session_id, int link_test_period)
        {
            m_hsmsLib.ConnAddr = address;
            m_hsmsLib.ConnPort = port;
            m_hsmsLib.IsActiveMode = true;
            m_hsmsLib.SessionID = session_id;
            m_hsmsLib.LinkTestPeriod = link_test_period;
        }

        /// <summary>
        /// open hsms gem.. 
        /// </summary>
        /// <returns></returns>
        public virtual bool Open()
        {
            // Only opens the HSMS link. The handshake needs RunStateLoop running, and it only
            // moves once the link reports a selected connection.
            return m_hsmsLib.Open();
        }
        /// <summary>
        /// close hsms gem.. 
        /// </summary>
        public virtual bool Close()
        {
            return m_hsmsLib.Close();
        }

        /// <summary>
        /// Incoming messages pass through four checks in this order, each of which can end
        /// processing: session ID, body size, communication state, then control state for primary
        /// messages. Only a message that passes all four reaches a stream handler inside the try
        /// block, where typed exceptions are turned into S9 error replies.
        /// </summary>
        void OnSecs2MessageReceived(SECS2MessageEventArgs args)
        {
            // the ctrl header of hsms is include the remote id..
            // In the case of all messages but other.. S9Fx.

            if (args.Secs2Message.Header.SessionID != m_hsmsLib.SessionID)
            {
                // A session ID that differs from the HSMS one is answered with S9F1, carrying the
                // received header bytes as binary. The message itself is not processed.
                LogWarning(string.Format("Reply S9F1.. mismatched DeviceID SCS DeviceID[{0}] Host DeviceID[{1}]",
                    m_hsmsLib.SessionID, args.Secs2Message.Header.SessionID));
                SECS2Message res = new SECS2Message(9, 1, false);
                res.SetData(new DataItemBinary(args.Secs2Message.Header.GetBytes()));
                PostMessage(res);
                return;
            }

            // Data can be null for a message without a body. In that case the size check is
            // skipped.
            IDataItem data = args.Secs2Message.Secs2Data;
            if (data != null)
            {
                byte[] buffer = data.GetBytes();
                if (buffer != null)
                {
                    // A body longer than 1,000,000 bytes is answered with S9F11 and dropped. This
                    // happens before any state check.
                    if (buffer.Length > 1000000)
                    {
                        SECS2Message res = new SECS2Message(9, 11, false);
                        res.SetData(new DataItemBinary(args.Secs2Message.Header.GetBytes()));
                        PostMessage(res);
                        return;
                    }
                }
            }

            // While not communicating, a Disabled state drops every message silently. S1F13 and
            // S1F14 pass through to the handlers. Any other message is dropped without a reply; if
            // the patrol loop is in its delay between S1F13 attempts, the message also triggers an
            // immediate S1F13 and restarts the reply wait.
            if (svidCommState.Data.Value != Semi.Gem.State.eCommState.Communicating)
            {
                if (svidCommState.Data.Value == eCommState.Disabled)
                    return;

                Semi.Secs.SECS2Message msg = args.Secs2Message;
                if (msg.Secs2Stream == 1 && (msg.Secs2Function == 13 || msg.Secs2Function == 14))
                {
                    // passed..
                }
                else
                {
                    if (svidCommState.Data.Value == Semi.Gem.State.eCommState.EqpInitConn_WaitDelay)
                    {
                        SendEstablishCommunicationRequest();
                        RecentTimeWaitTimeBegin = System.DateTime.Now;
                        svidCommState.Data.Value = Semi.Gem.State.eCommState.EqpInitConn_WaitCRA;
                    }
                    return;
                }
            }

            // The control-state check applies only to primary messages, so replies to this side's
            // own requests still get through while offline.
            if (args.Secs2Message.Header.IsRequestMessage)
            {
                if (svidControlState.Data.Value == eControlState.EqiupmentOffline ||
                    svidControlState.Data.Value == eControlState.HostOffline)
                {
                    SECS2Message msg = args.Secs2Message;
                    // When the message type is not allowed offline, a reply is sent only if the
                    // reply-expected bit is set. That reply is function 0 of the same stream with
                    // the request's system bytes, which aborts the transaction instead of
                    // answering it.
                    if (msg.IsAllowedToTransmitForOfflineMode() == false)
                    {
                        log.WarnFormat("Not Allowed to receive this message in the Offline Control State.");
                        if (msg.Header.IsRequiredResponseMessage)
                        {
                            SECS2Message res = new SECS2Message((byte)msg.Secs2Stream, 0, false);
                            res.Header.SystemBytes = msg.Header.SystemBytes;
                            PostMessage(res);
                        }
                        return;
                    }
                }
            }

            // Stream handlers report problems by throwing typed exceptions, and each catch below
            // sends the matching S9 message carrying the offending header. S9F3 is for an unknown
            // stream, S9F5 an unknown function, S9F7 illegal data and S9F11 data too long.
            try
            {
                CommLightRecv();

                switch (args.Secs2Message.Secs2Stream)
                {
                    case 1:
                        OnStream01Received(args);
                        break;
                    case 2:
                        OnStream02Received(args);
                        break;
                    case 3:
                        OnStream03Received(args);
                        break;
                    case 5:
                        OnStream05Received(args);
                        break;
                    case 6:
                        OnStream06Received(args);
                        break;
                    // Stream 9 messages from the peer are accepted and ignored, with no reply and
                    // no exception.
                    case 9:
                        break;
                    case 10:
                        OnStream10Received(args);
                        break;
                    case 14:
                        OnStream14Received(args);
                        break;
                    case 16:
                        OnStream16Received(args);
                        break;
                    // Any stream without a case, for example 7, reaches this throw and is answered
                    // with S9F3 by the first catch.
                    default:
                        throw new HostExceptionUnrecognizedStreamS9F3(string.Format("Reply S9F3.. Unrecognzied Stream[{0}]", args.Secs2Message.Secs2Stream));
                }
            }
            catch (HostExceptionUnrecognizedStreamS9F3 stream_err)
            {
                // S9F3..
                Semi.Secs.SECS2Message rep_msg = new SECS2Message(9, 3, false);
                rep_msg.SetData(new DataItemBinary(args.Secs2Message.Header.GetBytes()));
                PostMessage(rep_msg);
                LogWarning(stream_err.Message);
            }
            catch (HostExceptionUnrecognizedFunctionS9F5 function_err)
            {
                // S9F5..
                Semi.Secs.SECS2Message rep_msg = new SECS2Message(9, 5, false);
                rep_msg.SetData(new DataItemBinary(args.Secs2Message.Header.GetBytes()));
                PostMessage(rep_msg);
                LogWarning(function_err.Message);
            }
            catch (HostExceptionIllegalDataS9F7 data_err)
            {
                log.Warn(data_err.Message, data_err);
                // S9F7..
                Semi.Secs.SECS2Message rep_msg = new SECS2Message(9, 7, false);
                rep_msg.SetData(new DataItemBinary(args.Secs2Message.Header.GetBytes()));
                PostMessage(rep_msg);
            }
            catch (HostExceptionDataTooLongS9F11 length_err)
            {
                log.Warn(length_err.Message, length_err);
                Semi.Secs.SECS2Message rep_msg = new SECS2Message(9, 11, false);
                rep_msg.SetData(new DataItemBinary(args.Secs2Message.Header.GetBytes()));
                PostMessage(rep_msg);
            }
            catch (Exception err)
            {
                log.Error(err.Message, err);
                Semi.Secs.SECS2Message rep_msg = new SECS2Message(9, 7, false);
                rep_msg.SetData(new DataItemBinary(args.Secs2Message.Header.GetBytes()));
                PostMessage(rep_msg);
            }
        }
        /// <summary>
        /// Handles stream 1. The reply is prepared first with the request's header details; each
        /// case fills it and posts it, passes it to a hook, or throws for the dispatcher to answer
        /// with an S9 message.
        /// </summary>
        protected virtual void OnStream01Received(SECS2MessageEventArgs args)
        {
            SECS2Message secs_msg = args.Secs2Message;
            IDataItem recv_data = secs_msg.Secs2Data;

            SECS2Message rep_msg = SECS2Message.CreateResponseMessage(args.Secs2Message);
            switch (secs_msg.Secs2Function)
            {
                case 1:
                    {
                        // <S1F1.. are you there..
                        if (m_enumTerminalType == eGemTerminalType.Equipment)
                        {
                            // For an equipment terminal, S1F2 carries MDLN and SOFTREV. A host
                            // terminal sends an empty list. Any other terminal type posts the
                            // reply without setting data.
                            rep_msg.SetData(new DataList
                            {
                                m_commonDict.MDLN.Data.Convert(),
                                m_commonDict.SOFTREV.Data.Convert(),
                            });
                        }
                        else if (m_enumTerminalType == eGemTerminalType.Host)
                        {
                            rep_msg.SetData(new DataList()); // empty..
                        }
                        PostMessage(rep_msg);

                    }
                    break;
                case 2:
                    {
                        // <S1F2.. On Line Data sent from host.. 
                        ReceiveS1F2(secs_msg);
                    }
                    break;
                // S1F3 status request. Each list element with exactly one value becomes a
                // requested ID, and other elements are skipped. GetVidData keeps request order and
                // marks unknown or non-status IDs with null. An empty request returns every SVID.
                case 3:
                    {

                        //<S1F3 Selected Equipment Status Request (SSR) S1,F3 Ë=Ë
                        if (recv_data.IsList())
                        {
                            DataList data_list = recv_data as DataList;
                            List<uint> vids = new List<uint>();
                            foreach (IDataItem item in data_list)
                            {
                                if (item.Count == 1)
                                    vids.Add(IDataItemHelper.ElementAt<uint>(item, 0));
                            }
                            // Example: a request for [200, 999] gives two entries, the CommState
                            // value and then an empty list for 999. An empty request gives SVIDs
                            // 200, 201 and 202 in list order.
                            List<MyTuple<uint, GemVar>> vid_lst = GetVidData(x => x.IsSVID == true, vids);
                            DataList rep_list = new DataList();
                            if (vid_lst != null)
                            {
                                for (int i = 0; i < vid_lst.Count; i++)
                                {
                                    MyTuple<uint, GemVar> value = vid_lst[i];
                                    if (value.T2 != null)
                                    {
                                        // Lets the variable refresh its value before it is
                                        // converted into the reply.
                                        value.T2.OnBeforeSendingData();
                                        rep_list.Add(value.T2.GetValue().Convert());
                                    }
                                    else
                                    {
                                        rep_list.Add(new DataList()); // empty data list.. 
                                    }
                                }
                            }

                            LogNormal("Receive S1F3..");
                            rep_msg.SetData(rep_list);
                            PostMessage(rep_msg);
                        }
                        else
                        {
                            // console unformatted..
                            throw new HostExceptionIllegalDataS9F7("");
                        }


                    }
                    break;
                // S1F11 namelist request. Entries come back in request order, each as ID, name and
                // units. An empty request returns all SVIDs.
                case 11:
                    {
                        // <S1F11 Status Variable Namelist Request SVNR S1,F11 Ë=Ë
                        // <S1F12 Status Variable Namelist Reply (SVNR) S1,F12 Ë=Ë
                        if (recv_data.IsList())
                        {
                            DataList vid_list = recv_data as DataList;
                            List<uint> vids = new List<uint>();
                            foreach (IDataItem item in vid_list)
                            {
                                if (item.Count == 1)
                                    vids.Add(IDataItemHelper.ElementAt<uint>(item, 0));
                            }
                            List<MyTuple<uint, GemVar>> vid_data = GetVidData(x => x.IsSVID == true, vids);
                            DataList rep_list = new DataList();
                            if (vid_data != null)
                            {
                                for (int i = 0; i < vid_data.Count; i++)
                                {
                                    uint vid = vid_data[i].T1;
                                    GemVar value = vid_data[i].T2;

                                    if (value == null)
                                    {
                                        // An unknown or non-status ID is answered with a
                                        // placeholder whose name and units are empty. For example,
                                        // ID 999 gives an entry of 999 with two empty strings.
                                        value = new GemSVar<string>(vid, "", "");
                                    }
                                    else
                                    {
                                        value.OnBeforeSendingData();
                                    }

                                    rep_list.Add(new DataList
                                    {
                                        value.ID.Convert(),
                                        value.Name.Convert(),
                                        value.Units.Convert()
                                    });
                                }
                            }

                            rep_msg.SetData(rep_list);
                            PostMessage(rep_msg);
                        }
                        else
                        {
                            // console unformatted..
                            throw new HostExceptionIllegalDataS9F7("");
                        }                        
                    }
                    break;
                // S1F13 is always accepted with COMMACK 0. The equipment sends MDLN and SOFTREV in
                // the inner list; a host sends it empty.
                case 13:
                    {
                        // <S1F13 Establish Communications Request S1,F13 Ë=Ë
                        // <S1F14 Establish Communications Request Acknowledge S1,F14 Ë=Ë                        
                        // MDLN, SOFTREV

                        // equipment only.. host see at S1F14, S1F1.
                        DataList data_list = new DataList();
                        if (m_enumTerminalType == eGemTerminalType.Equipment)
                        {
                            data_list.Add(m_commonDict.MDLN.Data.Convert());
                            data_list.Add(m_commonDict.SOFTREV.Data.Convert());
                        }

                        rep_msg.SetData(new DataList
                                            {
                                                new DataItemBinary(new byte[]{ 0x00, }),
                                                data_list,
                                            });

                        // Both states are set before posting. Because control is already Remote,
                        // PostMessage's offline check does not apply to this S1F14. The
                        // control-state change also records the previous state in SVID 202.
                        svidControlState.Data.Value = eControlState.Remote;
                        svidCommState.Data.Value = eCommState.Communicating;

                        LogNormal("Receive S1F13");
                        PostMessage(rep_msg);
                    }
                    break;
                case 14:
                    {
                        // S1F14 reply to this side's S1F13. Its first element's first byte is
                        // COMMACK. A value of 0 enters Remote and Communicating. Any other value
                        // leaves the state unchanged, so the patrol loop times out and tries
                        // again.
                        if (secs_msg.Secs2Data != null && secs_msg.Secs2Data.Count >= 1)
                        {
                            byte nCRACK = IDataItemHelper.ElementAt<byte>(IDataItemHelper.ElementAt<IDataItem>(secs_msg.Secs2Data, 0), 0);
                            if (nCRACK == 0)
                            {
                                svidControlState.Data.Value = eControlState.Remote;
                                svidCommState.Data.Value = eCommState.Communicating;
                            }
                        }
                    }
                    break;
                case 15:
                    {
                        // <S1F15 Request OFF-LINE S1,F15 Ë=Ë
                        // <S1F16 OFF-LINE Acknowledge S1,F16 Ë=Ë                        
                        ReceiveS1F15(rep_msg);
                    }
                    break;
                case 17:
                    {
                        // <S1F17 Request ON-LINE S1,F17 Ë=Ë
                        // <S1F18 On-Line Acknowledge S1,F18 Ë=Ë          
                        ReceiveS1F17(rep_msg);
                    }
                    break;
                // S1F21 data variable namelist request. It works like S1F11 but filters on IsDVID.
                // An unknown ID gets a placeholder with empty fields, and an empty request lists
                // every DVID in list order.
                case 21:
                    {
                        if (recv_data.IsList())
                        {
                            //<S1F21 Data Variable Namelist Request DVNR S1,F21 Ë=Ë
                            //<S1F22 Data Variable Namelist Reply (DVNR) S1,F22 Ë=Ë
                            DataList vid_list = recv_data as DataList;
                            List<uint> vids = new List<uint>();
                            foreach (IDataItem item in vid_list)
                            {
                                if (item.Count == 1)
                                    vids.Add(IDataItemHelper.ElementAt<uint>(item, 0));
                            }
                            List<MyTuple<uint, GemVar>> vid_data = GetVidData(x => x.IsDVID == true, vids);
                            DataList rep_list = new DataList();
                            for (int i = 0; i < vid_data.Count; i++)
                            {
                                uint vid = vid_data[i].T1;
                                GemVar value = vid_data[i].T2;

                                if (value == null)
                                {
                                    value = new GemSVar<string>(vid, "", "");
                                }

                                rep_list.Add(new DataList
                                            {
                                                value.ID.Convert(),
                                                value.Name.Convert(),
                                                value.Units.Convert()
                                            });

                            }
                            rep_msg.SetData(rep_list);
                            PostMessage(rep_msg);
                        }
                        else if (recv_data.IsEmpty())
                        {
                            throw new HostExceptionIllegalDataS9F7("");
                        }
                        else
                        {
                            throw new HostExceptionIllegalDataS9F7("");
                        }
                    }
                    break;
                default:
                    throw new HostExceptionUnrecognizedFunctionS9F5(
                        string.Format("Reply S9F5.. Stream[{0}].. Unrecognzied Function[{1}] ",
                        args.Secs2Message.Secs2Stream, args.Secs2Message.Secs2Function));
            }
        }
        /// <summary>
        /// Handles stream 2: constants, clock, trace setup, loopback, report and event
        /// configuration, and remote commands. Each case replies directly, hands off to a hook or
        /// helper, or throws for the dispatcher to answer with an S9 message.
        /// </summary>
        protected virtual void OnStream02Received(SECS2MessageEventArgs args)
        {
            SECS2Message secs_msg = args.Secs2Message;
            HSMSMessage hsms_msg = args.Message;
            IDataItem recv_data = secs_msg.Secs2Data;

            SECS2Message rep_msg = SECS2Message.CreateResponseMessage(args.Secs2Message);

            DataItemASCII ascii_item = null;
            switch (secs_msg.Secs2Function)
            {
                case 13:
                    //<S2F13 Equipment Constant Request ECR S2,F13 Ë=Ë
                    //<S2F14 Equipment Constant Data (ECD) S2,F14 Ë=Ë
                    if (recv_data.IsList())
                    {
                        // S2F13 constant request. Single-value elements are collected as ECIDs in
                        // request order. An empty list returns every ECID in list order, and an
                        // unknown ID is answered with an empty list at its position.
                        DataList ids = recv_data as DataList;
                        List<uint> ecids = new List<uint>();
                        foreach (var item in ids)
                        {
                            if (item.Count == 1)
                                ecids.Add(IDataItemHelper.ElementAt<uint>(item, 0));
                        }
                        List<MyTuple<uint, IGemConstant>> ec_data = GetConstantData(null, ecids);
                        DataList reply = new DataList();
                        for (int i = 0; i < ec_data.Count; i++)
                        {
                            uint ecid = ec_data[i].T1;
                            IGemConstant value = ec_data[i].T2;

                            if (value == null) // null regist empty item..
                            {
                                reply.Add(new DataList { });
                            }
                            else
                            {
                                reply.Add(value.GetValue().Convert());
                            }
                        }

                        rep_msg.SetData(reply);
                        PostMessage(rep_msg);
                    }
                    else
                    {
                        // 잘못된 format의 데이타.
                        throw new HostExceptionIllegalDataS9F7("");
                    }
                    break;
                case 15:
                    //<S2F15 New Equipment Constant Send ECS S2,F15 Ë=Ë
                    //<S2F16 New Equipment Constant Acknowledge ECA S2,F16 Ë=Ë
                    if (recv_data.IsList())
                    {
                        // S2F15 runs in two passes: the first loop only validates, and values are
                        // written only if every pair passes. Each failure stops validation at
                        // once, so only one error flag is set. The flags are then checked in a
                        // fixed order to choose the EAC byte.
                        bool ecid_error = false;
                        bool range_error = false;
                        bool read_only_ecid = false;
                        bool illegal_data = false;
                        DataList data_list = recv_data as DataList;
                        foreach (IDataItem item in data_list)
                        {
                            // Each element must be a two-item list of ECID and value. A wrong
                            // count posts an S9F7 and also leads to an S2F16 with code 4, so the
                            // peer receives two messages.
                            DataList sub_lst = item as DataList;
                            if (sub_lst.Count == 2)
                            {
                                IDataItem ecid_item = sub_lst[0];
                                IDataItem ecdata_item = sub_lst[1];
                                if (ecid_item.Count != 1)
                                {
                                    illegal_data = true;
                                    ReportIllegalData(secs_msg);
                                    break;
                                }
                                else
                                {
                                    IGemConstant ecid_obj = m_listGemECID.FirstOrDefault(x => x.GetID().Value == IDataItemHelper.ElementAt<uint>(ecid_item, 0));
                                    if (ecid_obj == null)
                                    {
                                        ecid_error = true;
                                        break;
                                    }
                                    // Range checking is done by IsWithinConstantRange. Character
                                    // data, and values that cannot be converted, pass this check.
                                    if (!IsWithinConstantRange(ecid_obj, ecdata_item))
                                    {
                                        range_error = true;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                illegal_data = true;
                                ReportIllegalData(secs_msg);
                                break;
                            }
                        }

                        if (read_only_ecid)
                        {
                            rep_msg.SetData(new DataItemBinary(new byte[] { 3, /* readonly */ }));
                            PostMessage(rep_msg);
                        }
                        else if (ecid_error)
                        {
                            rep_msg.SetData(new DataItemBinary(new byte[] { 1, /* ecidnot found*/ }));
                            PostMessage(rep_msg);
                        }
                        else if (range_error)
                        {
                            rep_msg.SetData(new DataItemBinary(new byte[] { 2, /* out of range*/ }));
                            PostMessage(rep_msg);
                        }
                        else if (illegal_data)
                        {
                            rep_msg.SetData(new DataItemBinary(new byte[] { 4, /* illegal data*/ }));
                            PostMessage(rep_msg);
                        }
                        else
                        {
                            // Second pass: each value is written through its constant. ASCII data
                            // is set as a whole string, any other type as its first element. If a
                            // setter throws, the exception is logged as fatal, no S2F16 is sent,
                            // and constants already written keep their new values.
                            try
                            {
                                foreach (IDataItem item in data_list)
                                {
                                    DataList sub_lst = item as DataList;
                                    IDataItem ecid_item = sub_lst[0];
                                    IDataItem ecdata_item = sub_lst[1];
                                    IGemConstant ecid_obj = m_listGemECID.FirstOrDefault(x => x.GetID().Value == IDataItemHelper.ElementAt<uint>(ecid_item, 0));
                                    if (ecid_obj != null)
                                    {
                                        if (ecdata_item.Count > 0)
                                        {
                                            if (ecdata_item.IsCharacter())
                                            {
                                                ecid_obj.GetValue().SetValue(((DataItemASCII)ecdata_item).GetAsString());
                                            }
                                            else
                                            {
                                                ecid_obj.GetValue().SetValue(ecdata_item.ElementAt(0));
                                            }
                                        }
                                        else
                                        {
                                            ecid_obj.GetValue().SetValue(ecdata_item.ElementAt(0));
                                        }
                                    }
                                }

                                // Saving happens before the acknowledgement is sent. The hook gets
                                // the raw request list only after the S2F16 has been posted.
                                SaveEcDataToGemDB();

                                rep_msg.SetData(new DataItemBinary(new byte[] { 0, }));
                                PostMessage(rep_msg);

                                OnEquipmentConstantChanged(data_list);
                            }
                            catch (Exception err)
                            {
                                log.Fatal(err.Message, err);
                            }
                        }
                    }
                    else
                    {
                        // 잘못된 format의 데이타.
                        throw new HostExceptionIllegalDataS9F7("");
                    }
                    break;
                case 17:
                    {
                        // <S2F17 Date and Time Request (DTR) S2,F17 Ë=Ë
                        // <S2F18 Date and Time Data (DTD) S2,F18 Ë=Ë
                        switch (m_ecidTimeFormat.Data.Value)
                        {
                            // S2F17 reply in the format chosen by ECID 105. Format 0 gives 12
                            // digits, format 1 gives 16 with two-digit hundredths, and format 2
                            // gives a timestamp with milliseconds followed by the local UTC
                            // offset. Any other value gives an empty ASCII item.
                            case 0:
                                ascii_item = new DataItemASCII(System.DateTime.Now.ToString("yyMMddHHmmss"));
                                break;
                            case 1:
                                ascii_item = new DataItemASCII(System.DateTime.Now.ToString("yyyyMMddHHmmssff"));
                                break;
                            case 2:
                                // Hours and minutes of the offset are written as absolute values,
                                // with the sign coming only from the comparison. For example, an
                                // offset of -5:30 has Hours -5 and Minutes -30 and is written as
                                // -05:30; an offset of +9:00 is written as +09:00.
                                System.DateTime dtNow = System.DateTime.Now;
                                TimeSpan utcOffset = TimeZoneInfo.Local.GetUtcOffset(dtNow);
                                ascii_item = new DataItemASCII(string.Format("{0}{1}{2:00}:{3:00}",
                                    dtNow.ToString("yyyy-MM-ddTHH:mm:ss.fff"),
                                    (utcOffset >= TimeSpan.Zero ? "+" : "-"),
                                    System.Math.Abs(utcOffset.Hours),
                                    System.Math.Abs(utcOffset.Minutes)));
                                break;
                            default:
                                ascii_item = new DataItemASCII();
                                break;
                        }
                        rep_msg.SetData(ascii_item);
                        PostMessage(rep_msg);
                    }
                    break;
                case 18:
                    {
                        // <S2F18 DATE AND TIME DATA (DTD) S2,F18 Ë=Ë
                        if (recv_data.IsCharacter() == false)
                        {
                            // S2F18 is a reply, so nothing is sent. A non-character body is
                            // ignored.
                            return;
                        }

                        // SetLocalTimeFromData returns true on success. Only a successful set
                        // raises TimeSetReceived.
                        bool bError = !SetLocalTimeFromData(recv_data);

                        if (bError == false)
                        {
                            // host..
                            OnTimeSetReceived();
                            LogNormal("Receive S2F18.. TimeSet..");
                        }
                    }
                    break;
                case 23:
                    {
                        // Trace initialization is handled in the overridable OnS2F23, which also
                        // sends the reply.
                        OnS2F23(secs_msg, hsms_msg, recv_data);
                    }
                    break;
                case 25:
                    {
                        // loopback diagnostic
                        rep_msg.SetData(recv_data); // echo..                        
                        // Loopback diagnostic: the received body is sent back unchanged.
                        PostMessage(rep_msg);
                    }
                    break;
                case 29:
                    {
                        // S2F29 constant namelist request. Each entry is ID, name, minimum,
                        // maximum, default and units. An empty request lists every ECID.
                        if (recv_data.IsList())
                        {
                            //<S2F29 Equipment Constant Namelist Request ECNR S2,F29 Ë=Ë
                            //<S2F30 Equipment Constant Namelist (ECN) S2,F30 Ë=Ë
                            DataList items = recv_data as DataList;
                            List<uint> vids = new List<uint>();
                            foreach (IDataItem item in items)
                            {
                                if (item.Count == 1)
                                    vids.Add(IDataItemHelper.ElementAt<uint>(item, 0));
                            }
                            List<MyTuple<uint, IGemConstant>> items_data = GetConstantData(null, vids);
                            DataList reply = new DataList();
                            for (int i = 0; i < items_data.Count; i++)
                            {
                                uint ecid = items_data[i].T1;
                                IGemConstant value = items_data[i].T2;

                                // An unknown ECID gets a placeholder constant built with empty
                                // strings, so the reply still has six fields for that ID.
                                if (value == null)
                                {
                                    // empty.. vid usage.. 
                                    value = new GemConstant<string>(ecid, "", "", "", "", "", "", true);
                                }

                                DataList list = new DataList
                                                {
                                                    value.GetID().Convert(),
                                                    value.GetName().Convert(),
                                                    value.GetMin().Convert(),
                                                    value.GetMax().Convert(),
                                                    value.GetDefault().Convert(),
                                                    value.GetUnits().Convert(),
                                                };
                                reply.Add(list);
                            }
                            rep_msg.SetData(reply);
                            PostMessage(rep_msg);
                        }
                        else
                        {
                            // 잘못된 format의 데이타.
                            throw new HostExceptionIllegalDataS9F7("");
                        }
                    }
                    break;
                case 31:
                    {
                        // S2F31 requires a character body; any other type becomes S9F7. If the
                        // digits cannot be converted or form an invalid date, the exception also
                        // reaches the dispatcher and is answered with S9F7 instead of an S2F32.
                        if (!(recv_data.IsCharacter()))
                            throw new HostExceptionIllegalDataS9F7("");
                        // to set the date and time..
                        // <S2F31 Date and Time Set Request (DTS) S2,F31 Ë=Ë
                        // <S2F32 Date and Time Set Acknowledge (DTA) S2,F32 Ë=Ë

                        bool bError = !SetLocalTimeFromData(recv_data);

                        if (bError == false)
                        {
                            OnTimeSetReceived();
                            LogNormal("Receive S2F31.. TimeSet..");
                        }
                        else
                        {
                            LogNormal("Receive S2F31.. TimeSet data is invalid..");
                        }

                        // The TIACK byte is 0 when the time was set and 1 when the text did not
                        // match the selected format.
                        rep_msg.SetData(new DataItemBinary(new byte[] { (byte)((bError) ? (1) : (0)), }));
                        PostMessage(rep_msg);
                    }
                    break;
                case 33:
                    {
                        // S2F33 body is a list of DATAID and a list of {RPTID, {VID...}} entries.
                        // DATAID is read but not used further.
                        if (recv_data.IsList() && recv_data.Count == 2)
                        {
                            //<S2F33 Define Report DR S2,F33 Ë=Ë
                            //<S2F34 Define Report Acknowledge DRA S2,F34 Ë=Ë                            
                            uint nDataID = IDataItemHelper.ElementAt<uint>(IDataItemHelper.ElementAt<IDataItem>(recv_data, 0), 0);
                            DataList subDataList = IDataItemHelper.ElementAt<DataList>(recv_data, 1);

                            // An empty report list deletes every report and unlinks it from every
                            // event. Both tables are then saved because the event links changed
                            // too.
                            if (subDataList.Count == 0)
                            {
                                m_listGemCEID.ForEach(x => x.m_listReport.Clear());
                                m_listGemReports.Clear();

                                rep_msg.SetData(new DataItemBinary(new byte[] { 0, })); // ok..                        
                                PostMessage(rep_msg);

                                // save db..
                                SaveDefinedReportData();
                                SaveDefinedEventData();
                                LogNormal("Receive S2F33.. success to unlink VID & ReportID");
                            }
                            else
                            {
                                // Validation pass, which modifies nothing. A badly shaped entry
                                // sets InvalidFormat without stopping the loop. Any later
                                // well-formed entry then reaches the break below, and if that
                                // entry fails its own check, its code replaces InvalidFormat.
                                eDRACK eDRACKCode = eDRACK.Accept;
                                for (int i = 0; i < subDataList.Count; i++)
                                {
                                    DataList list = subDataList.ElementAt<DataList>(i);
                                    if ((list != null) && (list.Count == 2))
                                    {
                                        uint rpt_id = list[0].ElementAt<uint>(0);
                                        GemReport rpt_obj = m_listGemReports.FirstOrDefault(x => x.ID.Value == rpt_id);
                                        DataList vid_set = list[1] as DataList;

                                        // An RPTID that already exists may only appear with an
                                        // empty VID list, which deletes it. Sending it with VIDs
                                        // again is rejected as already defined.
                                        if (vid_set.Count > 0 && rpt_obj != null)
                                        {
                                            log.WarnFormat("Not Found ReportID[{0}] in S2F33", rpt_id);
                                            LogError(string.Format("Receive S2F33.. fail to link VID & ReportID.. Not Found ReportID[{0}] in S2F33", rpt_id), 0, true);
                                            eDRACKCode = eDRACK.AtLeastOneReportIDAlreadyDefined;
                                            break;
                                        }
                                        for (int j = 0; j < vid_set.Count; j++)
                                        {
                                            uint vid = vid_set[j].ElementAt<uint>(0);
                                            GemVar vid_obj = m_listGemVID.FirstOrDefault(x => x.ID.Value == vid);
                                            // A VID is accepted if it names a registered variable
                                            // or a registered constant.
                                            if (vid_obj == null)
                                            {
                                                if (m_listGemECID.FirstOrDefault(x => x.GetID().Value == vid) == null)
                                                {
                                                    log.WarnFormat("Not Found VID[{0}] at ReportID[{1}] in S2F33", vid, rpt_id);
                                                    LogError(string.Format("Receive S2F33.. fail to link VID & ReportID.. Not Found VID[{0}] at ReportID[{1}]",
                                                        vid, rpt_id), 0, true);
                                                    eDRACKCode = eDRACK.AtLeastOneVIDDoesNotExist;
                                                    break;
                                                }
                                            }
                                        }

                                        if (eDRACKCode != eDRACK.Accept)
                                        {
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        log.WarnFormat("Found invalid format in S2F33");
                                        eDRACKCode = eDRACK.InvalidFormat;
                                    }
                                }

                                if (eDRACKCode != eDRACK.Accept)
                                {
                                    log.InfoFormat("Gem Defined S2F33 Is Rejected. Ack[{0}]", eDRACKCode);
                                    rep_msg.SetData(new DataItemBinary(new byte[] { (byte)eDRACKCode, }));
                                    PostMessage(rep_msg);
                                }
                                else
                                {
                                    // Apply pass. An empty VID list removes the report from every
                                    // event and from the report list. Otherwise a new report is
                                    // built from the VIDs in the order given.
                                    for (int i = 0; i < subDataList.Count; i++)
                                    {
                                        DataList list = subDataList[i] as DataList;
                                        if ((list != null) && (list.Count == 2))
                                        {
                                            uint rpt_id = list[0].ElementAt<uint>(0);
                                            GemReport rpt_obj = m_listGemReports.FirstOrDefault(x => x.ID.Value == rpt_id);
                                            DataList vid_set = list[1] as DataList;
                                            if (vid_set != null)
                                            {
                                                if (vid_set.Count == 0)
                                                {
                                                    // remove..
                                                    if (rpt_obj != null)
                                                    {
                                                        m_listGemCEID.ForEach(x => x.m_listReport.Remove(rpt_obj));
                                                        m_listGemReports.Remove(rpt_obj);
                                                    }
                                                }
                                                else
                                                {
                                                    // Nothing stops the same RPTID from appearing twice
                                                    // in one message, in which case both reports are
                                                    // added. SaveDefinedReportData then keeps only the
                                                    // first one with that ID.
                                                    rpt_obj = new GemReport();
                                                    rpt_obj.ID.Value = rpt_id;
                                                    for (int j = 0; j < vid_set.Count; j++)  // index..                                   
                                                    {
                                                        IDataItem vid_item = vid_set[j];
                                                        Trace.Assert(vid_item.Count == 1);
                                                        var nVID = vid_item.ElementAt<int>(0);

                                                        var vid_obj = m_listGemVID.FirstOrDefault(x => x.ID.Value == nVID);
                                                        if (vid_obj == null)
                                                        {
                                                            // A constant can fill a VID slot only when it is
                                                            // also a GemVar; otherwise vid_obj stays null and
                                                            // the assert on the next check fails.
                                                            var ecidItem = m_listGemECID.FirstOrDefault(x => x.GetID().Value == nVID) as GemVar;
                                                            if (ecidItem != null)
                                                            {
                                                                vid_obj = ecidItem;
                                                            }
                                                        }

                                                        Trace.Assert(vid_obj != null);
                                                        rpt_obj.VIDs.Add(vid_obj);
                                                    }
                                                    m_listGemReports.Add(rpt_obj);
                                                }
                                            }
                                        }
                                    }

                                    rep_msg.SetData(new DataItemBinary(new byte[] { 0, })); // ok..                        
                                    PostMessage(rep_msg);

                                    // save db..
                                    SaveDefinedReportData();
                                    SaveDefinedEventData();
                                    LogNormal("Receive S2F33.. success to link VID & ReportID");
                                }
                            }
                        }
                        else
                        {
                            // 잘못된 데이타..
                            throw new HostExceptionIllegalDataS9F7("");
                        }
                    }
                    break;
                case 35:
                    {
                        // S2F35 body is a list of DATAID and a list of {CEID, {RPTID...}} entries.
                        // An empty inner list unlinks every report from every event and saves only
                        // the event links.
                        if (recv_data.IsList() && recv_data.Count == 2)
                        {
                            //<S2F35 Link Event Report LER S2,F35 Ë=Ë
                            //<S2F36 Link Event Report Acknowledge S2,F36 Ë=Ë                            
                            uint nDataID = IDataItemHelper.ElementAt<uint>(IDataItemHelper.ElementAt<IDataItem>(recv_data, 0), 0);
                            DataList subDataList = IDataItemHelper.ElementAt<DataList>(recv_data, 1);

                            if (subDataList.Count == 0)
                            {
                                m_listGemCEID.ForEach(x => x.m_listReport.Clear());
                                // receive ok code.
                                rep_msg.SetData(new DataItemBinary(new byte[] { 0, })); // ok..                        
                                PostMessage(rep_msg);

                                // save db..
                                SaveDefinedEventData();
                                LogNormal("Receive S2F35.. success to unlink ReportID & EventID");
                            }
                            else
                            {
                                // Validation pass. The first problem stops the loop with its LRACK
                                // code: a CEID that does not exist, a CEID that already has links
                                // being given a non-empty list, a link list that is not a list, or
                                // an RPTID that does not exist.
                                eLRACK eLRACKCode = eLRACK.Accepted;
                                for (int i = 0; i < subDataList.Count; i++)
                                {
                                    DataList list = subDataList.ElementAt<DataList>(i);
                                    if ((list != null) && (list.Count == 2))
                                    {
                                        uint ceid = list[0].ElementAt<uint>(0);
                                        GemEvent ce_obj = m_listGemCEID.FirstOrDefault(x => x.m_nID.Value == ceid);
                                        if (ce_obj == null)
                                        {
                                            log.WarnFormat("Not Found CEID[{0}] in S2F35", ceid);
                                            LogError(string.Format("Receive S2F35.. fail to link ReportID & EventID.. Not Found CEID[{0}] in S2F35", ceid), 0, true);
                                            eLRACKCode = eLRACK.AtLeastOneCEIDDoesNotExist;
                                            break;
                                        }
                                        else
                                        {
                                            // An event with existing links only accepts an empty
                                            // list, which clears them. New links must be added to
                                            // an event that currently has none.
                                            if (ce_obj.m_listReport.Count > 0)
                                            {
                                                DataList rpt_set = list[1] as DataList;
                                                if (rpt_set != null)
                                                {
                                                    if (rpt_set.Count > 0)
                                                    {
                                                        log.WarnFormat("Already ReportIDs are defined at CEID[{0}] in S2F35", ceid);
                                                        LogError(string.Format("Receive S2F35.. fail to link ReportID & EventID.. already ReportIDs are defined at CEID[{0}] in S2F35", ceid), 0, true);
                                                        eLRACKCode = eLRACK.AtLeastOneCEIDAlreadyDefined;
                                                        break;
                                                    }
                                                }
                                                else
                                                {
                                                    eLRACKCode = eLRACK.InvalidFormat;
                                                    break;
                                                }
                                            }

                                            DataList rptIDDataList = list[1] as DataList;
                                            for (int j = 0; j < rptIDDataList.Count; j++)
                                            {
                                                uint rpt_id = rptIDDataList[j].ElementAt<uint>(0);
                                                GemReport rpt_obj = m_listGemReports.FirstOrDefault(x => x.ID.Value == rpt_id);
                                                if (rpt_obj == null)
                                                {
                                                    log.WarnFormat("At least one ReportID[{0}] is not exist in CEID[{1}] in S2F35", rpt_id, ceid);
                                                    LogError(string.Format("Receive S2F35.. fail to link ReportID & EventID.. At least one ReportID[{0}] is not exist in CEID[{1}] in S2F35",
                                                        rpt_id, ceid), 0, true);
                                                    eLRACKCode = eLRACK.AtLeastOneRptIDDoesNotExist;
                                                    break;
                                                }
                                            }

                                            if (eLRACKCode != eLRACK.Accepted)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        log.WarnFormat("Found invalid format in S2F35");
                                        LogError(string.Format("Receive S2F35.. fail to link ReportID & EventID.. Found invalid format in S2F35"), 0, true);
                                        eLRACKCode = eLRACK.InvalidFormat;
                                        break;
                                    }
                                }

                                if (eLRACKCode != eLRACK.Accepted)
                                {
                                    log.InfoFormat("Gem Defined S2F35 Is Rejected. Ack[{0}]", eLRACKCode);
                                    rep_msg.SetData(new DataItemBinary(new byte[] { (byte)eLRACKCode, }));
                                    PostMessage(rep_msg);
                                }
                                else
                                {
                                    // Apply pass. An empty list clears the event's links;
                                    // otherwise each report is appended in the order given.
                                    // Duplicate RPTIDs in one entry are appended more than once.
                                    for (int i = 0; i < subDataList.Count; i++)
                                    {
                                        DataList list = subDataList[i] as DataList;
                                        if ((list != null) && (list.Count == 2))
                                        {
                                            uint ceid = list[0].ElementAt<uint>(0);
                                            GemEvent ce_obj = m_listGemCEID.FirstOrDefault(x => x.m_nID.Value == ceid);
                                            DataList rpt_set = list[1] as DataList;
                                            if ((rpt_set != null) && (ce_obj != null))
                                            {
                                                if (rpt_set.Count == 0)
                                                {
                                                    // remove..
                                                    ce_obj.m_listReport.Clear();
                                                }
                                                else
                                                {
                                                    for (int j = 0; j < rpt_set.Count; j++) // index..                                            
                                                    {
                                                        uint rpt_id = rpt_set[j].ElementAt<uint>(0);
                                                        GemReport rpt_obj = m_listGemReports.FirstOrDefault(x => x.ID.Value == rpt_id);
                                                        Trace.Assert(rpt_obj != null);
                                                        ce_obj.m_listReport.Add(rpt_obj);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    rep_msg.SetData(new DataItemBinary(new byte[] { 0, })); // ok..                        
                                    PostMessage(rep_msg);

                                    // save db..
                                    SaveDefinedEventData();
                                    LogNormal("Receive S2F35.. success to link ReportID & EventID");
                                }
                            }
                        }
                        else
                        {
                            // 잘못된 데이타..                            
                            throw new HostExceptionIllegalDataS9F7("");
                        }
                    }
                    break;
                case 37:
                    {
                        if (recv_data.IsList() && recv_data.Count == 2)
                        {
                            //  <S2F37 Enable/Disable Event Report  S2,F37 Ë=Ë
                            //  <S2F38 Enable/Disable Event Report Acknowledge S2,F38 Ë=Ë                            

                            bool ceed = recv_data.ElementAt<IDataItem>(0).ElementAt<bool>(0);
                            // S2F37: the first element is the enable flag (CEED) and the second is
                            // the list of CEIDs. An empty CEID list makes GetEventData return
                            // every registered event, so all of them are switched.
                            DataList sub_lst = recv_data.ElementAt<DataList>(1);
                            List<uint> ce_ids = new List<uint>();
                            foreach (IDataItem each in sub_lst)
                            {
                                if (each.Count == 1)
                                    ce_ids.Add(IDataItemHelper.ElementAt<uint>(each, 0));
                            }
                            List<MyTuple<uint, GemEvent>> ev_list = GetEventData(null, ce_ids);
                            foreach (MyTuple<uint, GemEvent> each in ev_list)
                            {
                                if (each.T2 == null)
                                {
                                    log.WarnFormat("Not found CEID[{0}] in S2F37", each.T1);
                                }
                            }
                            // If any CEID is unknown, ERACK 1 is sent and no event changes. Only
                            // the first missing ID is named in the error log.
                            if (ev_list.Any(x => x.T2 == null))
                            {
                                MyTuple<uint, GemEvent> missing = ev_list.Find(x => x.T2 == null);
                                LogError(string.Format("Receive S2F37.. {0} Events.. not found CEID[{1}]", (ceed) ? "Enable" : "Disable", missing.T1));
                                rep_msg.SetData(new DataItemBinary(new byte[] { 1, /* an exists in the list */ }));
                                PostMessage(rep_msg);
                            }
                            else
                            {
                                LogNormal(string.Format("Receive S2F37.. {0} Events..", (ceed) ? "Enable" : "Disable"));
                                // Every event is switched first, then the acknowledgement is sent,
                                // and then the links and enable flags are saved.
                                ev_list.ForEach(x => x.T2.m_bEnabled = ceed);
                                rep_msg.SetData(new DataItemBinary(new byte[] { 0, /* ok */ }));
                                PostMessage(rep_msg);

                                // save db..
                                SaveDefinedEventData();
                            }
                        }
                        else
                        {
                            throw new HostExceptionIllegalDataS9F7("");
                        }
                    }
                    break;
                case 41:
                    {
                        // remote command..
                        // <S2F41 Host Command Send S2,F41 Ë=Ë
                        // <S2F42 Host Command Acknowledge S2,F42 Ë=Ë  
                        if (recv_data.IsList() && recv_data.Count == 2)
                        {
                            // S2F41 body is a list of RCMD and a parameter list. The parsed
                            // command and the raw parameter list go to ReceiveS2F41 together with
                            // the reply.
                            string strHostCommand = recv_data.ElementAt<DataItemASCII>(0).GetAsString();

                            RemoteCommandArgs arg_data = new RemoteCommandArgs();
                            arg_data.RCmd = strHostCommand;
                            arg_data.Param = recv_data.ElementAt<DataList>(1);

                            ReceiveS2F41(rep_msg, arg_data);
                        }
                        else
                        {
                            throw new HostExceptionIllegalDataS9F7("");
                        }
                    }
                    break;
                case 49:
                    {
                        // immediate remote command..
                        // <S2F49 Enhanced Remote Command S2,F49 Ë=Ë
                        // <S2F50 Enhanced Remote Command Acknowledge S2,F50 Ë=Ë
                        if (recv_data.IsList() && recv_data.Count == 4)
                        {
                            // S2F49 must have four elements. Only element 2, the command name, and
                            // element 3, the parameter list, are read; the first two elements are
                            // ignored.
                            string command = recv_data.ElementAt<DataItemASCII>(2).GetAsString();

                            RemoteCommandArgs arg_data = new RemoteCommandArgs();
                            arg_data.RCmd = command;
                            arg_data.Param = recv_data.ElementAt<DataList>(3);

                            ReceiveS2F49(rep_msg, arg_data);
                        }
                        else
                        {
                            throw new HostExceptionIllegalDataS9F7("");
                        }
                    }
                    break;
                default:
                    throw new HostExceptionUnrecognizedFunctionS9F5(
                        string.Format("Reply S9F5.. Stream[{0}].. Unrecognzied Function[{1}] ",
                        args.Secs2Message.Secs2Stream, args.Secs2Message.Secs2Function));
            }
        }
        /// <summary>
        /// Sets the local time from the TIME text of an S2F18 or S2F31, in the format of ECID TimeFormat.
        /// </summary>
        /// <returns>false when the text doesn't match the format.</returns>
        private bool SetLocalTimeFromData(IDataItem recv_data)
        {
            // Parses by fixed character positions for the format chosen by ECID 105, then sets the
            // local clock. A wrong length or format returns false. Non-numeric digits or an
            // invalid date throw out of this method instead.
            bool bError = false;
            DataItemASCII dateTime = recv_data as DataItemASCII;
            DateTime now = DateTime.MinValue;
            if (dateTime != null)
            {
                var strData = dateTime.GetAsString();
                if ((m_ecidTimeFormat.Data.Value == 0) && (strData.Length == 12))
                {
                    // Only two digits of year are sent, so the century is taken from the local
                    // clock: the current year rounded down to a hundred plus the two digits.
                    int year = System.DateTime.Now.Year / 100 * 100 + System.Convert.ToInt32(strData.Substring(0, 2));
                    int month = System.Convert.ToInt32(strData.Substring(2, 2));
                    int day = System.Convert.ToInt32(strData.Substring(4, 2));
                    int hour = System.Convert.ToInt32(strData.Substring(6, 2));
                    int min = System.Convert.ToInt32(strData.Substring(8, 2));
                    int sec = System.Convert.ToInt32(strData.Substring(10, 2));
                    now = new System.DateTime(year, month, day, hour, min, sec);
                    Helper.SetLocalTime(now);
                }
                else if ((m_ecidTimeFormat.Data.Value == 1) && (strData.Length == 16))
                {
                    int year = System.Convert.ToInt32(strData.Substring(0, 4));
                    int month = System.Convert.ToInt32(strData.Substring(4, 2));
                    int day = System.Convert.ToInt32(strData.Substring(6, 2));
                    int hour = System.Convert.ToInt32(strData.Substring(8, 2));
                    int min = System.Convert.ToInt32(strData.Substring(10, 2));
                    int sec = System.Convert.ToInt32(strData.Substring(12, 2));
                    // Characters 14 and 15 go straight into the millisecond argument of the
                    // DateTime constructor.
                    int millisec = System.Convert.ToInt32(strData.Substring(14, 2));
                    now = new System.DateTime(year, month, day, hour, min, sec, millisec);
                    Helper.SetLocalTime(now);
                }
                else if ((m_ecidTimeFormat.Data.Value == 2) && (strData.Length >= 20))
                {
                    // Format 2 looks like yyyy-MM-ddTHH:mm:ss.fff followed by a sign, hh:mm. The
                    // last '+' or '-' marks the offset, and the fraction is whatever lies between
                    // position 20 and that sign.
                    int nTimezoneGapSymbolPos = strData.LastIndexOfAny(new char[] { '+', '-' });
                    if (nTimezoneGapSymbolPos != -1)
                    {
                        int year = System.Convert.ToInt32(strData.Substring(0, 4));
                        int month = System.Convert.ToInt32(strData.Substring(5, 2));
                        int day = System.Convert.ToInt32(strData.Substring(8, 2));
                        int hour = System.Convert.ToInt32(strData.Substring(11, 2));
                        int min = System.Convert.ToInt32(strData.Substring(14, 2));
                        int sec = System.Convert.ToInt32(strData.Substring(17, 2));
                        int millisec = System.Convert.ToInt32(strData.Substring(20, nTimezoneGapSymbolPos - 20));

                        System.DateTime retdt = new System.DateTime(year, month, day, hour, min, sec, millisec);
                        int timegap_hour = System.Convert.ToInt32(strData.Substring(nTimezoneGapSymbolPos + 1, 2));
                        int timegap_min = System.Convert.ToInt32(strData.Substring(nTimezoneGapSymbolPos + 4, 2));
                        TimeSpan timegap = TimeZoneInfo.Local.GetUtcOffset(System.DateTime.Now);
                        // The sent time is moved by the local offset minus the sender's offset.
                        // For example, 12:00:00 sent as +09:00, received where the local offset is
                        // +01:00, becomes 12:00 + (1h - 9h) = 04:00 local. A '-' sign negates the
                        // sender's offset before the subtraction.
                        now = retdt.Add(timegap - new TimeSpan(timegap_hour, timegap_min, 0) * (strData[nTimezoneGapSymbolPos] == '-' ? -1 : 1));
                        Helper.SetLocalTime(now);
                    }
                    else
                    {
                        bError = true;
                    }
                }
                else
                {
                    bError = true;
                }
            }

            return !bError;
        }
        protected virtual void OnS2F23(SECS2Message secs_msg, HSMSMessage hsms_msg, IDataItem recv_data)
        {
            // S2F23 body is a list of TRID, DSPER, TOTSMP, REPGSZ and a list of SVIDs. It is read
            // in order through CRecvMsg. Parsing happens outside the try block, so a shape error
            // reaches the dispatcher as an S9F7 instead of a TIAACK reply.
            if (recv_data.IsList() == false)
            {
                throw new HostExceptionIllegalDataS9F7("");
            }

            eTIAACK eCode = eTIAACK.EverythingCorrect;

            CRecvMsg recv_msg = new CRecvMsg(recv_data);

            // Steps past the outer list header. Its element count is not checked.
            recv_msg.GetList();
            uint nTrId = recv_msg.GetU4();
            string strDSPer = recv_msg.GetAscii();
            uint nTotSmp = recv_msg.GetU4();
            uint nRepGrpSz = recv_msg.GetU4();

            List<uint> listSvIds = new List<uint>();
            int nSVIDCount = recv_msg.GetList();
            for (int i = 0; i < nSVIDCount; i++)
                listSvIds.Add(recv_msg.GetU4());
            try
            {
                log.InfoFormat("Received Host Trace Initialize Message TRID:{0} DSPER:{1} TOTSMP:{2} REPGRPSZ:{3}",
                                    nTrId, strDSPer, nTotSmp, nRepGrpSz);
                
                // Check vid
                foreach(uint SvId in listSvIds)
                {
                    // Every SVID must be a registered status variable. The first one that is not
                    // ends setup with the NotExistSVID code, and no trace is created or stopped.
                    GemVar vid_obj = m_listGemVID.FirstOrDefault(x => x.IsSVID && x.ID.Value == SvId);
                    if(vid_obj == null)
                        throw new CTraceException(eTIAACK.NotExistSVID, "Not Exist SVID:{0} ", SvId );
                }

                // DSPER 00:00:00.000 TOTSMP 0 정지 명령
                if (nTotSmp == 0)
                {
                    // A TOTSMP of 0 stops an existing trace. The trace is disposed and removed,
                    // and an unknown TRID is answered with the NoSuchModuleID code.
                    lock (m_listTrace)
                    {
                        CTraceData tr = m_listTrace.FirstOrDefault(x => x.m_nTRID == nTrId);
                        if (tr == null)
                        {
                            log.ErrorFormat("Received from Host unregistered Trace ID : {0} ", nTrId);
                            throw new CTraceException(eTIAACK.NoSuchModuleID, "Old Trace ID[{0}] is not found", nTrId);
                        }

                        tr.Dispose();
                        log.InfoFormat("Trace Stop {0}", tr);
                        m_listTrace.Remove(tr);
                    }
                }
                else
                    AddTrace(nTrId, strDSPer, nTotSmp, nRepGrpSz, listSvIds);
            }
            catch(CTraceException exp)
            {
                eCode = exp.TIACK;
                log.ErrorFormat("Trace exception cause : {0}", exp.Message);
            }

            // The reply is always sent, carrying 0 or the code taken from the CTraceException.
            var rep_msg = Semi.Secs.CSecs2Message.ResponseMsg(secs_msg);
            rep_msg.SetBinary(new byte[] { (byte)eCode });
            PostMessage(rep_msg);
        }

        private static bool IsWithinConstantRange(IGemConstant constant, IDataItem data)
        {
            // Returns false only when a numeric value overflows the constant's type or falls
            // outside the registered bounds. An empty or character value, a string or
            // non-comparable bound, and a conversion that fails by cast or format all count as
            // within range.
            if (data == null || data.Count == 0 || data.IsCharacter())
                return true;

            object min = constant.GetMin().ValueObject;
            object max = constant.GetMax().ValueObject;
            object value = data.ElementAt(0);
            if (value == null || min is string || !(min is IComparable) || !(max is IComparable))
                return true;

            object converted;
            try
            {
                // The value is converted to the type of the minimum before comparing. For example,
                // -5 sent for a UInt32 constant throws OverflowException and is rejected, while
                // 200 against a maximum of 120 converts fine and then fails the comparison below.
                converted = System.Convert.ChangeType(value, min.GetType());
            }
            catch (OverflowException)
            {
                return false;
            }
            catch (InvalidCastException)
            {
                return true;
            }
            catch (FormatException)
            {
                return true;
            }

            // Both bounds are inclusive. For example, with bounds 1 and 120, both 1 and 120 pass
            // and 0 fails.
            return ((IComparable)min).CompareTo(converted) <= 0 && ((IComparable)max).CompareTo(converted) >= 0;
        }

        private void AddTrace(uint nTrid, string strDSPer, uint nTotSmp, uint nRepGrpSz, List<uint> listSvIds)
        {
            // Under the list lock, any trace already using this TRID is disposed before its
            // replacement is created, so only one trace per TRID is ever running.
            lock (m_listTrace)
            {
                // 이전 trace 취소
                CTraceData tr = m_listTrace.FirstOrDefault(x => x.m_nTRID == nTrid);
                if (tr != null)
                {
                    tr.Dispose();
                    m_listTrace.Remove(tr);
                }

                tr = new CTraceData(nTrid, strDSPer, nTotSmp, nRepGrpSz, listSvIds);

                // The new trace calls OnPeriod on each sampling period.
                tr.OnPeriod += OnPeriod;

                m_listTrace.Add(tr);
            }
        }

        /// <summary>
        /// Runs on each sampling period. It takes one sample of every traced variable from
        /// m_listGemVID and sends an S6F1 only once a full group has been collected. It returns
        /// true only after the trace has finished and been removed from the list.
        /// </summary>
        private bool OnPeriod(CTraceData Tr)
        {
            lock (m_listTrace)
            {
                Tr.AddTraceData(m_listGemVID);

                if (Tr.IsMadeGroup == false)
                    return false;

                ReportS6F1TraceData(Tr);

                if(Tr.IsCompleted)
                {
                    Tr.Dispose();
                    m_listTrace.Remove(Tr);
                    log.InfoFormat("Trace End {0}", Tr);
                    return true;
                }
                else
                {
                    // After each sent group, the per-group count is reset while the accumulated
                    // count keeps growing, and the next S6F1 reports that accumulated count.
                    Tr.ResetCurrentCount();
                }
            }

            return false;
        }

        private bool ReportS6F1TraceData(CTraceData Tr)
        {
            // Builds the S6F1 as a list of four items: TRID, the accumulated sample count, the
            // sample time string and a list of the sampled values. Every value is sent as a
            // string.
            var msg = new CSecs2Message(6, 1, m_ecidUseS6F1Reply.Data.Value);

            msg.SetList(4);
            msg.SetU4(Tr.m_nTRID);
            msg.SetU4(Tr.AccumulatedCount);
            msg.SetString(Tr.m_strSampleTime);

            var listSVs = Tr.GetAllSv();
            msg.SetList(listSVs.Count);
            listSVs.ForEach(x => msg.SetString(x));

            return PostMessage(msg);
        }

        /// <summary>
        /// Handles stream 3. Only S3F41 is understood; it is parsed into CarrierActionArgs and
        /// handed to ReceiveS3F41 together with the reply. Any structural mismatch throws for an
        /// S9F7.
        /// </summary>
        protected virtual void OnStream03Received(SECS2MessageEventArgs args)
        {
            SECS2Message secs_msg = args.Secs2Message;
            IDataItem recv_data = secs_msg.Secs2Data;

            SECS2Message rep_msg = SECS2Message.CreateResponseMessage(args.Secs2Message);
            switch (secs_msg.Secs2Function)
            {
                case 41:
                    {
                        // <S3F41  S3,F41 Ë=Ë
                        // <S3F42 S3,F42 Ë=Ë  
                        if (recv_data.IsList() && recv_data.Count == 3)
                        {
                            // The expected shape is: action, EQPID, a one-item list holding {job
                            // order, a one-item list holding a six-item attribute list}.
                            CarrierActionArgs arg_data = new CarrierActionArgs();
                            arg_data.CarrierAction = recv_data.ElementAt<DataItemASCII>(0).GetString();
                            arg_data.EQPID = recv_data.ElementAt<DataItemASCII>(1).GetString();
                            DataList order_list = recv_data.ElementAt<DataList>(2);
                            if (order_list == null || order_list.Count != 1)
                                throw new HostExceptionIllegalDataS9F7("");

                            DataList order = order_list.ElementAt<DataList>(0);
                            if (order == null || order.Count != 2)
                                throw new HostExceptionIllegalDataS9F7("");
                            arg_data.JobOrder = order.ElementAt<DataItemASCII>(0).GetString();
                            DataList attr_lists = order.ElementAt<DataList>(1);
                            if (attr_lists == null || attr_lists.Count != 1)
                                throw new HostExceptionIllegalDataS9F7("");
                            DataList attr_list = attr_lists.ElementAt<DataList>(0);
                            if (attr_list == null || attr_list.Count != 6)
                                throw new HostExceptionIllegalDataS9F7("");
                            // step is the position in the six-item attribute list. A two-item
                            // entry is a key/value pair at any position, and unknown keys are
                            // skipped. A one-item entry is accepted only at position 5, where it
                            // holds the recipe. Anything else throws.
                            int step = 0;
                            foreach (var item in attr_list)
                            {
                                DataList attr = item as DataList;
                                if (attr == null)
                                    throw new HostExceptionIllegalDataS9F7("");
                                if (attr.Count == 2)
                                {
                                    string sKey = attr.ElementAt<DataItemASCII>(0).GetAsString();
                                    switch (sKey)
                                    {
                                        case "sorterType":
                                            {
                                                arg_data.sorterType = attr.ElementAt<DataItemASCII>(1).GetAsString();
                                            }
                                            break;
                                        case "inPortId":
                                            {
                                                arg_data.inPortId = attr.ElementAt<DataItemASCII>(1).GetAsString();
                                            }
                                            break;
                                        case "inCarrId":
                                            {
                                                arg_data.inCarrId = attr.ElementAt<DataItemASCII>(1).GetAsString();
                                            }
                                            break;
                                        case "outPortId":
                                            {
                                                arg_data.outPortId = attr.ElementAt<DataItemASCII>(1).GetAsString();
                                            }
                                            break;
                                        case "outCarrId":
                                            {
                                                arg_data.outCarrId = attr.ElementAt<DataItemASCII>(1).GetAsString();
                                            }
                                            break;
                                    }
                                }
                                else if (step == 5 && attr.Count == 1)
                                {
                                    // The recipe is two pairs: PPID with its value, then SLOT_DATA
                                    // with a list of slots. A pair whose name does not match is
                                    // skipped without an error.
                                    DataList recipe = attr.ElementAt<DataList>(0);
                                    if (recipe == null || recipe.Count != 2)
                                        throw new HostExceptionIllegalDataS9F7("");

                                    DataList ppid_attr = recipe.ElementAt<DataList>(0);
                                    if (ppid_attr == null || ppid_attr.Count != 2)
                                        throw new HostExceptionIllegalDataS9F7("");
                                    if (ppid_attr.ElementAt<DataItemASCII>(0).GetString() == "PPID")
                                        arg_data.PPID = ppid_attr.ElementAt<DataItemASCII>(1).GetString();

                                    DataList slot_data_attr = recipe.ElementAt<DataList>(1);
                                    if (slot_data_attr == null || slot_data_attr.Count != 2)
                                        throw new HostExceptionIllegalDataS9F7("");
                                    if (slot_data_attr.ElementAt<DataItemASCII>(0).GetString() == "SLOT_DATA")
                                    {
                                        DataList slot_lists = slot_data_attr.ElementAt<DataList>(1);
                                        foreach (var slot_item in slot_lists)
                                        {
                                            SlotDataItem slot_data = new SlotDataItem();
                                            // Each slot must be a list of exactly seven key/value
                                            // pairs. Unknown keys are skipped, so a slot can reach
                                            // the args with some fields left unset.
                                            if (!slot_item.IsList() || slot_item.Count != 7)
                                                throw new HostExceptionIllegalDataS9F7("");
                                            foreach (var slot_value in slot_item as DataList)
                                            {
                                                if (!slot_value.IsList() || slot_value.Count != 2)
                                                    throw new HostExceptionIllegalDataS9F7("");
                                                string sKey = slot_value.ElementAt<DataItemASCII>(0).GetAsString();
                                                switch (sKey)
                                                {
                                                    case "inCarrSlotNo":
                                                        slot_data.inCarrSlotNo = slot_value.ElementAt<DataItemASCII>(1).GetAsString();
                                                        break;
                                                    case "manualInsp":
                                                        slot_data.manualInsp = slot_value.ElementAt<DataItemASCII>(1).GetAsString();
                                                        break;
                                                    case "prodMtrlId":
                                                        slot_data.prodMtrlId = slot_value.ElementAt<DataItemASCII>(1).GetAsString();
                                                        break;
                                                    case "slotState":
                                                        slot_data.slotState = slot_value.ElementAt<DataItemASCII>(1).GetAsString();
                                                        break;
                                                    case "outCarrSlotNo":
                                                        slot_data.outCarrSlotNo = slot_value.ElementAt<DataItemASCII>(1).GetAsString();
                                                        break;
                                                    case "lotId":
                                                        slot_data.lotId = slot_value.ElementAt<DataItemASCII>(1).GetAsString();
                                                        break;
                                                    case "mtrlFace":
                                                        slot_data.mtrlFace = slot_value.ElementAt<DataItemASCII>(1).GetAsString();
                                                        break;
                                                }
                                            }
                                            arg_data.SlotDatas.Add(slot_data);
                                        }
                                    }
                                }
                                else
                                    throw new HostExceptionIllegalDataS9F7("");
                                step++;
                            }

                            ReceiveS3F41(rep_msg, arg_data);
                        }
                        else
                        {
                            throw new HostExceptionIllegalDataS9F7("");
                        }
                    }
                    break;
                default:
                    throw new HostExceptionUnrecognizedFunctionS9F5(
                        string.Format("Reply S9F5.. Stream[{0}].. Unrecognzied Function[{1}] ",
                        args.Secs2Message.Secs2Stream, args.Secs2Message.Secs2Function));
            }
        }
        /// <summary>
        /// Handles stream 5: alarm enable and disable, alarm list queries, and the S5F2
        /// acknowledgement of this side's alarm reports.
        /// </summary>
        protected virtual void OnStream05Received(SECS2MessageEventArgs args)
        {
            SECS2Message secs_msg = args.Secs2Message;
            IDataItem recv_data = secs_msg.Secs2Data;

            SECS2Message rep_msg = SECS2Message.CreateResponseMessage(args.Secs2Message);
            switch (secs_msg.Secs2Function)
            {
                // S5F2 acknowledges an alarm report sent from this side, so nothing more is done.
                case 2: break;
                case 3:
                    {
                        if (recv_data.IsList() && recv_data.Count == 2)
                        {
                            // | "1" ('01')<SV1..CEID1> | ':' |
                            // | "0" ('00')<SC9..CEID9> |
                            bool enable = (recv_data.ElementAt<IDataItem>(0).ElementAt<byte>(0) == 0) ? (false) : (true);
                            // S5F3: a first byte of 0 means disable and any other value means
                            // enable. The second element holds the ALIDs; if it has none, the
                            // request applies to every alarm.
                            IDataItem item = recv_data.ElementAt<IDataItem>(1);
                            if (item.Count > 0)
                            {
                                // All ALIDs are checked before any change. One unknown ALID gives
                                // ACKC5 1 and nothing is changed.
                                bool result = true;
                                for (int i = 0; i < item.Count; i++)
                                {
                                    int alid = item.ElementAt<int>(i);
                                    GemAlarm alarms = m_listGemAlarms.FirstOrDefault(x => x.m_nALID.Value == alid);
                                    if (alarms == null)
                                    {
                                        result = false;
                                        break;
                                    }
                                }

                                // update alarms. Note that in the actual equipment, when an error occurs, 
                                // individual alarm activations or clearance might exist. 
                                // Multiple alarm activation or clearance events or alarm reports will be sent. 
                                // For example, when an alarm for a motor in an equipoment is activated, not only the alarm for the motor
                                // but all related alarms, such as power and door switch alarms are activated. 
                                // The key is to check which event has actually occurred. Hence, the host must check each list 
                                // individually when individual alarms are activated or cleared.                   
                                if (result)
                                {
                                    for (int i = 0; i < item.Count; i++)
                                    {
                                        int alid = item.ElementAt<int>(i);
                                        GemAlarm alarms = m_listGemAlarms.FirstOrDefault(x => x.m_nALID.Value == alid);
                                        if (alarms != null)
                                        {
                                            // An alarm that already has the requested state still
                                            // gets set, but the reply becomes 1. For example,
                                            // enabling [10, 11] when 11 is already enabled enables
                                            // both alarms and answers 1.
                                            if (alarms.m_bEnabled.Value == enable)
                                                result = false;

                                            alarms.m_bEnabled.Value = enable;
                                        }
                                    }
                                }

                                rep_msg.SetData(new DataItemBinary(new byte[] { (byte)((result) ? (0x00) : (0x01)), })); // 0 : OK , 1 : Err
                                PostMessage(rep_msg);
                            }
                            else
                            {
                                // alarm list in empty
                                // it change to all..
                                bool result = true;
                                // Applied to every alarm. The reply is 1, with nothing changed,
                                // only when all alarms already have the requested state; that
                                // includes the case where no alarms are registered, since All on
                                // an empty list is true.
                                if (m_listGemAlarms.All(x => x.m_bEnabled.Value == enable))
                                    result = false;
                                else
                                    m_listGemAlarms.ForEach(x => x.m_bEnabled.Value = enable);

                                rep_msg.SetData(new DataItemBinary(new byte[] { (byte)((result) ? (0x00) : (0x01)), })); // 0 : OK , 1 : Err
                                PostMessage(rep_msg);
                            }
                        }
                        else
                        {
                            // invalid parameter..
                            throw new HostExceptionIllegalDataS9F7("");
                        }
                    }
                    break;
                case 5:
                    {
                        // S5F5 reply is set up front and filled below. An empty body requests
                        // every alarm. A list body must hold numeric items, and each single-value
                        // item is an ALID. Any other body is read as an array of ALIDs.
                        List<uint> alid_list = new List<uint>();
                        DataList alarm_listdata = new DataList();
                        rep_msg.SetData(alarm_listdata);

                        {
                            if (recv_data.Count == 0)
                            // take all..
                            {
                                m_listGemAlarms.ForEach(x => alid_list.Add(x.m_nALID.Value));
                            }
                            else
                            {
                                if (recv_data.IsList() == true)
                                {
                                    DataList data = recv_data as DataList;
                                    foreach (IDataItem item in data)
                                    {
                                        if (!item.IsNumber()) // numeric check. ugly~~~ foreach all elements..
                                            throw new HostExceptionIllegalDataS9F7("");
                                        if (item.Count == 1)
                                            alid_list.Add(IDataItemHelper.ElementAt<UInt32>(item, 0));
                                    }
                                }
                                else
                                {
                                    for (int i = 0; i < recv_data.Count; i++)  // index_[0]..
                                    {
                                        uint alid = IDataItemHelper.ElementAt<uint>(recv_data, i);
                                        alid_list.Add(alid);
                                    }
                                }
                            }

                            for (int i = 0; i < alid_list.Count; i++)
                            {
                                uint alid = alid_list[i];
                                GemAlarm alarms = m_listGemAlarms.FirstOrDefault(x => x.m_nALID.Value == alid);
                                // An unknown ALID is answered with an empty ALCD, the ALID itself
                                // and an empty ALTX, so the reply keeps one entry per requested
                                // ID.
                                if (alarms == null)
                                {
                                    alarm_listdata.Add(new DataList
                                                {
                                                    new DataItemBinary(),
                                                    new DataItemUInt32(alid),
                                                    new DataItemASCII(),
                                                });
                                }
                                else
                                {
                                    alarm_listdata.Add(new DataList
                                {
                                    alarms.GetActiveCode(),
                                    alarms.m_nALID.Convert(),
                                    alarms.m_strALTX.Convert(),
                                });
                                }
                            }
                            PostMessage(rep_msg);
                        }
                    }
                    break;
                case 7:
                    {
                        // S5F7 ignores the request body and lists every enabled alarm in
                        // registration order.
                        DataList sub_lst = new DataList();
                        for (int i = 0; i < m_listGemAlarms.Count; i++)
                        {
                            GemAlarm alarms = m_listGemAlarms[i];
                            if (alarms.m_bEnabled.Value == true)
                            {
                                sub_lst.Add(new DataList
                                {
                                    alarms.GetActiveCode(),
                                    alarms.m_nALID.Convert(),
                                    alarms.m_strALTX.Convert(),
                                });
                            }
                        }

                        rep_msg.SetData(sub_lst);
                        PostMessage(rep_msg);
                    }
                    break;
                default:
                    throw new HostExceptionUnrecognizedFunctionS9F5(
                        string.Format("Reply S9F5.. Stream[{0}].. Unrecognzied Function[{1}] ",
                        args.Secs2Message.Secs2Stream, args.Secs2Message.Secs2Function));
            }
        }
        protected virtual void OnStream06Received(SECS2MessageEventArgs args)
        {
            SECS2Message secs_msg = args.Secs2Message;
            switch (secs_msg.Secs2Function)
            {
                // F2 and F12 are the acknowledgements of S6F1 and S6F11 sent by this class, so
                // they need no action.
                case 2: /* event report ack */ break;
                case 12: /* request trace.. initialize.. */ break;
                default:
                    throw new HostExceptionUnrecognizedFunctionS9F5(
                        string.Format("Reply S9F5.. Stream[{0}].. Unrecognzied Function[{1}] ",
                        args.Secs2Message.Secs2Stream, args.Secs2Message.Secs2Function));
            }
        }
        protected virtual void OnStream10Received(SECS2MessageEventArgs args)
        {
            SECS2Message secs_msg = args.Secs2Message;
            IDataItem recv_data = secs_msg.Secs2Data;

            SECS2Message rep_msg = SECS2Message.CreateResponseMessage(args.Secs2Message);
            switch (secs_msg.Secs2Function)
            {
                case 3:
                    {
                        // S10F3 body is TID and TEXT. ACKC10 is 1 for non-character text and 2 for
                        // a TID other than 0. Only 0 stores and raises the message. A body of the
                        // wrong shape is answered with 1 instead of S9F7.
                        if (recv_data.IsList() && recv_data.Count == 2)
                        {
                            byte TID = IDataItemHelper.ElementAt<byte>(IDataItemHelper.ElementAt<IDataItem>(recv_data, 0), 0);
                            IDataItem text = IDataItemHelper.ElementAt<IDataItem>(recv_data, 1);
                            int nAck = 0;
                            if (text.IsCharacter() == false)
                            { nAck = 1; }
                            else if (TID != 0)
                            { nAck = 2; }
                            else
                            {
                                string stext = IDataItemHelper.GetString(text);
                                TerminalMessage tm = new TerminalMessage(TID, stext, true);
                                OnTerminalMessageReceived(tm);
                            }

                            rep_msg.SetData(new DataItemBinary(new byte[] { (byte)nAck }));
                            PostMessage(rep_msg);
                        }
                        else
                        {
                            rep_msg.SetData(new DataItemBinary(new byte[] { 1 })); // send deny..  
                            PostMessage(rep_msg);
                        }
                    }
                    break;
                default:
                    throw new HostExceptionUnrecognizedFunctionS9F5(
                        string.Format("Reply S9F5.. Stream[{0}].. Unrecognzied Function[{1}] ",
                        args.Secs2Message.Secs2Stream, args.Secs2Message.Secs2Function));
            }
        }

        protected virtual void OnStream14Received(SECS2MessageEventArgs args)
        {
            SECS2Message secs_msg = args.Secs2Message;
            IDataItem recv_data = secs_msg.Secs2Data;

            SECS2Message rep_msg = SECS2Message.CreateResponseMessage(args.Secs2Message);
            switch (secs_msg.Secs2Function)
            {
                case 9:
                    {
                        // <S14F9 Create Object Request S14,F9
                        // <S14F10 Create Object Acknowledge S14,F10
                        if (recv_data.IsList() && recv_data.Count == 3)
                        {
                            // S14F9 is read as OBJSPEC, OBJTYPE and a list of attribute pairs.
                            // Attributes with other names are skipped. The filled CreateObjectArgs
                            // go to ReceiveS14F9 together with the reply.
                            CreateObjectArgs arg_data = new CreateObjectArgs();
                            arg_data.ObjectSpec = recv_data.ElementAt<DataItemASCII>(0).GetString();
                            arg_data.ObjectType = recv_data.ElementAt<DataItemASCII>(1).GetString();
                            DataList attr_list = recv_data.ElementAt<DataList>(2);
                            if (attr_list == null)
                                throw new HostExceptionIllegalDataS9F7("");
                            foreach (var item in attr_list)
                            {
                                DataList attr = item as DataList;
                                if (attr == null || attr.Count != 2)
                                    throw new HostExceptionIllegalDataS9F7("");
                                IDataItem attr_data = attr[1];
                                switch (attr[0].GetString())
                                {
                                    case "ObjID":
                                        arg_data.ObjectID = attr_data.GetString();
                                        break;
                                    case "ProcessingCtrlSpec":
                                        // L { L { <A PRJobID> L L } }
                                        arg_data.PRJobID = attr_data.SubList(0).SubList(0).GetString();
                                        break;
                                    case "MtrlOutSpec":
                                        {
                                            // L { L { L { <A Source> L { <U1 slot>.. } } L { <A Dest> L { <U1 slot>.. } } } }
                                            IDataItem spec = attr_data.SubList(0);
                                            // MtrlOutSpec must hold exactly a source part and a
                                            // destination part, each being a carrier name followed
                                            // by a list of slot items.
                                            if (spec == null || spec.Count != 2)
                                                throw new HostExceptionIllegalDataS9F7("");
                                            arg_data.MtrlOutSpec.Source = spec.SubList(0).SubList(0).GetString();
                                            arg_data.MtrlOutSpec.SourceSlotID.AddRange(GetSlotIDs(spec.SubList(0).SubList(1)));
                                            arg_data.MtrlOutSpec.Dest = spec.SubList(1).SubList(0).GetString();
                                            arg_data.MtrlOutSpec.DestSlotID.AddRange(GetSlotIDs(spec.SubList(1).SubList(1)));
                                        }
                                        break;
                                    case "ProcessOrderMgmt":
                                        arg_data.ProcessOrderMgmt = attr_data.ElementAt<byte>(0);
                                        break;
                                    case "StartMethod":
                                        arg_data.StartMethod = attr_data.ElementAt<bool>(0);
                                        break;
                                }
                            }

                            ReceiveS14F9(rep_msg, arg_data);
                        }
                        else
                        {
                            throw new HostExceptionIllegalDataS9F7("");
                        }
                    }
                    break;
                default:
                    throw new HostExceptionUnrecognizedFunctionS9F5(
                        string.Format("Reply S9F5.. Stream[{0}].. Unrecognzied Function[{1}] ",
                        args.Secs2Message.Secs2Stream, args.Secs2Message.Secs2Function));
            }
        }
        protected virtual void OnStream16Received(SECS2MessageEventArgs args)
        {
            SECS2Message secs_msg = args.Secs2Message;
            IDataItem recv_data = secs_msg.Secs2Data;

            SECS2Message rep_msg = SECS2Message.CreateResponseMessage(args.Secs2Message);
            switch (secs_msg.Secs2Function)
            {
                case 15:
                    {
                        // <S16F15 PRJob Multi Create S16,F15
                        // <S16F16 PRJob Multi Create Acknowledge S16,F16
                        // the args hold the one job of the one S16F16 reply : filled from the first job..
                        DataList job_list = (recv_data.IsList() && recv_data.Count == 2) ? recv_data.ElementAt<DataList>(1) : null;
                        // S16F15 is read as DATAID and a list of jobs, but only the first job is
                        // parsed into the args. It must be a six-item list.
                        if (job_list == null || job_list.Count == 0)
                            throw new HostExceptionIllegalDataS9F7("");
                        DataList job = job_list[0] as DataList;
                        if (job == null || job.Count != 6)
                            throw new HostExceptionIllegalDataS9F7("");

                        PRJobMultiCreateArgs arg_data = new PRJobMultiCreateArgs();
                        arg_data.PRJobID = job[0].GetString();
                        arg_data.MF = job[1].ElementAt<byte>(0);
                        IDataItem mtrl_list = job[2];
                        // When the material list starts with a list, it is taken as carriers and
                        // only the first carrier and its slots are read. Otherwise each element is
                        // taken as a substrate ID.
                        if (mtrl_list.Count > 0 && mtrl_list.SubList(0).IsList())
                        {
                            // carriers : L,c { L,2 <CARRIERID> L,s <SLOTID> }
                            IDataItem carrier = mtrl_list.SubList(0);
                            if (carrier.Count != 2)
                                throw new HostExceptionIllegalDataS9F7("");
                            arg_data.CarrierID = carrier.SubList(0).GetString();
                            arg_data.SlotID.AddRange(GetSlotIDs(carrier.SubList(1)));
                        }
                        else
                        {
                            // substrates : L,s <SUBSTRATEID>
                            for (int i = 0; i < mtrl_list.Count; i++)
                                arg_data.SubstrateID.Add(mtrl_list.SubList(i).GetString());
                        }
                        // The recipe must be method, PPID and a parameter list. Each parameter is
                        // a name and a value, and the value is read as a boolean.
                        DataList recipe = job[3] as DataList;
                        if (recipe == null || recipe.Count != 3 || !recipe[2].IsList())
                            throw new HostExceptionIllegalDataS9F7("");
                        arg_data.RecipeMethod = recipe[0].ElementAt<byte>(0);
                        arg_data.SpecOrPPID = recipe[1].GetString();
                        foreach (IDataItem param in recipe[2] as DataList)
                        {
                            if (!param.IsList() || param.Count != 2)
                                throw new HostExceptionIllegalDataS9F7("");
                            PRJobRecipeItem recipe_item = new PRJobRecipeItem();
                            recipe_item.RecipeParam = param.SubList(0).GetString();
                            recipe_item.RecipeValue = param.SubList(1).ElementAt<bool>(0);
                            arg_data.PRJobRecipeItems.Add(recipe_item);
                        }
                        // The sixth job element is not read.
                        arg_data.ProcessStart = job[4].ElementAt<bool>(0);

                        ReceiveS16F15(rep_msg, arg_data);
                    }
                    break;
                case 19:
                    // Both are handed the prepared reply only; the request body is not parsed.
                    ReceiveS16F19(rep_msg);
                    break;
                case 21:
                    ReceiveS16F21(rep_msg);
                    break;
                default:
                    throw new HostExceptionUnrecognizedFunctionS9F5(
                        string.Format("Reply S9F5.. Stream[{0}].. Unrecognzied Function[{1}] ",
                        args.Secs2Message.Secs2Stream, args.Secs2Message.Secs2Function));
            }
        }
        private static IEnumerable<byte> GetSlotIDs(IDataItem slots)
        {
            // Reads the first byte value of each sub-item, one at a time as the caller enumerates.
            // For example, a list of three U1 items 1, 2 and 5 yields 1, 2, 5.
            for (int i = 0; i < slots.Count; i++)
                yield return slots.SubList(i).ElementAt<byte>(0);
        }

        /// <summary>
        /// Get vid data..
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        protected List<MyTuple<uint, GemVar>> GetVidData(Func<GemVar, bool> condition, /*in*/ List<uint> vids)
        {
            // Returns one (requested ID, variable) pair per requested ID in request order, with
            // null for an ID that is unknown or that fails the condition. A null or empty request
            // means every registered variable in list order; in that case items failing the
            // condition are left out instead of being returned as null.
            List<MyTuple<uint, GemVar>> ret_rslt = new List<MyTuple<uint, GemVar>>();

            bool bRequestAll = (vids == null || vids.Count == 0);
            if (bRequestAll)
            {
                vids = m_listGemVID.Select(x => x.ID.Value).ToList();
            }

            for (int i = 0; i < vids.Count; i++)
            {
                uint vid = vids[i];
                GemVar value = m_listGemVID.FirstOrDefault(x => x.ID.Value == vid);
                // A variable is tested against the condition only when both exist. An unknown ID,
                // or any ID when no condition is given, goes to the else branch unchanged.
                if ((condition != null) && (value != null))
                {
                    if (condition(value))
                    {
                        ret_rslt.Add(new MyTuple<uint, GemVar>(vid, value));
                    }
                    else if (!bRequestAll)
                    {
                        ret_rslt.Add(new MyTuple<uint, GemVar>(vid, null)); // not of the requested kind : as unknown
                    }
                }
                else
                {
                    ret_rslt.Add(new MyTuple<uint, GemVar>(vid, value));
                }
            }
            return ret_rslt;
        }
        protected List<MyTuple<uint, GemEvent>> GetEventData(Func<GemEvent, bool> condition, /*in*/ List<uint> ceids)
        {
            // A null or empty request is replaced by every distinct registered CEID in list order.
            // A requested ID matching several registered events yields one pair for each of them;
            // an unmatched ID yields one pair with null.
            var ret_rslt = new List<MyTuple<uint, GemEvent>>();

            if ((ceids == null) || (ceids.Count == 0))
            {
                if (ceids == null)
                    ceids = new List<uint>();

                foreach (var item in m_listGemCEID)
                {
                    if (ceids.Contains(item.m_nID.Value) == false)
                        ceids.Add(item.m_nID.Value);
                }
            }

            for (int i = 0; i < ceids.Count; i++)
            {
                var ceid = ceids[i];
                var list = m_listGemCEID.FindAll(x => x.m_nID.Value == ceid);
                if (list.Count == 0)
                {
                    ret_rslt.Add(new MyTuple<uint, GemEvent>(ceid, null));
                }
                else
                {
                    foreach (var item in list)
                        ret_rslt.Add(new MyTuple<uint, GemEvent>(ceid, item));
                }
            }
            return ret_rslt;
        }
        protected List<MyTuple<uint, IGemConstant>> GetConstantData(Func<IGemConstant, bool> condition, /*in*/ List<uint> ecids)
        {
            // Unlike GetVidData, a constant that fails the condition is dropped instead of being
            // paired with null. Without a condition, an unknown ECID yields a pair with null.
            List<MyTuple<uint, IGemConstant>> ret_rslt = new List<MyTuple<uint, IGemConstant>>();

            if (ecids == null || ecids.Count == 0)
            {
                ecids = m_listGemECID.Select(x => x.GetID().ValueAs<UInt32>()).ToList();
            }

            for (int i = 0; i < ecids.Count; i++)
            {
                uint ecid = ecids[i];
                IGemConstant value = m_listGemECID.FirstOrDefault(x => x.GetID().Value == ecid);
                if ((condition != null) && (value != null))
                {
                    if (condition(value))
                    {
                        ret_rslt.Add(new MyTuple<uint, IGemConstant>(ecid, value));
                    }
                }
                else
                {
                    ret_rslt.Add(new MyTuple<uint, IGemConstant>(ecid, value));
                }
            }
            return ret_rslt;
        }

        public virtual bool EventReport(GemEvent evt)
        {
            //
            // for thread sync..
            //
            bool lockState = false;
            try
            {
                // Waits at most 10 seconds for the previous report to finish. On timeout the
                // failure is logged and asserted, the report is still sent, and the gate is not
                // set again because this call never held it.
                lockState = EventReportLock.WaitOne(10000);
                log.InfoFormat("Report GemEvent CEID({0})", evt.m_nID.Value);
                
                if (!lockState)
                {
                    log.Error("Fail to get the locking state at EventReport.");
                }
                Trace.Assert(lockState);  // on assert.. deadlock..                
                return EventReportSend(evt);
            }
            finally
            {
                if (lockState)
                    EventReportLock.Set();
            }
        }
        public virtual bool EventReport(int ceid)
        {
            // An unknown CEID sends nothing and returns false.
            GemEvent evt = m_listGemCEID.FirstOrDefault(x => x.m_nID.Value == ceid);
            if (evt != null)
            {
                return EventReport(evt);
            }
            return false;
        }
        /// <summary>
        /// Builds and posts the S6F11 for one event: DATAID 0, the CEID, and one {RPTID, values}
        /// entry per linked report. Values follow the VID order stored in each report. An event
        /// with no linked reports sends an empty report list.
        /// </summary>
        public virtual bool EventReportSend(GemEvent evt)
        {
            // notify

            OnBeforeEventReport(evt);

            // create event..
            DataList reports_list = new DataList(); // multi-report..
            foreach (GemReport rpt in evt.m_listReport)
            {
                //key(vid), value(value) pair..
                DataList vids_list = new DataList();
                foreach (IGemVar vid in rpt.VIDs) // index..
                {
                    // Each variable can update itself just before its value is converted.
                    vid.OnBeforeSendingData();
                    vids_list.Add(vid.ConvertValue());
                }

                DataList oneRptList = new DataList
                {
                    rpt.ID.Convert(),
                    vids_list,
                };
                reports_list.Add(oneRptList);
            }

            SECS2Message req_msg = new SECS2Message(6, 11, true);

            IDataItem item = evt.m_nID.Convert();
            // The event's name is attached to the CEID item.
            item.ItemName = evt.m_strName.Value;

            req_msg.SetData(new DataList
                {
                    new DataItemUInt32(0),
                    item,
                    reports_list,
                });

            // The send still goes through PostMessage's checks, so while not communicating, or
            // while offline for any CEID other than ControlStateOffLine, it returns false without
            // sending.
            return PostMessage(req_msg);
        }
        /// <summary>
        /// Report illegal data received..
        /// </summary>
        /// <param name="msg"></param>
        public virtual void ReportIllegalData(SECS2Message msg)
        {
            // Sends an unsolicited S9F7 carrying the offending message's header bytes.
            SECS2Message send_msg = new SECS2Message(9, 7, false); //s9f7..
            send_msg.SetData(new DataItemBinary(msg.Header.GetBytes()));
            PostMessage(send_msg);
        }

        protected Thread m_PatrolThread;
        private void RunCheckStateLoop()
        {
            // Endless patrol loop. Each pass sleeps and then acts only when the link is running,
            // connected and selected, and the communication state is not yet Communicating.
            while (true)
            {
                Thread.Sleep(m_CheckStatePeriod);

                if (m_hsmsLib == null || m_hsmsLib.IsRun == false)
                    continue;

                if (m_hsmsLib.IsConnected == false || m_hsmsLib.ConnectionState != HSMSLib.CONNECTED_SELECTED) // socket, not selected..
                    continue;

                if (svidCommState.Data.Value == eCommState.Communicating)
                    continue;

                switch (svidCommState.Data.Value)
                {
                    case Semi.Gem.State.eCommState.Disabled:
                    case Semi.Gem.State.eCommState.HostInitConn_WaitCR:
                    case Semi.Gem.State.eCommState.Communicating:
                        break;
                    // NotCommunicating in host-initiated mode only starts waiting for the peer's
                    // S1F13. Otherwise both timers are reset, the state moves to waiting for
                    // S1F14, and an S1F13 is sent.
                    case Semi.Gem.State.eCommState.NotCommunicating:
                        {
                            if (m_bUseHostInitiatedConnect == true)
                            {
                                // wait host s1f13..                                
                                svidCommState.Data.Value = Semi.Gem.State.eCommState.HostInitConn_WaitCR;
                            }
                            else
                            {
                                // The state is set before sending so that PostMessage sees a
                                // non-communicating state that still lets S1F13 through, and so a
                                // fast S1F14 can move the state on.
                                RecentTimeCommDelayBegin = System.DateTime.Now;
                                RecentTimeWaitTimeBegin = System.DateTime.Now;
                                svidCommState.Data.Value = Semi.Gem.State.eCommState.EqpInitConn_WaitCRA;
                                SendEstablishCommunicationRequest();
                            }
                        }
                        break;
                    // Example with the default 10-second timeout: S1F13 goes out at 0 s. With no
                    // S1F14, the first pass after 10 s clears the HSMS queue and starts the pause.
                    // The first pass after 20 s sends the next S1F13. Passes are 150 ms apart, so
                    // each step can come up to one period late.
                    case Semi.Gem.State.eCommState.EqpInitConn_WaitCRA:
                        {
                            // inquiry timeout
                            if (System.DateTime.Now.Subtract(RecentTimeWaitTimeBegin).TotalSeconds > m_ecidEstablishCommunicationTimeout.Data.Value)
                            {
                                m_hsmsLib.ClearQueue();
                                RecentTimeCommDelayBegin = System.DateTime.Now;
                                svidCommState.Data.Value = Semi.Gem.State.eCommState.EqpInitConn_WaitDelay;
                            }
                            else
                            {
                                // keep waiting..
                            }
                        }
                        break;
                    case Semi.Gem.State.eCommState.EqpInitConn_WaitDelay:
                        {
                            if (System.DateTime.Now.Subtract(RecentTimeCommDelayBegin).TotalSeconds > m_ecidEstablishCommunicationTimeout.Data.Value)
                            {
                                SendEstablishCommunicationRequest();
                                RecentTimeWaitTimeBegin = System.DateTime.Now;
                                svidCommState.Data.Value = Semi.Gem.State.eCommState.EqpInitConn_WaitCRA;
                            }
                            else
                            {
                                // keep wainting..
                            }
                        }
                        break;
                }
            }
        }

        private SECS2Message SendEstablishCommunicationRequest()
        {
            // Builds S1F13 with the reply bit set. The equipment includes MDLN and SOFTREV; a host
            // sends an empty list. The message is posted here and also returned.
            SECS2Message req_msg = new SECS2Message(1, 13, true); /* S1F13 */

            if (m_enumTerminalType == eGemTerminalType.Host)
            {
                // empty..
                req_msg.SetData(new DataList());
            }
            else if (m_enumTerminalType == eGemTerminalType.Equipment)
            {
                req_msg.SetData(new DataList
                {
                    m_commonDict.MDLN.Data.Convert(),
                    m_commonDict.SOFTREV.Data.Convert(),
                });
            }

            PostMessage(req_msg); // this function send it..
            return req_msg;
        }

        /// <summary>
        /// Sends S1F1 and waits through the SECS-II library for any reply within timeout
        /// milliseconds. It does not go through this class's PostMessage checks.
        /// </summary>
        public bool QueryPingPong(int timeout = 3000)
        {
            SECS2Message req_msg = new SECS2Message(1, 1, true); /* S1F1 : HOST -> GEM*/

            SECS2Message resMessage = m_secs2Lib.QueryMessage(req_msg, timeout);

            if (resMessage != null)
            {
                return true;
            }

            return false;
        }

        public bool QueryEstablishComm(int timeout = 3000)
        {
            // Sends an S1F13 with no body and waits up to timeout milliseconds. True means only
            // that some reply arrived; COMMACK is not read here.
            SECS2Message req_msg = new SECS2Message(1, 13, true); /* S1F13 : HOST -> GEM*/

            SECS2Message resMessage = m_secs2Lib.QueryMessage(req_msg, timeout);

            if (resMessage != null)
            {
                return true;
            }

            return false;
        }

        public bool QueryTimeCheck(int timeout = 3000)
        {
            // Sends S2F17 and returns whether any reply arrived in time. The time value in the
            // reply is not read.
            SECS2Message req_msg = new SECS2Message(2, 17, true); /* S2F17 : HOST -> GEM TIME CHECK*/

            SECS2Message resMessage = m_secs2Lib.QueryMessage(req_msg, timeout);

            if (resMessage != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Post Messgae..
        /// </summary>
        /// <param name="req"></param>
        public bool PostMessage(SECS2Message req)
        {
            // Every send from this class passes these checks in order: not Disabled, HSMS
            // selected, then communication state, then control state. Each refusal is logged and
            // returns false without sending.
            if (svidCommState.Data.Value == eCommState.Disabled)
            {
                log.WarnFormat("GEM Communications State is Disabled.");
                return false;
            }

            if (m_hsmsLib.IsSelected == false)
            {
                log.WarnFormat($"GEM Communications State is not Selected.");
                return false;
            }

            if (svidCommState.Data.Value != eCommState.Communicating) // not selected..
            {
                // While not communicating, only S1F13, S1F14 and stream 9 messages go out. For
                // example, S6F11 is refused until the handshake succeeds.
                if ((req.Secs2Stream == 1 && (req.Secs2Function == 13 || req.Secs2Function == 14)) || req.Secs2Stream == 9)
                {
                    // nothing..
                }
                else
                {
                    log.WarnFormat($"Not Allowed to send other than S1F13, S1F14 messages in the Not Communicating state");
                    return false;
                }
            }

            // While offline, stream 9 and any function 0 abort always pass. Other messages need
            // the library's offline permission, except S6F11 and S6F13 whose second element is the
            // ControlStateOffLine CEID.
            if (svidControlState.Data.Value == eControlState.EqiupmentOffline ||
                    svidControlState.Data.Value == eControlState.HostOffline)
            {
                var nFunction = req.Secs2Function;
                if (req.Secs2Stream != 9 && nFunction != 0)
                {
                    bool bPassAble = false;
                    if (req.Secs2Stream == 6 && (nFunction == 11 || nFunction == 13))
                    {
                        // For S6F11 the body is {DATAID, CEID, reports}, so index 1 is the CEID.
                        // For example, EventReport(ControlStateOffLine) while HostOffline carries
                        // 1001 there and is sent.
                        bPassAble = (req.Secs2Data.ElementAt<IDataItem>(1).ElementAt<uint>(0) == this.ControlStateOffLine.m_nID.Value);
                    }

                    if (bPassAble == false && req.IsAllowedToTransmitForOfflineMode() == false)
                    {
                        log.WarnFormat($"Not Allowed to send this message in the Offline Control State.");
                        return false;
                    }
                }
            }

            // A send that the library accepts lights the send indicator; a refused one lights the
            // error indicator.
            bool ret = m_secs2Lib.PostMessage(req);
            if (ret)
                CommLightSend();
            else
                CommLightError();

            return ret;
        }

        public bool LoadEcDataFromGemDB()
        {
            // Each stored row is parsed back through the constant's string setter. An unknown ECID
            // or unparsable text is logged and skipped, and the method returns true in every case.
            List<GemEqpConstantData> ecidList = m_gemDB.SelectECID();
            foreach (GemEqpConstantData ecData in ecidList)
            {
                IGemConstant eqpConstant = m_listGemECID.FirstOrDefault(x => x.GetID().Value == ecData.m_nECID);
                if (eqpConstant != null)
                {
                    if (!eqpConstant.SetValue(ecData.m_strValue))
                    {
                        log.ErrorFormat("Invalid data format for ECID[{0}] : {1}", ecData.m_nECID, ecData.m_strValue);
                    }
                }
                else
                {
                    log.ErrorFormat("Not found ECID Item : ECID[{0}]", ecData.m_nECID);
                }
            }
            return true;
        }

        public bool LoadDefinedReportData()
        {
            Stopwatch sw = Stopwatch.StartNew();
            // Rebuilds the report list from the store. Run this before LoadDefinedEventsData,
            // which resolves event links against this list.
            m_listGemReports.Clear();
            lock (m_gemDB)
            {
                List<GemDefineReportData> reportList = m_gemDB.SelectLinkedReportID();
                Trace.Assert(null != reportList);
                for (int i = 0; i < reportList.Count; i++)
                {
                    GemDefineReportData reportData = reportList[i];
                    GemReport reportObj = new GemReport();
                    // The report is added before its VIDs are resolved. An unresolvable VID
                    // returns false, leaving the reports loaded so far, including this partial
                    // one, and skipping the rest.
                    m_listGemReports.Add(reportObj);

                    reportObj.ID.Value = reportData.m_nReportID;
                    List<uint> vids = reportData.m_listVidItems;
                    for (int j = 0; j < vids.Count; j++)
                    {
                        var vidItem = m_listGemVID.FirstOrDefault(x => x.ID.Value == vids[j]);
                        if (vidItem != null)
                        {
                            reportObj.VIDs.Add(vidItem);
                        }
                        else
                        {
                            // A stored VID may name a constant; it is looked up after the
                            // variables.
                            IGemConstant ecidItem = m_listGemECID.FirstOrDefault(x => x.GetID().Value == vids[j]);
                            if (ecidItem != null)
                            {
                                reportObj.VIDs.Add(ecidItem);
                            }
                            else
                            {
                                log.ErrorFormat("Not found VID error : VID[{0}]", vids[j]);
                                return false;
                            }
                        }
                    }
                }
            }
            sw.Stop();
            log.InfoFormat("LoadDefineData : ElapseTime {0}ms", sw.ElapsedMilliseconds);
            return true;
        }

        public bool LoadDefinedEventsData()
        {
            Stopwatch sw = Stopwatch.StartNew();
            // All existing links are cleared, then each stored event gets its enable flag and
            // links back. Unknown events or report IDs are logged and skipped, and the method
            // always returns true.
            m_listGemCEID.ForEach(x => x.m_listReport.Clear());
            lock (m_gemDB)
            {
                List<GemDefineEventLinkData> eventList = m_gemDB.SelectLinkedEvent();
                for (int i = 0; i < eventList.Count; i++)
                {
                    GemDefineEventLinkData eventData = eventList[i];
                    GemEvent eventEntity = m_listGemCEID.FirstOrDefault(x => x.m_nID.Value == eventData.m_nID);
                    if (eventEntity != null)
                    {
                        eventEntity.m_bEnabled = eventData.m_bEnabled;
                        List<uint> listReportID = eventData.m_listReportID;
                        for (int j = 0; j < listReportID.Count; j++)
                        {
                            var reportEntity = m_listGemReports.FirstOrDefault(x => x.ID.Value == listReportID[j]);
                            if (reportEntity != null)
                            {
                                eventEntity.m_listReport.Add(reportEntity);
                            }
                            else
                            {
                                log.ErrorFormat("Not found ReportID error : ReportID[{0}]", listReportID[j]);
                            }
                        }
                    }
                    else
                    {
                        log.ErrorFormat("Not found EventID error : EventID[{0}]", eventData.m_nID);
                    }
                }
            }
            sw.Stop();
            log.InfoFormat("LoadDefineData : ElapseTime {0}ms", sw.ElapsedMilliseconds);
            return true;
        }

        public bool SaveEcDataToGemDB()
        {
            Stopwatch sw = Stopwatch.StartNew();
            List<GemEqpConstantData> ecidList = new List<GemEqpConstantData>();
            foreach (IGemConstant gemConst in m_listGemECID)
            {
                // Only constants flagged for saving are written. Each value is stored as its
                // ToString text, or an empty string when null; LoadEcDataFromGemDB parses that
                // text back.
                if (!gemConst.GetIsSaveFile()) continue;
                GemEqpConstantData ecData = new GemEqpConstantData();
                ecData.m_nECID = gemConst.GetID().Value;
                ecData.m_strValue = gemConst.GetValue().ValueObject == null ? "" : gemConst.GetValue().ValueObject.ToString();
                ecidList.Add(ecData);
            }
            lock (m_gemDB)
            {
                // Replaces the whole constant table: delete all rows, insert the current set, then
                // save.
                m_gemDB.DeleteAllEcidData();
                m_gemDB.InsertECID(ecidList.ToArray());
                m_gemDB.Save();
            }
            sw.Stop();
            log.InfoFormat("SaveECItems : ElapseTime {0}ms", sw.ElapsedMilliseconds);
            return true;
        }

        public bool SaveDefinedReportData()
        {
            Stopwatch sw = Stopwatch.StartNew();
            List<GemDefineReportData> reportList = new List<GemDefineReportData>();
            List<GemReport> uniqList = new List<GemReport>();
            // When two reports share an ID, only the first one in list order is saved, with its
            // VIDs stored by ID.
            foreach (GemReport report in m_listGemReports)
            {
                if (!uniqList.Exists(x => x.ID.Value == report.ID.Value))
                    uniqList.Add(report);
            }
            foreach (GemReport reportObj in uniqList)
            {
                GemDefineReportData reportData = new GemDefineReportData();
                reportData.m_nReportID = reportObj.ID.Value;
                reportData.m_listVidItems.AddRange(reportObj.VIDs.Select(x => x.GetID().Value));
                reportList.Add(reportData);
            }
            bool res = false;
            lock (m_gemDB)
            {
                // Replaces all stored report definitions. The result of the insert is the method's
                // return value.
                m_gemDB.DeleteAllReportIDs();
                res = m_gemDB.InsertLinkedReportID(reportList.ToArray());
            }
            sw.Stop();
            log.InfoFormat("SaveDefineReportData : ElapseTime {0}ms Result({1})", sw.ElapsedMilliseconds, res);
            return res;
        }

        public bool SaveDefinedEventData()
        {
            Stopwatch sw = Stopwatch.StartNew();
            List<GemDefineEventLinkData> eventList = new List<GemDefineEventLinkData>();
            List<GemEvent> uniqList = new List<GemEvent>();
            // Saves each distinct CEID once, with its enable flag and linked report IDs in link
            // order. Like the other savers, it deletes all rows before inserting and saving.
            foreach (GemEvent evt in m_listGemCEID)
            {
                if (!uniqList.Exists(x => x.m_nID.Value == evt.m_nID.Value))
                    uniqList.Add(evt);
            }
            foreach (GemEvent evt in uniqList)
            {
                GemDefineEventLinkData evtData = new GemDefineEventLinkData();
                evtData.m_nID = evt.m_nID.Value;
                evtData.m_bEnabled = evt.m_bEnabled;
                evtData.m_listReportID.AddRange(evt.m_listReport.Select(x => x.ID.Value));
                eventList.Add(evtData);
            }
            bool res = false;
            lock (m_gemDB)
            {
                m_gemDB.DeleteAllEventLinks();
                res = m_gemDB.AppendEventLinks(eventList.ToArray());
                m_gemDB.Save();
            }
            sw.Stop();
            log.InfoFormat("SaveDefineLinkData : ElapseTime {0}ms", sw.ElapsedMilliseconds);
            return res;
        }

        private void OnLinkTestIntervalChanged(ItemBase val, object prev, object next)
        {
            // Reads the ECID's current value instead of the event arguments and copies it into
            // HSMSLib as an int.
            m_hsmsLib.LinkTestPeriod = (int)this.m_ecidHsmsLinkTestInterval.Data.Value;
        }

        /// <summary>
        /// Called only after a successful S2F15, with the request's list of ECID/value pairs, once
        /// the values are set, saved and acknowledged.
        /// </summary>
        protected virtual void OnEquipmentConstantChanged(DataList data) { }

        public bool IsOpened
        {
            get 
            {
                // True while the link is connected, listening for a connection or reported as
                // working. It is false only when all three are false.
                if (m_hsmsLib.IsConnected || m_hsmsLib.IsListeningNow || this.m_hsmsLib.IsWorkingNow == true)
                {
                    return true;
                }
                return false;
            }
        }
    }
}
