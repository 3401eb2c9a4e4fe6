using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;

using log4net;

using Semi.Secs.Utils;

namespace Semi.Secs
{
	/// <summary>
	/// SEMI HSMS Protocol Libraries.
	/// </summary>
	public class HSMSLib
	{
		/// <summary>
		/// Logger.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(typeof(HSMSLib));

		/// <summary>
		/// Connection State 변화 핸들러.
		/// </summary>
		public delegate void ConnectionStateChangeHandler(int prev_state, int next_state);
		/// <summary>
		/// HSMS 메시지 핸들러.
		/// </summary>
		public delegate void HSMSMessageHandler(HSMSMessage message);
		/// <summary>
		/// HSMS 메시지 수신 핸들러.
		/// </summary>
		public delegate void HSMSMessageReceiveHandler(HSMSMessageEventArgs args);
		/// <summary>
		/// HSMS 타임아웃 핸들러.
		/// </summary>
		public delegate void HSMSTimeoutHandler(int type, double nTimeSec, HSMSHeader hd);

		/// <summary>
		/// ConnectState - Not connected(disconnected)
		/// </summary>
		public const byte NOT_CONNECTED = 0;
		/// <summary>
		/// ConnectState - Connected but not selected(not in comunication)
		/// </summary>
		public const byte CONNECTED_NOT_SELECTED = 1;
		/// <summary>
		/// ConnectState - Connected and Selected(in communication)
		/// </summary>
		public const byte CONNECTED_SELECTED = 3;

		/// <summary>
		/// STYPE - Data Message
		/// </summary>
		public const byte STYPE_DATA_MESSAGE =   0;
		/// <summary>
		/// STYPE - Select Request
		/// </summary>
		public const byte STYPE_SELECT_REQ   =   1;
		/// <summary>
		/// STYPE - Select Response
		/// </summary>
		public const byte STYPE_SELECT_RES   =   2;
		/// <summary>
		/// STYPE - DeSelect Request
		/// </summary>
		public const byte STYPE_DESELECT_REQ =   3;
		/// <summary>
		/// STYPE - DeSelect Response
		/// </summary>
		public const byte STYPE_DESELECT_RES =   4;
		/// <summary>
		/// STYPE - LinkTest Request
		/// </summary>
		public const byte STYPE_LINKTEST_REQ =   5;
		/// <summary>
		/// STYPE - LinkTest Response
		/// </summary>
		public const byte STYPE_LINKTEST_RES =   6;
		/// <summary>
		/// STYPE - Reject Request
		/// </summary>
		public const byte STYPE_REJECT_REQ   =   7;
		/// <summary>
		/// STYPE - Separate Request
		/// </summary>
		public const byte STYPE_SEPARATE_REQ =   9;

		/// <summary>
		/// REJECT REASON - Not Supported Message Type
		/// </summary>
		public const byte REJECT_REASON_STYPE = 1;
		/// <summary>
		/// REJECT REASON - Not Supported P-Type
		/// </summary>
		public const byte REJECT_REASON_PTYPE = 2;
		/// <summary>
		/// REJECT REASON - Transaction Not Open
		/// </summary>
		public const byte REJECT_REASON_TRANSACTION_NOT_OPEN = 3;
		/// <summary>
		/// REJECT REASON - Entity Not Selected
		/// </summary>
		public const byte REJECT_REASON_ENTITY_NOT_SELECTED = 4;

		/// <summary>
		/// SELECT RESULT - Established
		/// </summary>
		public const byte SELECT_RST_ESTABLISHED = 0;
		/// <summary>
		/// SELECT RESULT - Already Active
		/// </summary>
		public const byte SELECT_RST_ALREADY_ACTIVE = 1;
		/// <summary>
		/// SELECT RESULT - Connection Not Ready
		/// </summary>
		public const byte SELECT_RST_CONNECTION_NOT_READY = 2;
		/// <summary>
		/// SELECT RESULT - Connect Exhausted
		/// </summary>
		public const byte SELECT_RST_CONNECT_EXHAUST = 3;
		
		/// <summary>
		/// DESELECT RESULT - Communication is End
		/// </summary>
		public const byte DESELECT_RST_COMM_END = 0;
		/// <summary>
		/// DESELECT RESULT - Communication is Not Established
		/// </summary>
		public const byte DESELECT_RST_COMM_NOT_ESTABLISHED = 1;
		/// <summary>
		/// DESELECT RESULT - Communication is Busy
		/// </summary>
		public const byte DESELECT_RST_COMM_BUSY = 2;
		
		/// <summary>
		/// SessionID
		/// </summary>
		protected ushort m_nSessionID;

		/// <summary>
		/// Link-Test Request Period.
		/// </summary>
		protected int    m_nLinkTestPeriod;
		
		/// <summary>
		/// Thread Period.
		/// </summary>
		protected int    m_nThreadPeriod;
		/// <summary>
		/// Period for Response Message Check at Query Function.
		/// </summary>
		protected int	 m_nResponseMessageCheckPeriod;
			
		/// <summary>
		/// Using Active and Passive Mode
		/// </summary>
		protected bool   m_bActiveMode;

		/// <summary>
		/// HSMS Connection Port.
		/// </summary>
		protected int    m_nConnPort;
		/// <summary>
		/// HSMS Connection Address. valid only in Active Mode.
		/// </summary>
		protected string m_strConnAddr;

		/// <summary>
		/// T3 - Reply timeout
		/// </summary>
		protected int 	m_nT3; 
		/// <summary>
		/// T5 - Connect separation timeout
		/// </summary>
		protected int 	m_nT5;    
		/// <summary>
		/// T6 - Control timeout
		/// </summary>
		protected int 	m_nT6;    
		/// <summary>
		/// T7 - Not Selected timeout
		/// </summary>
		protected int 	m_nT7;    
		/// <summary>
		/// T8 - Network Intercharacter Timeout
		/// </summary>
		protected int 	m_nT8;    
		
		/// <summary>
		/// Connection State.
		/// </summary>
		protected int	m_nConnectionState;
		
		/// <summary>
		/// System Bytes Accumulator.
		/// </summary>
		protected uint 	m_nSystemBytesAcc;
		/// <summary>
		/// Link-Test Request Count.
		/// </summary>
		protected int 	m_nLinkTestAcc;

		/// <summary>
		/// Total Received Message Count.
		/// </summary>
		protected int 	m_nTotalRecvMessage;
		/// <summary>
		/// 送信総数.
		/// </summary>
		protected int 	m_nTotalSentMessage;
		/// <summary>
		/// 受信メッセージのクリーンアッププロセス用。保持期限. 最小15[Sec]. Default = 60[Sec]
		/// </summary>
		protected int m_nRecvMessageLifeTimeSec;
		
		/// <summary>
		/// Thread Object.
		/// </summary>
		protected Thread m_thread;

		/// <summary>
		/// Thread Object.
		/// </summary>
		protected Thread m_threadRcv;

		/// <summary>
		/// IsRun Flag.
		/// </summary>
		protected bool m_bRun;
		/// <summary>
		/// Thread IsRunning Flag(Send).
		/// </summary>
		protected bool m_bRunningSnd;
		/// <summary>
		/// Thread IsRunnging Flag(Recv).
		/// </summary>
		protected bool m_bRunningRcv;

		/// <summary>
		/// 현재 연결 종료의 요청.
		/// </summary>
		protected bool m_bReqCloseCurrentSession;

		/// <summary>
		/// 송신 Queue.
		/// </summary>
		protected Queue<HSMSMessage> m_PostQueue;
		/// <summary>
		/// 송신 완료 Queue.
		/// </summary>
		protected List<HSMSMessage> m_SentMsgQueue;
		/// <summary>
		/// 수신 완료 Queue.
		/// </summary>
		protected List<HSMSMessage> m_RecvMsgQueue;

		/// <summary>
		/// Socket Object.
		/// </summary>
		protected Socket        m_socket;
		/// <summary>
		/// Socket Opened
		/// </summary>
		protected bool		    m_bSocketOpen;
		/// <summary>
		/// Socket's NetworkStream Object.
		/// </summary>
		protected NetworkStream m_stream;
		/// <summary>
		/// Stream Reader..
		/// </summary>
		protected BinaryReader  m_reader;
		/// <summary>
		/// Stream 수신 버퍼 사이즈.
		/// </summary>
		protected int m_nRcvBufferSize;
		/// <summary>
		/// Stream 송신 버퍼 사이즈.
		/// </summary>
		protected int m_nSndBufferSize;
		

		/// <summary>
		/// Socket Listener 의 동기 키. ManualResetEvent.
		/// </summary>
		protected ManualResetEvent m_ServerListenerAsyncKey;

		/// <summary>
		/// Socket 닫기 요청일때.
		/// </summary>
		protected AutoResetEvent m_SocketCloseAsyncKey;
		/// <summary>
		/// System bytes 동기 키. AutoResetEvent.
		/// </summary>
		protected AutoResetEvent m_SystemByteAsyncKey;
		/// <summary>
		/// PostQueue 의 동기 키. AutoResetEvent.
		/// </summary>
		protected AutoResetEvent m_PostQueueAsyncKey;
		/// <summary>
		/// SentQueue 의 동기 키. AutoResetEvent.
		/// </summary>
		protected AutoResetEvent m_SentMsgQueueAsyncKey;
		/// <summary>
		/// RecvQueue 의 동기 키. AutoResetEvent.
		/// </summary>
		protected AutoResetEvent m_RecvMsgQueueAsyncKey;

