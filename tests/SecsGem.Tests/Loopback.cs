using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Semi.Gem;
using Semi.Gem.Item;
using Semi.Gem.State;
using Semi.Secs;
using Semi.Secs.Items;

namespace SecsGem.Tests
{
    public static class Loopback
    {
        /// <summary>
        /// Milliseconds, used both as the polling deadline and as the host's reply timeout.
        /// </summary>
        public const int Timeout = 5000;

        /// <summary>
        /// Binding port 0 makes the OS pick an unused port; the listener is stopped before
        /// returning, so the caller can bind that port itself.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Polls every 10 ms. The condition is tested before the deadline, so an already true
        /// condition returns true even with a timeout of 0; otherwise it returns false once the
        /// deadline has passed.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int timeout_ms = Timeout)
        {
            var until = DateTime.Now.AddMilliseconds(timeout_ms);
            while (!condition())
            {
                if (DateTime.Now > until)
                    return false;
                Thread.Sleep(10);
            }
            return true;
        }

        public static string TempDb()
        {
            // The "N" format gives 32 hex digits without hyphens, so each call yields a distinct
            // file name in the temp folder.
            return Path.Combine(Path.GetTempPath(), "GemLink-" + Guid.NewGuid().ToString("N") + ".db");
        }

        public static HSMSLib ActiveHsms(int port, ushort session_id = 0)
        {
            var hsms = new HSMSLib { ConnAddr = "127.0.0.1", ConnPort = port, IsActiveMode = true, SessionID = session_id, T5 = 1 };
            return hsms;
        }

        public static SECS2Message Message(byte stream, byte function, IDataItem data, bool wbit = true)
        {
            var msg = new SECS2Message(stream, function, wbit);
            msg.SetData(data);
            return msg;
        }
    }

    /// <summary>
    /// An equipment program as its users write it: a GemBase subclass whose hooks answer.
    /// </summary>
    public class TestEquipment : GemBase
    {
        public readonly List<string> Hooks = new List<string>();
        public readonly List<string> Logs = new List<string>();
        public object LastArg;

        public TestEquipment(string db_path)
        {
            m_gemDB.Path = db_path;
            m_gemDB.Create();
            m_commonDict.MDLN.Data.Value = "MDLN-1";
            m_commonDict.SOFTREV.Data.Value = "1.0.0";
        }

        public bool HasHook(string name)
        {
            lock (Hooks) return Hooks.Contains(name);
        }

        private void Hook(string name, SECS2Message rep_msg, object arg)
        {
            LastArg = arg;
            // A message with an even function number is filled with a single binary 0 and posted;
            // a message with an odd function number is only recorded.
            if (rep_msg.Secs2Function % 2 == 0)
            {
                rep_msg.SetData(new DataItemBinary(0));
                PostMessage(rep_msg);
            }
            // The name is added after the post, so once HasHook reports it, any reply has already
            // been handed to PostMessage.
            lock (Hooks) Hooks.Add(name);
        }

        /// <summary>
        /// S1F2 keeps the message itself in LastArg and posts nothing.
        /// </summary>
        protected override void ReceiveS1F2(SECS2Message m) { LastArg = m; lock (Hooks) Hooks.Add("S1F2"); }
        protected override void ReceiveS1F15(SECS2Message m) { Hook("S1F15", m, null); }
        protected override void ReceiveS1F17(SECS2Message m) { Hook("S1F17", m, null); }
        protected override void ReceiveS2F41(SECS2Message m, RemoteCommandArgs a) { Hook("S2F41", m, a); }
        protected override void ReceiveS2F49(SECS2Message m, RemoteCommandArgs a) { Hook("S2F49", m, a); }
        protected override void ReceiveS3F41(SECS2Message m, CarrierActionArgs a) { Hook("S3F41", m, a); }
        protected override void ReceiveS14F9(SECS2Message m, CreateObjectArgs a) { Hook("S14F9", m, a); }
        protected override void ReceiveS16F15(SECS2Message m, PRJobMultiCreateArgs a) { Hook("S16F15", m, a); }
        protected override void ReceiveS16F19(SECS2Message m) { Hook("S16F19", m, null); }
        protected override void ReceiveS16F21(SECS2Message m) { Hook("S16F21", m, null); }

