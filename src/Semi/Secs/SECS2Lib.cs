using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using log4net;
using Semi.Secs.Data;
using Semi.Secs.Items;

namespace Semi.Secs
{
    /// <summary>
    /// Class SECS2Lib는 HSMS 프로토콜을 이용해서 SECS2 메시지의 송수신 기능만을 제공한다. SECS2 메시지의 의미 또는 처리는 별도로 정의 되어야 한다.
    /// HSMS 계층은 생성자에서 생성되며, SetHSMSLib 메서드를 호출해서 다른 HSMSLib 객체로 설정할 수 있다.
    /// SECS2Lib는 SECS2 메시지의 송수신 기능만을 구현하고 있으므로 StreamFunction 별로 정의된 Synchronous 처리는 상위 계층에서 정의되어야 한다.
    /// </summary>
    public class SECS2Lib
    {
        /// <summary>
        /// Replaced only through SetHSMSLib, so event subscriptions always follow the current
        /// layer.
        /// </summary>
        protected HSMSLib m_HsmsLib;
        protected bool m_bUseNewThreadForCallbackEvent;
        /// <summary>
        /// For logging
        /// </summary>
		private static readonly ILog log = LogManager.GetLogger(typeof(SECS2Lib));
        /// <summary>
        /// For Logging
        /// </summary>
        private static ILog logS6F11 = LogManager.GetLogger("Process.S6F11");
        /// <summary>
        /// For Logging
        /// </summary>
        private static ILog logRFID = LogManager.GetLogger("RFID.Log");
        /// <summary>
        /// CEID, RPTID를 별도로 관리하는 경우에 사용함.
        /// </summary>
        public List<SECS2IDNameItem> MetaEventNames { get; protected set; }
        /// <summary>
        /// RPTID 명칭을 저장.
        /// </summary>
        public List<SECS2IDNameItem> MetaReportNames { get; protected set; }

        /// <summary>
        /// Delegate for HSMSLib Event
        /// </summary>
        /// <param name="message"></param>
        public delegate void SECS2MessageHandler(SECS2Message message);
        /// <summary>
        /// Delegate for HSMSLib Event
        /// </summary>
        /// <param name="args"></param>
        public delegate void SECS2MessageReceiveHandler(SECS2MessageEventArgs args);
        /// <summary>
        /// Occurs on SECS2 Message is Received correctly.
        /// </summary>
        public event SECS2MessageReceiveHandler SECS2MessageReceived;
        /// <summary>
        /// 하나의 Send Message 작업을 마쳤을 때.
        /// </summary>
        public event SECS2MessageHandler SECS2MessageSent;
        /// <summary>
        /// 하나의 Post Message 작업을 마쳤을 때.
        /// </summary>
        public event SECS2MessageHandler SECS2MessageQueued;
        /// <summary>
        /// Occurs on not acceptable SECS2 Message is received.
        /// </summary>
        public event SECS2MessageReceiveHandler SECS2MessageNack;
        /// <summary>
        /// Occurs on SECS2 Naming preprocessing.
        /// </summary>
        public event SECS2MessageHandler SECS2NamingPreprocess;

        #region For Statistical Monitoring
        public int MessageSentCount { get; protected set; }
        public int MessageRecvCount { get; protected set; }
        public int MessageErrorCount { get; protected set; }
        #endregion

        #region Methods