		/// <summary>
		/// 기본 Timer 의 동기키.
		/// </summary>
		protected bool m_bTimerInvokeAsyncKey;
		/// <summary>
		/// HSMS 기본 Timer Object.
		/// </summary>
		protected System.Threading.Timer m_BasicTimerForTO;
		/// <summary>
		/// T5용 Timeout 카운트.
		/// </summary>
		protected int m_nTOCountT5;
		/// <summary>
		/// T7용 Timeout 카운트.
		/// </summary>
		protected int m_nTOCountT7;
		/// <summary>
		/// T8용 Timeout 카운트.
		/// </summary>
		protected int m_nTOCountT8;
		/// <summary>
		/// Link-Test 의 프로세스용 Timeout 카운트.
		/// </summary>
		protected int m_nLinkTestTimeOutCount;

		/// <summary>
		/// 스트림 리드 중인지.
		/// </summary>
		protected bool m_bOnReadFromStream;
		/// <summary>
		/// 이벤트 호출 시에 별도의 스레드를 사용할지.
		/// </summary>
		protected bool m_bUseNewThreadForCallbackEvent;
		
		/// <summary>
		/// 총 수신량(바이트)
		/// </summary>
		public long TotalRecvSize { get; protected set; }
		/// <summary>
		/// 총 송신량(바이트)
		/// </summary>
		public long TotalSentSize { get; protected set; }
		/// <summary>
		/// 연결 시작 시간.
		/// </summary>
		public DateTime ConnectedTime { get; protected set; }
		
		/// <summary>
		/// 마지막 Link-Test 시간.
		/// </summary>
		public DateTime LastLinkTestTime{ get; protected set; }
		/// <summary>
		/// 현재 Link-Test 의 대기 상태 플래그.
		/// </summary>
		public bool IsLinkTestActived{ get; protected set; }

		/// <summary>
		/// Connection State 변화 핸들러.
		/// </summary>
		public event ConnectionStateChangeHandler ConnectionStateChanged;
		/// <summary>
		/// 메시지 거부 수신시 핸들러.
		/// </summary>
		public event HSMSMessageHandler HSMSMessageRejected;
		/// <summary>
		/// 타임아웃 핸들러.
		/// </summary>
		public event HSMSTimeoutHandler HSMSTimeOutOccured;
		/// <summary>
		/// 메시지 수신시 핸들러.
		/// </summary>
		public event HSMSMessageReceiveHandler HSMSMessageReceived;
		/// <summary>
		/// 메시지 송신시 핸들러.
		/// </summary>
		public event HSMSMessageHandler HSMSMessageSent;
		/// <summary>
		/// 메시지 송신시 핸들러.
		/// </summary>
		public event HSMSMessageHandler HSMSMessageQueued;
		/// <summary>
		/// Connection State 변화 핸들러.
		/// </summary>
		public event Action<bool> ListeningStateChanged;
		/// <summary>
		/// Thread 가 구동된 상태일 때 핸들러.<para>TRUE : 구동</para> <para> FALSE : Thread 종료 </para>
		/// </summary>
		public event Action<bool> ThreadStateChanged;
		/// <summary>
		/// Queue 내용을 비우기 전에 발생하는 이벤트.
		/// </summary>
		public event Action<HSMSLib> BeforeClearQueueData;

		/// <summary>
		/// Selected 상태의 HSMS Connection 인지를 체크.
		/// </summary>
		public bool IsConnected { get { return (m_nConnectionState & HSMSLib.CONNECTED_NOT_SELECTED) > 0; } }
		/// <summary>
		/// Selected 상태의 HSMS Connection 인지를 체크.
		/// </summary>
		public bool IsSelected { get { return (m_nConnectionState & 2) > 0; } }
		/// <summary>
		/// HSMS Connection 상태.
		/// </summary>
		public int ConnectionState { get { return m_nConnectionState; } }
		/// <summary>
		/// HSMS Active Mode 인지를 체크.
		/// </summary>
		public bool IsActiveMode { get { return m_bActiveMode; } set { m_bActiveMode = value; } }

		/// <summary>
		/// HSMS SessionID.
		/// </summary>
		public ushort SessionID { get { return m_nSessionID; } set { m_nSessionID = value; } }
		/// <summary>
		/// Link-Test Request Period(second)
		/// </summary>
		public int LinkTestPeriod { get { return m_nLinkTestPeriod; } set { m_nLinkTestPeriod = value; } }
		/// <summary>
		/// Thread Period(ms)
		/// </summary>
		public int ThreadPeriod { get { return m_nThreadPeriod; } set { m_nThreadPeriod = value; } }
		/// <summary>
		/// 동기형 통신에 발생하는 각종 대기 시간[ms]
		/// </summary>
		public int	ResponseMessageCheckPeriod { get { return m_nResponseMessageCheckPeriod; } set { m_nResponseMessageCheckPeriod = value; } }

		/// <summary>
		/// HSMS Connect Port.
		/// </summary>
		public int ConnPort { get { return m_nConnPort; } set { m_nConnPort = value; } }
		/// <summary>
		/// HSMS Connect Address. (only on Active Mode)
		/// </summary>
		public string ConnAddr { get { return m_strConnAddr; } set { m_strConnAddr = value; } }

		/// <summary>
		/// T3 - Reply timeout
		/// </summary>
		public int T3 { get { return m_nT3; } set { m_nT3 = value; } }
		/// <summary>
		/// T5 - Connect separation timeout
		/// </summary>
		public int T5 { get { return m_nT5; } set { m_nT5 = value; } }
		/// <summary>
		/// T6 - Control timeout
		/// </summary>
		public int T6 { get { return m_nT6; } set { m_nT6 = value; } }
		/// <summary>
		/// T7 - Not Selected timeout
		/// </summary>
		public int T7 { get { return m_nT7; } set { m_nT7 = value; } }
		/// <summary>
		/// T8 - Network Intercharacter Timeout
		/// </summary>
		public int T8 { get { return m_nT8; } set { m_nT8 = value; } }

		/// <summary>
		/// System Bytes Accumulator.
		/// </summary>
		public uint SystemBytesAcc { get { return m_nSystemBytesAcc; } set { m_nSystemBytesAcc = value; } }
		/// <summary>
		/// Link-Test Request Count.
		/// </summary>
		public int LinkTestAcc { get { return m_nLinkTestAcc; } set { m_nLinkTestAcc = value; } }

		/// <summary>
		/// Thread Flag.
		/// </summary>
		public bool IsRun { get { return m_bRun; } set { m_bRun = value; } }
		/// <summary>
		/// Thread Running Check (Send).
		/// </summary>
		public bool IsRunning { get { return m_bRunningSnd; } set { m_bRunningSnd = value; } }
		/// <summary>
		/// Thread Running Check (Recv).
		/// </summary>
		public bool IsRunningRcv { get { return m_bRunningRcv; } set { m_bRunningRcv = value; } }

		/// <summary>
		/// Total Received Message Count.
		/// </summary>
		public int TotalRecvMessage { get { return m_nTotalRecvMessage; } set { m_nTotalRecvMessage = value; } }
		/// <summary>
		/// Total Sent Message Count.
		/// </summary>
		public int TotalSentMessage { get { return m_nTotalSentMessage; } set { m_nTotalSentMessage = value; } }

		/// <summary>
		/// 수신 메시지의 보존 기간. 최소 15[초].
		/// </summary>
		public int RecvMessageLifeTimeSec { get { return m_nRecvMessageLifeTimeSec; } set { m_nRecvMessageLifeTimeSec = value; } }
		/// <summary>
		/// 수신 버퍼 의 크기
		/// </summary>
		public int RcvBufferSize { get { return m_nRcvBufferSize; } set { m_nRcvBufferSize = value; } }
		/// <summary>
		/// 송신 버퍼 의 크기
		/// </summary>
		public int SndBufferSize { get { return m_nSndBufferSize; } set { m_nSndBufferSize = value; } }

		/// <summary>
		/// 송신 큐에 있는 메시지 갯수.
		/// </summary>
		public int PostQueueCount { get { return m_PostQueue.Count; } }
		/// <summary>
		/// 송신 완료 큐에 있는 메시지 갯수.
		/// </summary>
		public int SentQueueCount { get { return m_SentMsgQueue.Count; } }
		/// <summary>
		/// 수신 완료 큐에 있는 메시지 갯수.
		/// </summary>
		public int RecvQueueCount { get { return m_RecvMsgQueue.Count; } }
		/// <summary>
		/// 이벤트 호출 시에 별도의 스레드를 사용할지. Default : false. 
		/// </summary>
		public bool UseNewThreadForCallbackEvent { get { return m_bUseNewThreadForCallbackEvent; } set { m_bUseNewThreadForCallbackEvent = value; } }
		
		/// <summary>
		/// 연결 시작 후로부터의 시간.
		/// </summary>
		public TimeSpan ConnectedTimeSpan { get { return DateTime.Now.Subtract(this.ConnectedTime); } }
		
		/// <summary>
		/// 스레드가 동작되는 여부.
		/// </summary>
		public bool IsWorkingNow { get { return (m_thread != null && m_thread.IsAlive); } }
		/// <summary>
		/// 서버가 가동 상태인지. PASSIVE 모드일때만 유효함.
		/// </summary>
		public bool IsListeningNow { get; protected set; }