        /// <summary>
        /// All three log levels land in one list, in arrival order.
        /// </summary>
        public override void LogNormal(string strLog) { lock (Logs) Logs.Add(strLog); }
        public override void LogWarning(string strLog) { lock (Logs) Logs.Add(strLog); }
        public override void LogError(string strLog, uint nErrorCode = 0, bool bWarning = false) { lock (Logs) Logs.Add(strLog); }
    }

    /// <summary>
    /// A passive equipment and an active SECS2Lib host joined over 127.0.0.1.
    /// </summary>
    public sealed class Link : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the port and database path exist
        /// before the equipment is created.
        /// </summary>
        public readonly int Port = Loopback.FreePort();
        public readonly string DbPath = Loopback.TempDb();
        public readonly TestEquipment Eqp;
        public readonly SECS2Lib Host = new SECS2Lib();
        public readonly List<SECS2Message> HostReceived = new List<SECS2Message>();
        /// <summary>
        /// The host's answer to a primary of the equipment (null: no answer).
        /// </summary>
        public Func<SECS2Message, IDataItem> HostAnswer;

        public Link(bool establish = true, ushort host_session_id = 0, TestEquipment eqp = null)
        {
            // A supplied equipment is used as given and is not pointed at DbPath.
            Eqp = eqp ?? new TestEquipment(DbPath);
            Eqp.SetPassiveMode(Port, 0, 120);
            Assert(Eqp.Open());
            // The host connects only after the equipment listens, so the active open does not hit
            // a closed port.
            Assert(Loopback.WaitFor(() => Eqp.m_hsmsLib.IsListeningNow));

            var hsms = Loopback.ActiveHsms(Port, host_session_id);
            Host.SetHSMSLib(hsms);
            Host.SECS2MessageReceived += OnHostReceived;
            Assert(hsms.Open());
            Assert(Loopback.WaitFor(() => hsms.IsSelected && Eqp.m_hsmsLib.IsSelected));

            if (establish)
            {
                // A null reply to S1F13 fails the assertion and aborts construction.
                Assert(Query(1, 13, new DataList()) != null);
                Assert(Loopback.WaitFor(() => Eqp.svidCommState.Data.Value == eCommState.Communicating));
            }
        }

        private void OnHostReceived(SECS2MessageEventArgs args)
        {
            var msg = args.Secs2Message;
            lock (HostReceived) HostReceived.Add(msg);
            var answer = HostAnswer;
            // HostAnswer is asked only for messages that expect a reply; a null answer means no
            // reply is sent.
            var data = (answer != null && msg.Header.IsRequiredResponseMessage) ? answer(msg) : null;
            if (data != null)
            {
                // The reply is created from the received primary, so it answers that specific
                // message.
                var reply = SECS2Message.CreateResponseMessage(msg);
                reply.SetData(data);
                Host.PostMessage(reply);
            }
        }

        public int CountReceived(int stream, int function)
        {
            // Counts every stored match, so a message sent twice counts as 2.
            lock (HostReceived) return HostReceived.FindAll(x => x.Secs2Stream == stream && x.Secs2Function == function).Count;
        }

        private static void Assert(bool condition)
        {
            // A false condition throws an xunit failure, which ends the constructor or test.
            Xunit.Assert.True(condition);
        }

        public SECS2Message Query(byte stream, byte function, IDataItem data)
        {
            return Host.QueryMessage(Loopback.Message(stream, function, data), Loopback.Timeout);
        }

        /// <summary>
        /// Waits for a message from the equipment that the host did not ask for.
        /// </summary>
        public SECS2Message WaitReceived(int stream, int function, int timeout_ms = Loopback.Timeout)
        {
            SECS2Message found = null;
            // WaitFor's result is ignored; on timeout found stays null. The first match is
            // returned and left in the list, so repeated calls give the same message.
            Loopback.WaitFor(() =>
            {
                lock (HostReceived)
                    found = HostReceived.Find(x => x.Secs2Stream == stream && x.Secs2Function == function);
                return found != null;
            }, timeout_ms);
            return found;
        }

        public void Dispose()
        {
            // The host side closes first, then the equipment, and only then is the database file
            // deleted.
            Host.HSMSLib.Close();
            Eqp.Close();
            File.Delete(DbPath);
        }
    }
}