        /// <summary>
        /// Class SECS2Lib 생성자.
        /// </summary>
        public SECS2Lib()
        {
            // Callbacks run on the receiving thread unless UseNewThreadForCallbackEvent is set.
            m_bUseNewThreadForCallbackEvent = false;
            MetaEventNames = new List<SECS2IDNameItem>();
            MetaReportNames = new List<SECS2IDNameItem>();

            //콜백을 처리할 핸들러 지정 필요.
            m_HsmsLib = new HSMSLib();
            // SetHSMSLib first detaches from m_HsmsLib, so the field must be non-null before this
            // call. Here it detaches from the same new object, which changes nothing, and then
            // attaches.
            SetHSMSLib(m_HsmsLib);
            // Subscribing the default naming handler here means CEID and RPTID names are applied
            // before SECS2MessageReceived handlers see the message.
            SECS2NamingPreprocess += OnSecs2NamingPreprocessing;
            ClearCount();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the HSMS layer.
        /// </summary>
        public HSMSLib HSMSLib
        {
            get { return m_HsmsLib; }
        }
        /// <summary>
        /// 콜백 이벤트를 별도 스레드에서 호출할지 여부.
        /// </summary>
        public bool UseNewThreadForCallbackEvent
        {
            get { return m_bUseNewThreadForCallbackEvent; }
            set { m_bUseNewThreadForCallbackEvent = value; }
        }

        #endregion

        #region Methods
        /// <summary>
        /// HSMS 계층을 설정한다.
        /// </summary>
        /// <param name="lib"></param>
        public void SetHSMSLib( HSMSLib lib )
        {
            // Handlers are removed from the old layer before the swap, so it stops raising into
            // this instance. lib must not be null, or the attach below throws after the field has
            // already changed.
            m_HsmsLib.HSMSMessageReceived -= OnHSMSMessageReceived;
            m_HsmsLib.HSMSMessageSent -= OnHSMSMessageSent;
            m_HsmsLib.HSMSTimeOutOccured -= OnHSMSTimeout;
            m_HsmsLib = lib;
            lib.HSMSMessageReceived += OnHSMSMessageReceived;
            lib.HSMSMessageSent += OnHSMSMessageSent;
            lib.HSMSTimeOutOccured += OnHSMSTimeout;
        }

        /// <summary>
        /// Sends a primary message.
        /// </summary>
        /// <param name="secs_req"></param>
        /// <returns></returns>
        public bool PostMessage(SECS2Message secs_req)
        {
            // Rejects messages that are not marked as SECS messages or whose stream is 0.
            if (!secs_req.IsHeaderInitialized)
            {
                log.Error("SECS2 Message doesn't initiated");
                return false;
            }

            HSMSMessage req = secs_req.ToHSMSMessage();
            if (req != null)
            {
                //참조용. Callback 메서드가 호출될 때 넘겨준 HSMSMessage객체는 SECS2Message가 링크되어 있지 않으므로...
                req.Tag = secs_req;
                // The HSMS message carries a clone of the header. SystemBytes and SessionID are
                // copied back only after a successful Post, so that QueryMessage can match the
                // reply with secs_req.Header.
                if (m_HsmsLib.Post(req))
                {
                    secs_req.Header.SystemBytes = req.Header.SystemBytes;
                    secs_req.Header.SessionID = req.Header.SessionID;
                    // The Queued event fires only after a successful Post. The Sent event comes
                    // later, from the HSMS callback.
                    OnSECS2MessageQueued( secs_req );
                    return true;
                }

                log.Error("Error To Send HSMS Message");
            }

            log.Error("Failure to convert HSMS Message to SECS2 Message.");
            return false;
        }

        /// <summary>
        /// Sends a primary message and waiting for the linked reply message.
        /// </summary>
        /// <param name="secs_req"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public SECS2Message QueryMessage(SECS2Message secs_req, int timeout = -1)
        {
            // Returns null when posting fails or Query returns no reply. A reply whose body fails
            // to decode is still returned, with Secs2Data null.
            bool bResult = PostMessage(secs_req);
            if (bResult)
            {
                HSMSMessage resp = m_HsmsLib.Query(secs_req.Header, timeout);
                if (resp != null)
                {
                    return new SECS2Message(resp);
                }
            }

            log.Error("Fail to Query SECS2 Message.");
            return null;
        }
        #endregion

        #region Callback 처리
        /// <summary>
        /// HSMS로 부터 메시지가 수신된 경우 호출됨.
        /// SECS2 Message 이면 이벤트를 발생시킨다.
        /// </summary>
        /// <param name="args">EventArgs</param>
        protected void OnHSMSMessageReceived(HSMSMessageEventArgs args)
        {
            // A failed Trace.Assert reports the failure but does not stop execution.
            System.Diagnostics.Trace.Assert(args != null && args.Message != null);

            // Messages whose header is not a SECS message raise no SECS2 event.
            if (args.Message.Header.IsSecsMessage == false)
                return;
        
            OnSECS2MessageReceived(new SECS2MessageEventArgs( args ));
        }
        /// <summary>
        /// HSMS로 부터 메시지가 송신된 경우 호출됨.
        /// SECS2 Message 이면 이벤트를 발생시킨다.
        /// </summary>
        /// <param name="msg">Sent Message</param>
        protected void OnHSMSMessageSent(HSMSMessage msg)
        {
            System.Diagnostics.Trace.Assert(msg != null);

            if (msg.Header.IsSecsMessage == false)
                return;
                
            //SECS2 Message
            var sent_msg = msg.Tag as SECS2Message;
            // Only messages sent through PostMessage carry a SECS2Message in Tag. Messages posted
            // directly on HSMSLib raise no SECS2MessageSent.
            if (sent_msg != null) {
                OnSECS2MessageSent(sent_msg);
            }
        }

        private void OnHSMSTimeout(int type, double nTimeSec, HSMSHeader hd)
        {
            log.InfoFormat("HSMS Timeout Occured : Type[{0}], TimeSec[{1}], Header[{2}]", type, nTimeSec, hd.ToString());
            // Only timeout types 3 and 6 are answered. The answer is S9F9, without the W-bit,
            // carrying the timed-out header bytes.
            if( type == 3 || type== 6)
            {
                if (hd != null)
                {
                    SECS2Message nack = new SECS2Message(9, 9, false); //S9F9
                    nack.SetData(new DataItemBinary(hd.GetBytes()));
                    // The result is not checked. A failed post is only logged inside PostMessage.
                    PostMessage(nack);
                }
            }
        }


        #endregion

        #region Private Callback 이벤트 핸들러 관리 : SECS2Lib.
        /// <summary>
        /// On SECS2 Message is posted.
        /// </summary>
        /// <param name="msg"></param>
        protected void OnSECS2MessageQueued(SECS2Message msg)
        {
            // Stream 18 traffic goes to the RFID logger instead of the class logger.
            if (msg.Header.SecsStream == 18)
                logRFID.InfoFormat("Queued SECS2 Message : {0}", msg.ToString());
            else
                log.InfoFormat("Queued SECS2 Message : {0}", msg.ToString());

            // count_error is false, so exceptions from Queued handlers are logged but not counted.
            RaiseEvent(() => { if (SECS2MessageQueued != null) SECS2MessageQueued(msg); }, false);
        }
        /// <summary>
        /// On SECS2 Message is correctly arrived.
        /// </summary>
        /// <param name="args"></param>
        protected void OnSECS2MessageReceived(SECS2MessageEventArgs args)
        {
            SECS2Message msg = args.Secs2Message;
            if (msg.Header.SecsStream == 18)
            {
                logRFID.InfoFormat("RECV SECS2 Message : {0}", args.Message.ToString());
                logRFID.DebugFormat("<<<S{0}F{1}{2}<<< {4}{3}{4} \r\n{5}",
                             msg.Header.SecsStream, msg.Header.SecsFunction, msg.Header.IsWbit ? " W" : "",
                             msg.ItemName, (msg.ItemName != null && msg.ItemName.Length > 0) ? "`" : "",
                                       args.Secs2Message.Secs2Data != null ? DataItemMessageFormat.ConvertItemsToMessages(args.Secs2Message.Secs2Data) : "");
            }
            else
            {
                log.InfoFormat("RECV SECS2 Message : {0}", args.Message.ToString());
                log.DebugFormat("<<<S{0}F{1}{2}<<< {4}{3}{4} \r\n{5}",
                             msg.Header.SecsStream, msg.Header.SecsFunction, msg.Header.IsWbit ? " W" : "",
                             msg.ItemName, (msg.ItemName != null && msg.ItemName.Length > 0) ? "`" : "",
                                       args.Secs2Message.Secs2Data != null ? DataItemMessageFormat.ConvertItemsToMessages(args.Secs2Message.Secs2Data) : "");

            }

            // Counted before handlers run, so messages whose handlers throw are still included.
            MessageRecvCount++;

            // Naming runs inside the same raise, and so on the pool thread when one is used. If
            // naming throws, the Received handlers are skipped and the error is counted.
            RaiseEvent(() =>
            {
                //SECS2 Message입력 Naming... 기본형.
                OnSECS2NamingPreprocess(args.Secs2Message);

                if (SECS2MessageReceived != null) SECS2MessageReceived(args);
            }, true);
        }
        /// <summary>
        /// On SECS2 Message is correctly sent.
        /// </summary>
        /// <param name="msg"></param>
        protected void OnSECS2MessageSent(SECS2Message msg)
        {
            if (msg.Header.SecsStream == 18)
            {
                logRFID.InfoFormat("SENT SECS2 Message : {0}", msg.Header.ToString());
                logRFID.DebugFormat(">>>S{0}F{1}{2}>>> {4}{3}{4} \r\n{5}",
                    msg.Header.SecsStream, msg.Header.SecsFunction, msg.Header.IsWbit ? " W" : "",
                    msg.ItemName, (msg.ItemName != null && msg.ItemName.Length > 0) ? "`" : "",
                    msg.Secs2Data != null ? DataItemMessageFormat.ConvertItemsToMessages(msg.Secs2Data) : "");
            }
            else
            {
                log.InfoFormat("SENT SECS2 Message : {0}", msg.Header.ToString());
                string sSML = string.Format(">>>S{0}F{1}{2}>>> {4}{3}{4} \r\n{5}",
                             msg.Header.SecsStream, msg.Header.SecsFunction, msg.Header.IsWbit ? " W" : "",
                             msg.ItemName, (msg.ItemName != null && msg.ItemName.Length > 0) ? "`" : "",
                                               msg.Secs2Data != null ? DataItemMessageFormat.ConvertItemsToMessages(msg.Secs2Data) : "");
                log.Info(sSML);
                // S6F11 is also written to its own logger. Stream 18 messages never reach this
                // branch.
                if (msg.Header.SecsStream == 6 && msg.Header.SecsFunction == 11)
                    logS6F11.Info(sSML);
            }

            //Statistical Monitoring..
            MessageSentCount++;

            // Exceptions from Sent handlers are counted in MessageErrorCount.
            RaiseEvent(() => { if (SECS2MessageSent != null) SECS2MessageSent(msg); }, true);
        }
        /// <summary>
        /// On SECS2 Message Protocol is not acceptable.(Error Occurred)
        /// </summary>
        /// <param name="args"></param>
        protected void OnSECS2MessageNack(SECS2MessageEventArgs args)
        {
            SECS2Message msg = args.Secs2Message;
            log.InfoFormat("NACK SECS2 Message : {0}", args.Message.ToString());
            log.DebugFormat("!!!S{0}F{1}{2}!!! {4}{3}{4} \r\n{5}",
                             msg.Header.SecsStream, msg.Header.SecsFunction, msg.Header.IsWbit ? " W" : "",
                             msg.ItemName, (msg.ItemName != null && msg.ItemName.Length > 0) ? "`" : "",
                                       args.Secs2Message.Secs2Data != null ? DataItemMessageFormat.ConvertItemsToMessages(args.Secs2Message.Secs2Data) : "");

            // Exceptions from Nack handlers are logged but not counted.
            RaiseEvent(() => { if (SECS2MessageNack != null) SECS2MessageNack(args); }, false);
        }
        /// <summary>
        /// Raises an event : on a pool thread when m_bUseNewThreadForCallbackEvent is set, else on this thread.
        /// A handler's exception is logged, and counted in MessageErrorCount when count_error is set.
        /// </summary>
        /// <param name="raise"></param>
        /// <param name="count_error"></param>
        private void RaiseEvent(Action raise, bool count_error)
        {
            try
            {
                // The pool path returns at once. Handlers for successive messages may then run
                // concurrently or out of order. The outer catch sees only failures raised on this
                // thread.
                if (m_bUseNewThreadForCallbackEvent)
                {
                    ThreadPool.QueueUserWorkItem((s) =>
                    {
                        try
                        {
                            raise();
                        }
                        catch (Exception e)
                        {
                            if (count_error) MessageErrorCount++;
                            log.Fatal(e.Message, e);
                        }
                    });
                }
                else
                {
                    //동일 스레드에서 처리 : Context Switching 없음..
                    raise();
                }
            }
            catch (Exception e)
            {
                if (count_error) MessageErrorCount++;
                log.Fatal(e.Message, e);
            }
        }
        /// <summary>
        /// On SECS2 Message Protocol Naming..
        /// </summary>
        /// <param name="m"></param>
        private void OnSecs2NamingPreprocessing(SECS2Message m)
        {
            // S6F11 and S6F13 bodies are read as three items, with the CEID item at index 1 and
            // the report list at index 2. Other shapes are left unnamed.
            if (m.Secs2Stream == 6 && (m.Secs2Function == 11 || m.Secs2Function == 13))
            {
                //S6F11, S6F13...
                if (m.Secs2Data != null && m.Secs2Data.Count == 3)
                {
                    //CEID
                    var ceid_item = m.Secs2Data.ElementAt<IDataItem>(1);
                    uint ceid = ceid_item.ElementAt<uint>(0);
                    // Names already set, for example by an SML parser, are kept. When IDs repeat
                    // in MetaEventNames or MetaReportNames, the first match is used.
                    if (ceid_item.ItemName == null || ceid_item.ItemName.Length == 0)
                    {
                        var ceidmeta = MetaEventNames.FirstOrDefault(x => x.ID == ceid);
                        if (ceidmeta != null)
                        {
                            ceid_item.ItemName = ceidmeta.Name;
                        }
                    }
                    //REPORT[1~n]{RPTID,V1~Vn}
                    var report_list = m.Secs2Data.ElementAt<DataList>(2);
                    for (int i = 0; i < report_list.Count; i++)
                    {
                        var report = report_list.ElementAt<DataList>(i);
                        // A report is named only if it has exactly two items and no name of its
                        // own. The name goes onto its RPTID item, not onto the report.
                        if (report.Count == 2 && (report.ItemName == null || report.ItemName.Length == 0))
                        {
                            //RPTID 
                            var rptid_item = IDataItemHelper.ElementAt<IDataItem>(report, 0);

                            uint rptid = rptid_item.ElementAt<uint>(0);
                            var rptidmeta = MetaReportNames.FirstOrDefault(x => x.ID == rptid);
                            if (rptidmeta != null)
                            {
                                rptid_item.ItemName = rptidmeta.Name;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// On SECS2 Callback 처리.
        /// </summary>
        /// <param name="m"></param>
        protected virtual void OnSECS2NamingPreprocess(SECS2Message m)
        {
            // A derived class that overrides this without calling base skips every naming handler,
            // including the default one.
            if (SECS2NamingPreprocess != null)
            {
                SECS2NamingPreprocess(m);
            }
        }

        #endregion
        /// <summary>
        /// 운영 정보 초기화.
        /// </summary>
        public void ClearCount() {
            // Resets all counters together. Updates from pool threads running at the same time may
            // still land afterwards.
            MessageRecvCount = 0;
            MessageSentCount = 0;
            MessageErrorCount = 0;
        }
    }
}