		/// <summary>
		/// constructor.
		/// </summary>
		public HSMSLib()
		{
			// One HSMS connection, active or passive, with a send thread and a receive thread.
			// Each AutoResetEvent key is used as a lock: WaitOne, touch the queue, Set.
			m_PostQueue = new Queue<HSMSMessage>();
			m_SentMsgQueue = new List<HSMSMessage>();
			m_RecvMsgQueue = new List<HSMSMessage>();

			// Check and thread periods are in milliseconds. LinkTestPeriod and the T values are in
			// seconds, counted in ticks of the one-second basic timer.
			m_nResponseMessageCheckPeriod = 5;
			m_nThreadPeriod = 50;
			m_nLinkTestPeriod = 60;
			m_nRecvMessageLifeTimeSec = 60;
			m_nRcvBufferSize = 1024*1000;
			m_nSndBufferSize = 1024*1000;

			m_nT3 = 120; 
			m_nT5 = 2;
			m_nT6 = 120;
			m_nT7 = 120;
			m_nT8 = 120;

			m_ServerListenerAsyncKey = new System.Threading.ManualResetEvent(false);

			// The keys start signaled so the first WaitOne passes.
			m_RecvMsgQueueAsyncKey = new System.Threading.AutoResetEvent(true);
			m_SocketCloseAsyncKey = new System.Threading.AutoResetEvent(true);
			m_PostQueueAsyncKey = new System.Threading.AutoResetEvent(true);
			m_SystemByteAsyncKey = new System.Threading.AutoResetEvent(true);
			m_SentMsgQueueAsyncKey = new System.Threading.AutoResetEvent(true);

			this.m_bOnReadFromStream = false;
			this.m_bUseNewThreadForCallbackEvent = false;
			IsListeningNow = false;
			LastLinkTestTime = DateTime.MinValue;
			IsLinkTestActived = false;
			this.ConnectedTime = DateTime.MinValue;
			ResetCount();
		}
		/// <summary>
		///  HSMS Open.
		/// </summary>
		public bool Open()
		{
			// Open refuses while a connection is up.
			if(IsConnected || m_bSocketOpen)
			{
				log.Info("Socket Connection Is Already Established.");
				return false;
			}
			try
			{
				// Forces every key back to signaled so a key left taken by a previous session
				// cannot block this one.
				m_SentMsgQueueAsyncKey.Set();
				m_PostQueueAsyncKey.Set();
				m_RecvMsgQueueAsyncKey.Set();
				m_SystemByteAsyncKey.Set(); 
				m_SocketCloseAsyncKey.Set();

				m_bTimerInvokeAsyncKey = false;

				ResetCount();
				ClearQueue();

				log.Info("Reset System Bytes to Zero(0).");
				// System bytes restart at zero on every Open. Post hands out the counter value and
				// then increments it.
				m_nSystemBytesAcc = 0;	// system bytes
				// The link-test tick count starts at 1. It is not reset when a session starts.
				m_nLinkTestTimeOutCount = 1;

				log.InfoFormat("Connection Mode : {0}", ((m_bActiveMode) ? "Active" : "Passive"));
				// In active mode this waits for the first connection. Passive mode returns at
				// once.
				return StartThread();
			}
			catch(Exception err)
			{
				log.Fatal("HSMS Open Failure", err);
			}
			return false;
		}

		/// <summary>
		/// 현재 연결된 세션 종료.
		/// </summary>
		public bool CloseCurrentSession()
		{
			if(m_bActiveMode)
			{
				log.Info("HSMS Close Current Session : Active Mode");
				// The flag ends both the send loop and the receive loop. In active mode the socket
				// is closed right away.
				m_bReqCloseCurrentSession = true;
				this.KillBasicTimer();
				this.CloseSocket();
			}
			else
			{
				log.Info("HSMS Close Current Session : Passive Mode");
				m_bReqCloseCurrentSession = true;

				// Passive mode waits up to 100 x 100 ms = 10 s for the receive thread to stop
				// before closing the socket.
				for(int i = 0; i < 100; i++)
				{
					if(m_bRunningRcv == false)
					{
						break;
					}
					System.Threading.Thread.Sleep(100);
				}

				this.KillBasicTimer();
				this.CloseSocket();
			}

			return true;
		}
		/// <summary>
		///  HSMS Close.
		/// </summary>
		public bool Close()
		{
			try
			{
				log.Info("HSMS Close().");
				// Clearing IsRun ends every loop. Setting the listener key releases any waiter.
				// Both threads get up to 10 s to stop.
				IsRun = false;
				m_ServerListenerAsyncKey.Set();

				log.Info("Wait to end of threads.");
				for(int i = 0; i < 100; i ++)
				{
					if(m_bRunningSnd == false && m_bRunningRcv == false)
					{
						break;
					}

					System.Threading.Thread.Sleep(100);
				}

				this.CloseSocket();
				this.ChangeConnectionState(NOT_CONNECTED);
				this.ClearQueue();

				this.KillBasicTimer();
			}
			catch(Exception err)
			{
				log.Fatal("Close Error", err);
			}
			return true;
		}
		/// <summary>
		/// Close Socket.
		/// </summary>
		protected void CloseSocket()
		{
			try
			{
				log.Info("HSMS Close Socket : Wait to get sync key.");
				// Serializes closers. The key is released in the finally block even when closing
				// throws.
				m_SocketCloseAsyncKey.WaitOne();
				log.Info("HSMS Close Socket : success to get sync key.");

				if(m_socket != null)
				{
					m_ServerListenerAsyncKey.Set();
					// Gives the receive thread up to 50 x 100 ms = 5 s to leave before shutdown.
					for(int i = 0; i < 50; i++)
					{
						if(m_bRunningRcv == false)
						{
							break;
						}
						System.Threading.Thread.Sleep(100);
					}

					if(m_socket != null)
					{
						log.Info("HSMS Shutdown Socket.");
						try
						{
							// Shutdown can throw on a broken socket. It is ignored so Close still
							// runs.
							m_socket.Shutdown(SocketShutdown.Both);
						}
						catch(SocketException) { }

						log.Info("HSMS Close Socket Object.");
						m_socket.Close();

                        m_socket = null;
                    }
				}
				log.Info("Complete HSMS CloseSocket");
			}
			catch(Exception err)
			{
				log.Fatal("CloseSocket Error", err);
			}
			finally
			{
				m_SocketCloseAsyncKey.Set();
			}
		}
		/// <summary>
		/// 작업 스레드 시작.
		/// </summary>
		protected bool StartThread()
		{
			// Only one live send thread is allowed.
			if(m_thread != null)
			{
				if(m_thread.IsAlive)
				{
					log.Error("Send Thread Is Already Working.");
					return false;
				}
			}
			m_thread = new Thread(CallRunThreadForSend);
			m_thread.Name = "HSMS Send Thread";
			m_thread.IsBackground = true;
			this.IsRun = true;
            m_thread.Start();

			if(IsActiveMode)
			{
                // START TO CHECK ON SENDER THREAD
				for(int i = 0; (i < 100) && (m_bRunningSnd == false); i++)
					System.Threading.Thread.Sleep(50);
				return m_bRunningSnd;
			}
			return true;
		}

		/// <summary>
		/// 작업 스레드 메인.
		/// </summary>
		protected void CallRunThreadForSend()
		{
			try
			{
				this.OnThreadStateChanged(true);

				bool bConnectChk = false;
				if(IsActiveMode)
				{
					while(IsRun)
					{
						// Every retry after the first waits T5 in 200 ms steps, stopping early
						// once IsRun clears. For example, T5 = 2 gives 10 sleeps.
						if(bConnectChk)
						{
							int nDelay = (m_nT5 * 1000) / 200;
							log.InfoFormat("Wait T5 (Connect Separation Timeout) : {0}sec", m_nT5);
							for(int i = 0; i < nDelay && IsRun; i++)
							{
								System.Threading.Thread.Sleep(200);
							}
						}
						bConnectChk = true;
						
						try
						{
							log.InfoFormat("Connection Info : {0}:{1}", m_strConnAddr, m_nConnPort);
							m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
							m_socket.LingerState.Enabled = false;
							m_socket.ReceiveBufferSize = this.m_nRcvBufferSize;
							m_socket.SendBufferSize = this.m_nSndBufferSize;
                            
                            log.Info("Try to connect.");
							
							m_socket.Connect(m_strConnAddr, m_nConnPort);

							if(m_socket.Connected)
							{
								this.ConnectedTime = DateTime.Now;
                                log.Info("Connection Is Established. Thread will be started.");
							}
							else
							{                               
                                log.Info("Connection Is Failed.");                               
							}
						}
						catch(Exception err)
						{
							log.Info("Connection Is Failed.");
							log.Warn(err.Message);
							if(m_socket != null)
								m_socket.Close();
							m_socket = null;
							// A failed connect drops the socket and retries after T5.
							continue;
						}

						this.m_bRunningSnd = true;
						log.Info("HSMS Send Thread Is Starting.");
						RunThreadActive();
					}
				}
				else
				{
					RunThreadPassive();
				}
			}
			catch(Exception err)
			{
				log.Error(err.Message, err);
			}
			finally
			{
				m_bRunningSnd = false;
				log.Info("HSMS Send Thread Is Stoped");
				this.OnThreadStateChanged(false);
				try
				{
					if(m_thread != null && m_thread.IsAlive)
						m_thread.Abort();
				}
				catch(Exception){}
				m_thread = null;
			}
		}
		/// <summary>
		/// Active Mode Main Loop.
		/// </summary>
		protected void RunThreadActive()
		{
			// Each session starts with empty queues and a fresh receive thread. The state becomes
			// NOT_SELECTED before the T7 timer starts.
			this.ClearQueue();

			log.Info("Start RunThreadActive()");
			if(this.m_threadRcv != null && this.m_threadRcv.IsAlive)
			{
				log.Warn("Kill Recv Thread.");
				try
				{
					this.m_threadRcv.Abort();
				}
				catch(Exception) { }
			}
			this.m_bReqCloseCurrentSession = false;
			this.ChangeConnectionState(CONNECTED_NOT_SELECTED);
			// Due time and period are 1000 ms, so each timeout count is one second.
			this.StartBasicTimer(1000, 1000);

			this.m_stream = new NetworkStream(m_socket);
			
			m_threadRcv = new Thread(CallRunThreadForRecv);
			m_threadRcv.Name = "HSMS Recv Thread";
		
			// The receive thread starts before Select.req is posted so the Select.rsp can be read.
			this.m_threadRcv.Start();
			this.SelectReq();
			this.SendThreadSubLoop();
			// When the send loop ends, the session is closed and the outer loop reconnects after
			// T5.
			this.CloseCurrentSession();
 
			log.Info("Finish RunThreadActive()");
		}
		/// <summary>
		/// Passive Mode Main Loop.
		/// </summary>
		protected void RunThreadPassive()
		{
			log.Info("Start RunThreadPassive()");
			
			TcpListener listener = null;
			try
			{
				// Listens on all interfaces. ConnAddr is not used in passive mode.
				listener = new TcpListener(IPAddress.Any, m_nConnPort);

				while(IsRun)
				{			
					listener.Start(0);
					OnListeningStateChanged(true);

					log.Info("Socket Listener was Started.");
					this.ClearQueue();
					
					log.Info("Waiting New Connection...");
					if(this.m_threadRcv != null && this.m_threadRcv.IsAlive)
					{
						this.m_threadRcv.Abort();
					}

					Socket socketForClient = null; 
					// Polls Pending about every 100 ms (10 x 10 ms) instead of blocking in
					// AcceptSocket, so a cleared IsRun is seen.
					while(IsRun && socketForClient == null) 
					{
						if(listener.Pending()) 
						{ 
							socketForClient = listener.AcceptSocket(); 
							log.Info("Accept New Connection."); 
						} 

						if(socketForClient == null)
						{
							for(int i = 0; i < 10 && IsRun; i++)
							{ 
								System.Threading.Thread.Sleep(10); 
							}
						}
						else
						{
							// Readable with zero bytes available means the peer already closed, so
							// the socket is dropped and the wait goes on.
							if(socketForClient.Poll(1, SelectMode.SelectRead) && (socketForClient.Available == 0))
							{
								// CONNECTION IS CLOSED!
								socketForClient.Close();
								socketForClient = null;
								continue;
							}
						} 
					}
					
					if(socketForClient == null || socketForClient.Connected == false)
					{
						continue;
					}

					// The listener stays stopped during a session, so no second client is
					// accepted. It restarts at the top of the loop.
					listener.Stop();
					OnListeningStateChanged(false);

					log.Info("Start New Connection.");
					this.m_bReqCloseCurrentSession = false;
					this.ChangeConnectionState(CONNECTED_NOT_SELECTED);
					this.StartBasicTimer(1000, 1000);

					this.m_socket = socketForClient;
					this.m_socket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.KeepAlive, true);
					
                    this.m_socket.ReceiveBufferSize = this.m_nRcvBufferSize;
                    this.m_socket.SendBufferSize = this.m_nSndBufferSize;
					// A timeout of 0 means reads and writes block without limit. T8 and the link
					// test cover a silent peer.
					this.m_socket.ReceiveTimeout = 0;
					this.m_socket.SendTimeout = 0;
					
					m_stream = new NetworkStream(m_socket);
					this.ConnectedTime = DateTime.Now;

					m_threadRcv = new Thread(CallRunThreadForRecv);
					m_threadRcv.Name = "HSMS Recv Thread(Passive)";
					this.m_threadRcv.Start();
					this.SendThreadSubLoop();

					log.Info("Finish Current Connection...");
					this.CloseCurrentSession();

					log.Info("Wait T5 (Connect Separation Timeout) Start.");
					// After each session, waits T5 in 200 ms steps before listening again.
					int nDelay = (m_nT5 * 1000) / 200;
					for(int i = 0; i < nDelay && IsRun; i++)
					{
						System.Threading.Thread.Sleep(200);
					}
					log.Info("Wait T5 (Connect Separation Timeout) End.");
				}
			}
			catch(Exception err)
			{
				log.Fatal(err.Message, err);
			}
			finally
			{
				if(listener != null)
				{
					listener.Stop();
				}
				OnListeningStateChanged(false);
			}
			
			log.Info("Finish RunThreadPassive()");
		}

		protected void SendThreadSubLoop()
		{
			// Sleeps only when nothing was sent, so a backlog drains without delay.
			while(IsRun && !m_bReqCloseCurrentSession)
			{
				bool sent = SendPostQueue();
				if(!sent)
				{
					System.Threading.Thread.Sleep(this.m_nThreadPeriod);
				}

				// Also leaves when the socket has been closed or dropped.
				if(m_socket == null || !m_socket.Connected)
					break;
			}
		}
		/// <summary>
		/// 수신 스레드 시작.
		/// </summary>
		protected void CallRunThreadForRecv()
		{
			try
			{
				log.Info("Start Recv Thread.");
				this.m_bRunningRcv = true;
				RunThreadRecv();
			}
			catch(Exception err)
			{
				log.InfoFormat("Error Recv Thread : {0}", err.Message);
				log.Fatal(err.Message, err);
			}
			finally
			{
				this.m_bRunningRcv = false;
				log.Info("Stop Recv Thread.");
				// However the receive thread ends, the session is flagged for close and the state
				// goes to NOT_CONNECTED.
				this.m_bReqCloseCurrentSession = true;
				this.ChangeConnectionState(NOT_CONNECTED);
			}
		}

		/// <summary>
		/// 수신 스레드.
		/// </summary>
		protected void RunThreadRecv()
		{
			log.Info("Start RunThreadRecv()");
			this.m_reader = new BinaryReader(m_stream);

			bool bPollChk = true;
			while(IsRun && !m_bReqCloseCurrentSession)
			{
				// Sends one link test as soon as the link is selected, once per receive loop.
				if(bPollChk && this.m_nConnectionState == CONNECTED_SELECTED)
				{
					bPollChk = false;
					LinkTestReq();
				}
                
                int nRead = ReadReceiveBuffer(out HSMSMessage rcv_msg);
				if(nRead < 0)
				{
					m_bReqCloseCurrentSession = true;
                    break;
                }
				else if(nRead >= 14)
				{
					if(CheckReceiveMessage(rcv_msg))
					{
						ProcessReceivedMessage(rcv_msg);
					}

					// 수신 메시지의 클린업을 시도할지 결정.
					if((m_nTotalRecvMessage % 64 == 0))
					{
						this.CleanUpRecvQueueLifeOverMessage();
					}
				}
				else if(rcv_msg == null)
				{
					// Nothing was parsed, so this waits one thread period before polling again.
					System.Threading.Thread.Sleep(this.m_nThreadPeriod);
				}
			}

			log.Info("Finish RunThreadRecv()");
		}
		
		/// <summary>
		/// Timer 를 기동.
		/// </summary>
		/// <param name="due"></param>
		/// <param name="period"></param>
		protected void StartBasicTimer(int due, int period)
		{
			// Counters restart, and a running timer is replaced, not duplicated.
			m_nTOCountT5 = 0;
			m_nTOCountT7 = 0;
			m_nTOCountT8 = 0;
			log.InfoFormat("Start Basic Timer Due({0}), Period({1})", due, period);
			if(m_BasicTimerForTO != null)
			{
				this.KillBasicTimer();
			}
			m_BasicTimerForTO = new System.Threading.Timer(new System.Threading.TimerCallback(BasicTimerCallback), this, due, period);
			log.Info("Started Basic Timer.");
		}
		/// <summary>
		/// 기본 Timer 를 종료.
		/// </summary>
		public void KillBasicTimer()
		{
			log.Info("Killing Basic Timer");
			if(m_BasicTimerForTO != null)
			{
				m_BasicTimerForTO.Dispose();
				m_BasicTimerForTO = null;
			}
			log.Info("Killed Basic Timer");

			// Clears the re-entry flag so the next callback is not skipped.
			m_bTimerInvokeAsyncKey = false;
			m_nTOCountT5 = 0;
			m_nTOCountT7 = 0;
			m_nTOCountT8 = 0;
        }
		/// <summary>
		/// 기본 Timer 핸들러.
		/// </summary>
		/// <param name="state"></param>
		protected void BasicTimerCallback(object state)
		{
			// Skips a tick while the previous callback is still running.
			if(this.m_bTimerInvokeAsyncKey) return;
			this.m_bTimerInvokeAsyncKey = true;

			if(!IsRun)
			{
				KillBasicTimer();
			}

			// T7 - Not Selected Time-out
			if(m_nConnectionState == CONNECTED_NOT_SELECTED)
			{
				// The postfix compare fires on the tick after the count reaches T7. For example,
				// T7 = 120 fires on the 121st tick.
				if(m_nTOCountT7++ >= m_nT7) // Time out Occured !
				{
					log.Warn("HSMS Occur NotSelected-Timeout.");
					this.OnHSMSTimeOutOccured(7, m_nTOCountT7, null);
					this.CloseCurrentSession();
					KillBasicTimer();
				}
			}
			else
			{
				m_nTOCountT7 = 0;
			}

			// T8 - Network Intercharacter Timeout
			if(m_bOnReadFromStream)
			{
				// Counts only while a read is in progress, and ReadStream resets it. With >
				// instead of >=, T8 = 120 fires on the 122nd tick.
				if(m_nTOCountT8++ > m_nT8) // Time out Occured !
				{
					log.Warn("HSMS Occur Network-Intercharacter-Timeout.");
					this.OnHSMSTimeOutOccured(8, m_nTOCountT8, null);
					this.CloseCurrentSession();
					KillBasicTimer();
				}
			}

			// T3 - Reply Timeout
			try
			{
				// Only the oldest sent entry is checked each tick. Later entries wait their turn.
				HSMSMessage chk = null;
				this.m_SentMsgQueueAsyncKey.WaitOne();
				if(m_SentMsgQueue.Count > 0)
				{ 
					chk = m_SentMsgQueue[0];
				}
				this.m_SentMsgQueueAsyncKey.Set();

				if(chk != null)
				{
					double nElapseTime = chk.GetElapseTime();
					int nTOType = 3;
					int nTOSec = m_nT3;

					// Control messages use T6 and data messages T3. Both are compared with
					// GetElapseTime as is.
					if(chk.Header.IsSecsMessage == false)
					{
						nTOType = 6;
						nTOSec = m_nT6;
					}
				
					if(nElapseTime > nTOSec)
					{
						chk.Header.IsReplyTimeout = true;

						if(chk.Header.IsSecsMessage)
						{
							log.Warn("HSMS Reply Timeout.");
						}
						else
						{
							log.Warn("HSMS Control Timeout.");
						}
						log.WarnFormat("Sent Message Information : {0}", chk.ToString());

						this.OnHSMSTimeOutOccured(nTOType, nElapseTime, chk.Header);
					
						this.m_SentMsgQueueAsyncKey.WaitOne();
						if(m_SentMsgQueue.Count > 0)
						{
							// Dropping the entry means a late data reply finds no open transaction
							// and gets a Reject.
							m_SentMsgQueue.RemoveAt(0);
						}
						this.m_SentMsgQueueAsyncKey.Set();
					}
				}
			}
			catch(Exception err)
			{
				log.Fatal(err.Message, err);
			}

			// linktest request
			if((m_nLinkTestTimeOutCount++ >= m_nLinkTestPeriod) && !IsLinkTestActived)
			{
				this.LastLinkTestTime = DateTime.Now;
				this.IsLinkTestActived = true;
				m_nLinkTestTimeOutCount = 0;
				LinkTestReq();
			}

			// link-test response waiting 10sec
			if((this.IsLinkTestActived) && (DateTime.Now.Subtract(LastLinkTestTime).TotalSeconds > 10)) // -------------- 10sec
			{
				IsLinkTestActived = false;
				log.ErrorFormat("HSMS Link-Test Timeout. Disconnect HSMS Connection.");
				m_bReqCloseCurrentSession = true;
            }

			m_bTimerInvokeAsyncKey = false;
		}

		#region [ Sent Queue Methods ]
		/// <summary>
		/// Post 큐에 메시지 기록.
		/// </summary>
		/// <param name="msg">보내려는 메시지.</param>
		public bool Post(HSMSMessage msg)
		{
			// Refuses messages when stopped or without a header.
			if(!m_bRun || msg.Header == null)
				return false;
			
			// SessionID 0xFFFF is kept, as LinkTestReq uses it. Any other value is replaced by
			// this connection's id.
			if(msg.Header.SessionID != 0xFFFF)
			{
				msg.Header.SessionID = m_nSessionID;
			}

			// Only requests still at zero get a system bytes value. Replies keep the value copied
			// from their primary.
			if(msg.Header.SystemBytes == 0 && msg.Header.IsRequestMessage)
			{
				m_SystemByteAsyncKey.WaitOne();
				msg.Header.SystemBytes = m_nSystemBytesAcc++;
				m_SystemByteAsyncKey.Set();
			}

			if(!m_bRun)
				return false;

			// A reply must not ask for a reply.
			if(msg.Header.IsResponseMessage && msg.Header.IsWbit)
			{
				log.Error("Response message can't be require a response message[w-bit=true]");
				return false;
			}
			// A reply is queued only while its primary is still in the receive queue. Once the
			// lifetime cleanup removes the primary, the reply is refused.
			if(msg.Header.IsResponseMessage)
			{
				HSMSMessage cReply = GetRecvQueueMessage(msg.Header.SystemBytes);
				if(cReply == null)
				{
					log.Error("Reply Post Error which is not found in recv queue.");
					return false;
				}
			}
    		
			// The message is only queued here. The send thread writes it.
			m_PostQueueAsyncKey.WaitOne();
			m_PostQueue.Enqueue(msg);
			m_PostQueueAsyncKey.Set();

			OnHSMSMessageQueued(msg);
			log.InfoFormat("Message Stat : Queue[{0}], Sent[{1}], Recv[{2}]", this.m_PostQueue.Count, this.m_SentMsgQueue.Count, this.m_RecvMsgQueue.Count);
			return true;
		}

		/// <summary>
		/// 전송 대기열의 전체 메시지.
		/// </summary>
		public List<HSMSMessage> PopOutAllTheQueuedMessages()
		{
			// Drains the post queue without sending anything.
			var hsmsMsgList = new List<HSMSMessage>();
			m_PostQueueAsyncKey.WaitOne();
			hsmsMsgList.AddRange(m_PostQueue);
			m_PostQueue.Clear();
			m_PostQueueAsyncKey.Set();
			return hsmsMsgList;
		}

		/// <summary>
		/// 전송 메시지.
		/// </summary>
		/// <param name="msg"></param>
		/// <returns></returns>
		public HSMSMessage Query(HSMSMessage msg)
		{
			// The default wait is T6 in milliseconds.
			return Query(msg, (m_nT6 * 1000));
		}
		/// <summary>
		/// 전송 메시지.
		/// </summary>
		/// <param name="req"></param>
		/// <param name="timeout_ms"></param>
		/// <returns></returns>
		public HSMSMessage Query(HSMSMessage req, int timeout_ms)
		{
			if(req == null)
			{
				log.Error("HSMSMessage is null. Query()");
				return null;
			}
			// Post fills in SessionID and system bytes, so the header read below holds the values
			// actually sent.
			if(!Post(req))	// SystemByte 매김. 전송
				return null;

			// 응답 메시지 체크.
			return Query(req.Header, timeout_ms);
		}
		/// <summary>
		/// 응답 메시지를 확인.
		/// </summary>
		/// <param name="header"></param>
		/// <returns></returns>
		public HSMSMessage Query(HSMSHeader header)
		{
			return Query(header, (m_nT6 * 1000));
		}
		/// <summary>
		/// 응답 메시지를 확인.
		/// </summary>
		/// <param name="header"></param>
		/// <param name="timeout_ms"></param>
		/// <returns></returns>
		public HSMSMessage Query(HSMSHeader header, int timeout_ms)
		{
			// -1 selects the T6 default.
			if(timeout_ms == -1) // default-timeout
			{
				timeout_ms = (m_nT6 * 1000);
			}

			if(header == null)
			{
				log.Error("Header object is null. Query()");
				return null;
			}

			// A message that expects no reply returns null at once.
			if(!header.IsRequiredResponseMessage)
			{
				log.Warn(String.Format("This message doesn't have response message. please check protocol. {0}", header.ToString()));
				return null;
			}

			uint nSystemBytes = header.SystemBytes;
			// Number of polls. For example, 6000 ms / 5 ms = 1200 checks. The loop stops early
			// when the session closes.
			int nChkCnt = timeout_ms / Math.Max(1, m_nResponseMessageCheckPeriod);

			for(int i = 0; (i < nChkCnt) && !m_bReqCloseCurrentSession; i++)
			{
				// response_only keeps the peer's own primary with the same system bytes from being
				// taken as the reply. The reply stays in the queue.
				HSMSMessage r = GetRecvQueueMessage(nSystemBytes, true);
				if(r != null)
					return r;

				System.Threading.Thread.Sleep(m_nResponseMessageCheckPeriod);
			}
			return null;
		}
		#endregion

		#region [ Worker Methods ]
		/// <summary>
		/// Read n bytes.
		/// return read bytes length.
		/// </summary>
		protected int ReadStream(byte[] bytes, int offset, int len)
		{
			// While this flag is set, the timer counts T8. The read blocks until len bytes arrive
			// or the stream ends, so it can return fewer bytes.
			m_bOnReadFromStream = true;
			int nTot = 0;
			while(nTot < len)
			{
				int nRemain = len - nTot;
				int nRead = m_stream.Read(bytes, (offset + nTot), nRemain);
				
				if(nRead <= 0)
				{
					// if stream read fail
					break;
				}
				nTot += nRead;
			}

			m_bOnReadFromStream = false;
			this.m_nTOCountT8 = 0;
			return nTot;
		}
		/// <summary>
		/// Read up to len bytes in chunks, growing the result only as data arrives.
		/// </summary>
		private byte[] ReadStreamBytes(int len)
		{
			// Chunks are capped at 64 KiB, so memory grows with the bytes received, not with the
			// declared length.
			byte[] chunk = new byte[Math.Min(len, 64 * 1024)];
			using(MemoryStream ms = new MemoryStream())
			{
				int nTot = 0;
				while(nTot < len)
				{
					int nWant = Math.Min(chunk.Length, len - nTot);
					int nRead = ReadStream(chunk, 0, nWant);
					if(nRead <= 0)
						break;
					ms.Write(chunk, 0, nRead);
					nTot += nRead;
					// A short chunk means the stream ended, and the result comes back shorter than
					// len.
					if(nRead < nWant)
						break;
				}
				return ms.ToArray();
			}
		}
		protected UInt32 ReadStreamAsUInt32MSB()
		{
			// to read int(Big Endian) through little endian environment.
			int len = 4;
			byte[] buffer = new byte[len];

			if(this.ReadStream(buffer, 0, len) == len)
			{
				return BigEndianConverter.ToUInt32(buffer, 0);
			}

			// A short read returns 0. The caller then takes the short-packet path with nothing
			// more to read.
			return 0;
		}
		
		/// <summary>
		/// 송신 큐를 비움.
		/// </summary>
		protected bool SendPostQueue()
		{
			if(!m_stream.CanWrite)
			{
				log.Info("Stream Object Can't Writable Now... At SendPostQueue()");
				return false;
			}

			if(m_socket != null && !m_socket.Connected)
			{
				m_bReqCloseCurrentSession = true;
				return false;
			}

			HSMSMessage msg = null;
			bool bDequeued = false;

			m_PostQueueAsyncKey.WaitOne();
			if(bDequeued = (m_PostQueue.Count > 0))
			{
				msg = m_PostQueue.Dequeue();
			}
			m_PostQueueAsyncKey.Set();

			if(!bDequeued)
				return false;

			if(msg == null)
			{
				log.Error("SendPostQueue() dequeue object is null.");
				return false;
			}

			try
			{
                uint nMsgLength = (uint)(10 + msg.Length);
                msg.MessageLength = nMsgLength;
                
                byte[] lenBytes = msg.GetMessageLength();
                this.m_stream.Write(lenBytes, 0, lenBytes.Length);
                
				byte[] headerBytes = msg.Header.GetBytes();
                this.m_stream.Write(headerBytes, 0, headerBytes.Length);

				if(msg.Length > 0)
				{
					this.m_stream.Write(msg.Data, 0, msg.Length);
				}

				m_stream.Flush();

				msg.SendRecvCompleteTime = DateTime.Now;
				ProcessSentMessage(msg);
				m_nTotalSentMessage++;
				TotalSentSize += nMsgLength;
				
				this.OnHSMSMessageSent(msg);
			}
			catch(Exception err)
			{
				this.m_bReqCloseCurrentSession = true;
				log.Fatal(err.Message, err);
			}
			return true;
		}
		
		/// <summary>
		/// HSMS 메시지 리드.
		/// InBag : Length 1,2,3,4, header, data. (  4 + size )
		/// Read Header + data from socket buffer.
		/// return read bytes length.
		/// </summary>
		/// <param name="hsms_msg"></param>
		/// <returns></returns>
		protected int ReadReceiveBuffer(out HSMSMessage hsms_msg)
		{
			hsms_msg = null;

			if(m_socket == null || !m_socket.Connected)
				return -1;
			try
			{
				// Readable with zero bytes available means the peer closed.
				if(m_socket.Poll(1, SelectMode.SelectRead) && (m_socket.Available == 0))
				{
					// CONNECTION IS CLOSED!                    
					log.Error("Found disconnection on the reading the receive message.");
					return -1;
				}
			}
			catch(SocketException)
			{
				return -1;
			}

			// Nothing is read until 14 bytes are buffered. A smaller whole frame waits for more
			// data.
			if(m_socket.Available < 14)
			{
				return 0;
			}
	        
			int nTot = HSMSMessage.SZ_MESSAGE_LENGTH;
			uint rlen = ReadStreamAsUInt32MSB(); 

			// A length under 10 cannot hold a header. Its bytes are consumed and discarded, and
			// the total, always under 14, is ignored by the caller.
			if(rlen < 10)
			{
				log.Error(string.Format("RECV ShortPacket length = {0}", rlen));
				byte[] rShortPacket = new byte[rlen];
				nTot += ReadStream(rShortPacket, 0, (int)rlen);

				return nTot;
			}
			// Lengths over 65535 are only logged, and the message is still read.
			if(rlen > ushort.MaxValue)
			{
				log.Warn(string.Format("RECV HeavyPacket length = {0}", rlen));
			}

			byte[] rHeader = new byte[10];
			int nRead;
			if((nRead = ReadStream(rHeader, 0, rHeader.Length)) != 10)
			{
				log.Error(string.Format("RECV Error on read header bytes. read/length = {0}/{1}", nTot, 4));
				return (nTot + nRead);
			}
			
			nTot += nRead;

			// Keeps the data length within int for the cast below.
			if(rlen - 10 > int.MaxValue)
			{
				log.Error(string.Format("RECV Error on read text bytes. length = {0}", rlen - 10));
				return -1;
			}
			int nDataLen = (int)(rlen - 10);
			byte[] rbyteString = ReadStreamBytes(nDataLen);
			// A short data read returns -1, which ends the session.
			if((nRead = rbyteString.Length) != nDataLen)
			{
				log.Error(string.Format("RECV Error on read text bytes. read/length = {0}/{1}", nTot, nDataLen));
				return -1;
			}
			nTot += nRead;

			hsms_msg = new HSMSMessage();
            // MessageLength is the wire length: 10 header bytes plus data.
            hsms_msg.MessageLength = rlen;
            hsms_msg.Header.Parse(rHeader, 0);
            hsms_msg.Data = rbyteString;

			return nTot;
		}
		/// <summary>
		/// 수신 메시지를 확인.
		/// </summary>
		/// <param name="rcv_msg"></param>
		protected bool CheckReceiveMessage(HSMSMessage rcv_msg)
		{
			HSMSMessage nackResponse = null;
			// Checks run in order: PType, SType range, selection state, open transaction. A
			// Reject.req carries the offending PType or SType in Byte2 and the reason in Byte3.
			if(rcv_msg.Header.PType != 0)
			{
				// Not Supported Ptype
				nackResponse = rcv_msg.CreateResponseMessage();
				nackResponse.Header.SType = HSMSLib.STYPE_REJECT_REQ;
				nackResponse.Header.Byte2 = rcv_msg.Header.PType;
				nackResponse.Header.Byte3 = HSMSLib.REJECT_REASON_PTYPE;
			}
			else if(rcv_msg.Header.SType > HSMSLib.STYPE_SEPARATE_REQ)
			{
				// Not Supported Stype
				nackResponse = rcv_msg.CreateResponseMessage();
				nackResponse.Header.SType = HSMSLib.STYPE_REJECT_REQ;
				nackResponse.Header.Byte2 = rcv_msg.Header.SType;
				nackResponse.Header.Byte3 = HSMSLib.REJECT_REASON_STYPE;
			}
			else if(
				m_nConnectionState != HSMSLib.CONNECTED_SELECTED &&
				rcv_msg.Header.SType != HSMSLib.STYPE_SELECT_REQ	&&
				rcv_msg.Header.SType != HSMSLib.STYPE_SELECT_RES &&
				rcv_msg.Header.SType != HSMSLib.STYPE_LINKTEST_REQ &&
				rcv_msg.Header.SType != HSMSLib.STYPE_LINKTEST_RES
				)
			{
				// Not Selected
				nackResponse = rcv_msg.CreateResponseMessage();
				nackResponse.Header.SType = HSMSLib.STYPE_REJECT_REQ;
				nackResponse.Header.Byte2 = rcv_msg.Header.SType;
				nackResponse.Header.Byte3 = HSMSLib.REJECT_REASON_ENTITY_NOT_SELECTED;
			}
			else if(rcv_msg.Header.IsSecsMessage && rcv_msg.Header.IsResponseMessage)
			{				
				// Data Message - Transaction Not Open
				HSMSMessage sent = GetSentQueueMessage(rcv_msg.Header.SystemBytes);
				if(sent == null)
				{
					nackResponse = rcv_msg.CreateResponseMessage();
					nackResponse.Header.SType = HSMSLib.STYPE_REJECT_REQ;
					nackResponse.Header.Byte2 = rcv_msg.Header.SType;
					nackResponse.Header.Byte3 = HSMSLib.REJECT_REASON_TRANSACTION_NOT_OPEN;
				}
			}

			// Rejected messages are queued too. Post accepts a Reject.req, which counts as a
			// reply, only when its primary is in the receive queue.
			this.m_RecvMsgQueueAsyncKey.WaitOne();
			m_RecvMsgQueue.Add(rcv_msg);
			this.m_RecvMsgQueueAsyncKey.Set();
			
			rcv_msg.SendRecvCompleteTime = DateTime.Now;
			rcv_msg.IsRecvMessage = true;

			this.m_nTotalRecvMessage ++;
			TotalRecvSize += 10 + rcv_msg.Length;

			if(nackResponse != null)
			{
				Post(nackResponse);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Sent Message 후처리 함수.
		/// </summary>
		/// <param name="msg"></param>
		/// <returns></returns>
		protected int ProcessSentMessage(HSMSMessage msg)
		{
			// Only PType 0 messages are tracked.
			if(msg.Header.PType != 0) // ptype = 0 data, 1+ not supported
				return -1;

			if(msg.Header.IsRequiredResponseMessage)
			{
				// Only messages expecting a reply, and not spooled, wait in the sent queue for
				// T3/T6 and for matching.
				if(!msg.Header.IsSpoolingData)
				{
					this.m_SentMsgQueueAsyncKey.WaitOne();
					m_SentMsgQueue.Add(msg);
					this.m_SentMsgQueueAsyncKey.Set();
				}
			}
			
			// Once its reply has gone out, the primary leaves the receive queue.
			if(msg.Header.IsResponseMessage)
			{
				if(!RemoveRecvQueueMessage(msg.Header.SystemBytes))
				{
					log.ErrorFormat("Not found RecvMessage in Queue : {0}", msg.Header.SystemBytes);
				}
			}

			return 0;
		}

		/// <summary>
		/// Recv Message 후처리 함수.
		/// </summary>
		/// <param name="rcv_msg"></param>
		/// <returns></returns>
		protected int ProcessReceivedMessage(HSMSMessage rcv_msg)
		{	
			try
			{	
				HSMSHeader hd = rcv_msg.Header;
                
				HSMSMessageEventArgs args = new HSMSMessageEventArgs();
				args.Message = rcv_msg;
				// Looked up before the sent entry is removed below.
				args.LinkedMessage = GetSentQueueMessage(rcv_msg.Header.SystemBytes);
			
				HSMSMessage reply = null;
				if(hd.SType ==  STYPE_SELECT_REQ)
				{
					reply = rcv_msg.CreateResponseMessage();
					reply.Header.SType = STYPE_SELECT_RES;
					if(m_nConnectionState == HSMSLib.CONNECTED_SELECTED)
					{
						reply.Header.Byte3 = HSMSLib.SELECT_RST_ALREADY_ACTIVE;
					}
					else
					{
						reply.Header.Byte3 = HSMSLib.SELECT_RST_ESTABLISHED;
					}
					Post(reply);
					// Cleared so the common post below does not send the Select.rsp twice.
					reply = null;
					args.IsProcessed = true;
					ChangeConnectionState(CONNECTED_SELECTED);
				}
				else if(rcv_msg.Header.SType == STYPE_DESELECT_REQ)
				{
					reply = rcv_msg.CreateResponseMessage();
					reply.Header.SType = STYPE_DESELECT_RES;
					if(m_nConnectionState == HSMSLib.CONNECTED_NOT_SELECTED)
					{
						reply.Header.Byte3 = HSMSLib.DESELECT_RST_COMM_NOT_ESTABLISHED;
					}
					else
					{
						reply.Header.Byte3 = HSMSLib.DESELECT_RST_COMM_END;
					}
					
					args.IsProcessed = true;
					// The Deselect.rsp is posted at the end, after the handlers run.
					ChangeConnectionState(CONNECTED_NOT_SELECTED);
				}
				else if(rcv_msg.Header.SType == STYPE_LINKTEST_REQ)
				{
					reply = rcv_msg.CreateResponseMessage();
					reply.Header.SType = STYPE_LINKTEST_RES;
					args.IsProcessed = true;
				}
				else if(rcv_msg.Header.SType == STYPE_LINKTEST_RES)
				{
					this.LastLinkTestTime = DateTime.Now;
					this.IsLinkTestActived = false;
				}
				
				switch(hd.SType)
				{
					case STYPE_SELECT_RES :
						if(hd.Byte3 == HSMSLib.SELECT_RST_ESTABLISHED || hd.Byte3 == HSMSLib.SELECT_RST_ALREADY_ACTIVE)
						{
							ChangeConnectionState(CONNECTED_SELECTED);
						}
						break;
					case STYPE_DESELECT_RES :
						if(hd.Byte3 == HSMSLib.DESELECT_RST_COMM_END || hd.Byte3 == HSMSLib.DESELECT_RST_COMM_NOT_ESTABLISHED)
						{
							ChangeConnectionState(CONNECTED_NOT_SELECTED);
						}
						break;
					case STYPE_REJECT_REQ :
						log.Error(string.Format("Rejected Message : {0}", hd.ToString()));
						OnHSMSMessageRejected(rcv_msg);
						break;
					case STYPE_SEPARATE_REQ :
						ChangeConnectionState(CONNECTED_NOT_SELECTED);
						break;
				}
				// Handlers see the message before its sent entry is removed and before any reply
				// is posted.
				OnHSMSMessageReceived(args);
				if(rcv_msg.Header.IsResponseMessage)
				{
					if(!RemoveSentQueueMessage(rcv_msg.Header.SystemBytes))
					{
						log.Error(string.Format("Not found SentMessage in Queue : {0}", rcv_msg.Header.SystemBytes));
					}
				}

				if(reply != null)
				{
					Post(reply);
				}
			}
			catch(Exception err)
			{
				log.Fatal(err.Message, err);
			}
			return 0;
		}

		/// <summary>
		/// Connection State 가 변화가 있을 때의 이벤트.
		/// </summary>
		protected void OnConnectionStateChanged(int prev_state, int next_state)
		{
			if(prev_state == next_state)
			{
				log.Debug("Previous and Next State are same. Ignore ConnectionStateChanged event.");
				return;
			}

			// The only place the state changes. Equal states raise no event.
			m_nConnectionState = next_state;
			log.InfoFormat("HSMS Connection State Is Changed : {0} -> {1}", prev_state, next_state);

			RaiseEvent(() => { if(ConnectionStateChanged != null) ConnectionStateChanged(prev_state, next_state); });
		}
		/// <summary>
		/// 메시지 거부 수신시 핸들러.
		/// </summary>
		protected void OnHSMSMessageRejected(HSMSMessage rejected)
		{
			log.DebugFormat("HSMS Message Is Rejected : {0}", rejected.ToString());
			RaiseEvent(() => { if(HSMSMessageRejected != null) HSMSMessageRejected(rejected); });
		}
		/// <summary>
		/// 타임아웃 핸들러.
		/// </summary>
		protected void OnHSMSTimeOutOccured(int type, double nTimeSec, HSMSHeader hd)
		{
			log.DebugFormat("Occured HSMS Timeout : type{0}, time-sec{1}", type, nTimeSec);
			RaiseEvent(() => { if(HSMSTimeOutOccured != null) HSMSTimeOutOccured(type, nTimeSec, hd); });
		}
		/// <summary>
		/// 메시지 수신시 핸들러.
		/// </summary>
		protected void OnHSMSMessageReceived(HSMSMessageEventArgs args)
		{
			if(args.Message.Header.SType == STYPE_SELECT_REQ)
				log.Info("Received Select Request.");
			else if(args.Message.Header.SType == STYPE_DESELECT_REQ)
				log.Info("Received Deselect Request.");
			else if(args.Message.Header.SType == STYPE_LINKTEST_REQ)
				log.Info("Received LinkTest Request.");
			else if(args.Message.Header.SType == STYPE_LINKTEST_RES)
				log.Info("Received LinkTest Response.");
			else if(args.Message.Header.SType == STYPE_REJECT_REQ)
				log.Info("Received Reject Request.");
			else if(args.Message.Header.SType == STYPE_SEPARATE_REQ)
				log.Info("Received Separate Request.");

			log.InfoFormat("<<< Received HSMS Message <<< : {0}", args.Message.ToString());
			
			if(args.Message.Data.Length > 0)
			{
				log.DebugFormat("<<<< HSMS Data [{0}] <<<<\r\n{1}", args.Message.Data.Length, 
					Helper.GetFormattedHexString(args.Message.Data, 0, -1, 16, 4, "\r\n", "  ", "-", "    "));
			}

			RaiseEvent(() => { if(HSMSMessageReceived != null) HSMSMessageReceived(args); });
		}
		/// <summary>
		/// 메시지 송신시 핸들러.
		/// </summary>
		protected void OnHSMSMessageSent(HSMSMessage msg)
		{
			if(msg.Header.SType == STYPE_SELECT_RES)
				log.Info("Sent Select Response.");
			else if(msg.Header.SType == STYPE_DESELECT_RES)
				log.Info("Sent Deselect Response.");
			else if(msg.Header.SType == STYPE_LINKTEST_RES)
				log.Info("Sent LinkTest Response.");
			else if(msg.Header.SType == STYPE_REJECT_REQ)
				log.Info("Sent Reject Request.");
			else if(msg.Header.SType == STYPE_SEPARATE_REQ)
				log.Info("Sent Separate Request.");
			log.InfoFormat(">>> Sent HSMS Message >>> : {0}", msg.ToString());
			
			if(msg.Data.Length > 0)
			{
				log.DebugFormat(">>>> HSMS Data [{0}] >>>>\r\n{1}", msg.Data.Length,
					Helper.GetFormattedHexString(msg.Data, 0, -1, 16, 4, "\r\n", "  ", "-", "    "));
			}
			
			RaiseEvent(() => { if(HSMSMessageSent != null) HSMSMessageSent(msg); });
		}
		/// <summary>
		/// 메시지 예약시 핸들러.
		/// </summary>
		protected void OnHSMSMessageQueued(HSMSMessage msg)
		{
			log.InfoFormat("Queued HSMS Message : {0}", msg.ToString());
			RaiseEvent(() => { if(HSMSMessageQueued != null) HSMSMessageQueued(msg); });
		}
		/// <summary>
		/// Listening 상태가 변화가 있을 때의 이벤트.
		/// </summary>
		/// <param name="listen"></param>
		protected void OnListeningStateChanged(bool listen)
		{
			IsListeningNow = listen;
			log.InfoFormat("Listening State Changed : {0}", ((listen) ? "Open" : "Close"));
			// Raised directly, not through RaiseEvent, so a handler's exception reaches the
			// calling thread.
			if(ListeningStateChanged != null)
			{
				ListeningStateChanged(listen);
			}
		}
		/// <summary>
		/// Send 스레드의 IsAlive 상태의 변화가 있을 때의 이벤트.
		/// </summary>
		/// <param name="working"></param>
		protected void OnThreadStateChanged(bool working)
		{
			log.InfoFormat("Thread State Changed : {0}", ((working) ? "Working" : "Stop"));
			if(ThreadStateChanged != null)
			{
				ThreadStateChanged(working);
			}
		}

		/// <summary>
		/// Raises an event : on a pool thread when m_bUseNewThreadForCallbackEvent is set, else on this thread.
		/// A handler's exception is logged.
		/// </summary>
		/// <param name="raise"></param>
		protected void RaiseEvent(Action raise)
		{
			try
			{
				// On a pool thread the caller does not wait, and handlers may run out of order.
				if(m_bUseNewThreadForCallbackEvent)
				{
					System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback((s) =>
					{
						try
						{
							raise();
						}
						catch(Exception err)
						{
							log.Fatal(err.Message, err);
						}
					}));
				}
				else
				{
					raise();
				}
			}
			catch(Exception err)
			{
				log.Fatal(err.Message, err);
			}
		}
		/// <summary>
		/// Connection State 변화 시도.
		/// </summary>
		/// <param name="next_state"></param>
		protected void ChangeConnectionState(int next_state)
		{
			OnConnectionStateChanged(m_nConnectionState, next_state);
		}

		/// <summary>
		/// 송신 완료 큐에서 메시지 획득.
		/// </summary>
		/// <param name="sent_system_bytes"></param>
		/// <returns></returns>
		protected HSMSMessage GetSentQueueMessage(uint sent_system_bytes)
		{
			HSMSMessage rc = null;
			
			this.m_SentMsgQueueAsyncKey.WaitOne();
			for(int i = 0; i < m_SentMsgQueue.Count; i++)
			{
				if(m_SentMsgQueue[i] != null && m_SentMsgQueue[i].Header != null && m_SentMsgQueue[i].Header.SystemBytes == sent_system_bytes)
				{
					rc = m_SentMsgQueue[i];
					break;
				}
			}
			this.m_SentMsgQueueAsyncKey.Set();

			return rc;
		}

		/// <summary>
		/// 송신 완료 큐에서 메시지 제거.
		/// </summary>
		/// <param name="sent_system_bytes"></param>
		/// <returns></returns>
		protected bool RemoveSentQueueMessage(uint sent_system_bytes)
		{
			bool rc = false;
			this.m_SentMsgQueueAsyncKey.WaitOne();
			for(int i = 0; i < m_SentMsgQueue.Count; i++)
			{
				if(m_SentMsgQueue[i] != null && m_SentMsgQueue[i].Header != null && m_SentMsgQueue[i].Header.SystemBytes == sent_system_bytes)
				{
					m_SentMsgQueue.RemoveAt(i);
					rc = true;
					break;
				}
			}
			this.m_SentMsgQueueAsyncKey.Set();

			return rc;
		}

		/// <summary>
		/// 수신 완료 큐에서 메시지 획득.
		/// </summary>
		/// <param name="sent_system_bytes"></param>
		/// <param name="response_only">the peer's primary of the same system bytes is not a reply.</param>
		/// <returns></returns>
		protected HSMSMessage GetRecvQueueMessage(uint sent_system_bytes, bool response_only = false)
		{
			HSMSMessage rc = null;
			
			this.m_RecvMsgQueueAsyncKey.WaitOne();
			for(int i = 0; i < m_RecvMsgQueue.Count; i++)
			{
				if(m_RecvMsgQueue[i] != null && m_RecvMsgQueue[i].Header != null && m_RecvMsgQueue[i].Header.SystemBytes == sent_system_bytes
					&& (!response_only || m_RecvMsgQueue[i].Header.IsResponseMessage))
				{
					rc = m_RecvMsgQueue[i];
					break;
				}
			}
			this.m_RecvMsgQueueAsyncKey.Set();

			return rc;
		}

		/// <summary>
		/// 수신 완료 큐에서 메시지 제거.
		/// </summary>
		/// <param name="sent_system_bytes"></param>
		/// <returns></returns>
		protected bool RemoveRecvQueueMessage(uint sent_system_bytes)
		{
			this.m_RecvMsgQueueAsyncKey.WaitOne();
			bool rc = false;
			for(int i = 0; i < m_RecvMsgQueue.Count; i++)
			{
				if(m_RecvMsgQueue[i] != null && m_RecvMsgQueue[i].Header != null && m_RecvMsgQueue[i].Header.SystemBytes == sent_system_bytes)
				{
					m_RecvMsgQueue.RemoveAt(i);
					rc = true;
					break;
				}
			}
			this.m_RecvMsgQueueAsyncKey.Set();

			if(!rc)
			{
				log.WarnFormat("Failed to RemoveRecvQueueMessage : SystemBytes({0:#,##0})", sent_system_bytes);
			}

			return rc;
		}

		/// <summary>
		/// 수신 완료 큐 안의 메시지들 중, 생명주기를 넘어간 것을 지움 실행.
		/// </summary>
		/// <returns></returns>
		protected bool CleanUpRecvQueueLifeOverMessage()
		{
			this.m_RecvMsgQueueAsyncKey.WaitOne();
			// The lifetime has a 15 s floor. Expired messages are removed whether or not they were
			// answered. The reverse loop keeps RemoveAt indexes valid.
			int nRealLifeTimeSec = Math.Max(15, m_nRecvMessageLifeTimeSec);
			bool bRemoveChkFlag = false;

            for(int i = m_RecvMsgQueue.Count - 1; i >= 0; i--)
			{
				if(m_RecvMsgQueue[i] == null)
				{
                    continue;
                }

				double elapsedSeconds = m_RecvMsgQueue[i].GetElapseTime();
				if(elapsedSeconds >= nRealLifeTimeSec)
				{
					m_RecvMsgQueue.RemoveAt(i);
					bRemoveChkFlag = true;
				}
			}
			this.m_RecvMsgQueueAsyncKey.Set();

			if(bRemoveChkFlag)
			{
				log.Info("clear RecvQueue's items that over the life time.");
			}

			return true;
		}

		/// <summary>
		/// Queue's Clear.
		/// </summary>
		public bool ClearQueue()
		{
			log.Info("Before Clear Queue.");
			// Runs before any queue is emptied, so handlers can still read the queues, for example
			// through PopOutAllTheQueuedMessages.
			if(this.BeforeClearQueueData != null)
			{
				this.BeforeClearQueueData(this);
			}

			log.Info("Clear Queue.");
			m_PostQueueAsyncKey.WaitOne();
			m_PostQueue.Clear();
			m_PostQueueAsyncKey.Set();
			
			m_SentMsgQueueAsyncKey.WaitOne();
			m_SentMsgQueue.Clear();
			m_SentMsgQueueAsyncKey.Set();
			
			m_RecvMsgQueueAsyncKey.WaitOne();
			m_RecvMsgQueue.Clear();
			m_RecvMsgQueueAsyncKey.Set();

			return true;
		}
		#endregion

		/// <summary>
		/// Link-Test 를 패킷.
		/// </summary>
		public void LinkTestReq()
		{
			log.Info("Send LinkTest Request.");
			HSMSMessage msg = new HSMSMessage();
			msg.Header.PType = HSMSLib.STYPE_DATA_MESSAGE;
			msg.Header.SType = HSMSLib.STYPE_LINKTEST_REQ;
			msg.Header.Byte2 = 0;
			msg.Header.Byte3 = 0;
			// Post keeps SessionID 0xFFFF. The system bytes come from the counter.
			msg.Header.SessionID = 0xffff;
			m_nLinkTestAcc ++;
			
			Post(msg);
		}
		/// <summary>
		/// Select 를 패킷.
		/// </summary>
		public void SelectReq()
		{
			log.Info("Send Select Request.");
			HSMSMessage msg = new HSMSMessage();
			msg.Header.PType = HSMSLib.STYPE_DATA_MESSAGE;
			msg.Header.SType = HSMSLib.STYPE_SELECT_REQ;
			// The value is non-zero, so Post leaves it in place.
			msg.Header.SystemBytes = 0x7f000000;
			Post(msg);
		}
		/// <summary>
		/// Deselect 를 패킷.
		/// </summary>
		public void DeselectReq()
		{
			log.Info("Send Deselect Request.");
			HSMSMessage msg = new HSMSMessage();
			msg.Header.PType = HSMSLib.STYPE_DATA_MESSAGE;
			msg.Header.SType = HSMSLib.STYPE_DESELECT_REQ;
			// SessionID and system bytes are filled in by Post.
			Post(msg);
		}

		/// <summary>
		/// Separate 를 패킷.
		/// </summary>
		public void SeparateReq()
		{
			log.Info("Send Separate Request.");
			HSMSMessage msg = new HSMSMessage();
			msg.Header.PType = HSMSLib.STYPE_DATA_MESSAGE;
			msg.Header.SType = HSMSLib.STYPE_SEPARATE_REQ;
			// SType 9 expects no reply, so it never enters the sent queue.
			Post(msg);
		}

		/// <summary>
		/// Connection State에 따른 문자열 반환.
		/// </summary>
		/// <returns></returns>
		public virtual string GetConnectionStateMessage()
		{
			switch(ConnectionState)
			{
				case NOT_CONNECTED :
					return "Disconnected";   
				case CONNECTED_NOT_SELECTED :
					return "Connected(NotSelected)"; 
				case CONNECTED_SELECTED :
					return "Connected(Selected)"; 
			}
			return "Unknown";
		}

		/// <summary>
		/// HSMS 통신간의 통계적 수치를 초기화.
		/// </summary>
		public void ResetCount()
		{
			TotalSentMessage = 0; // total count data that sent message
			TotalRecvMessage = 0; // total count data that recv message
			TotalRecvSize = 0;
			TotalSentSize = 0;
		}
	}
}
