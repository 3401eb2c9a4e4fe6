/*
 * Exercises the HSMS link layer over loopback TCP by pairing HSMSLib entities with a hand-driven
 * raw peer that writes and reads length-prefixed frames directly. Connect, Send, Read and Expect
 * form that peer. Expect skips any frame whose SType is not the one awaited, so the entity's own
 * link tests do not disturb a test. The tests cover header byte layout, the passive side's answers
 * and rejects, active-mode retry, T3 and T7 timeouts, link-test timing, the events raised around
 * Post and Query, and the SECS2Lib layer on top. Each test opens its entities, waits for state
 * through Loopback.WaitFor, and closes them in finally so the port is released even when an
 * assertion fails.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Semi.Secs;
using Semi.Secs.Data;
using Semi.Secs.Items;
using Semi.Secs.Utils;
using Xunit;

namespace SecsGem.Tests
{
    public class HsmsTests
    {
        #region raw HSMS peer
        /// <summary>
        /// Opens a plain TCP connection to the entity. The receive timeout makes a blocking Receive
        /// in Read throw a SocketException instead of hanging when the entity stays silent.
        /// </summary>
        private static Socket Connect(int port)
        {
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.ReceiveTimeout = Loopback.Timeout;
            socket.Connect(IPAddress.Loopback, port);
            return socket;
        }

        /// <summary>
        /// Builds one frame: a 4-byte big-endian length that counts the 10-byte header plus the
        /// data, then the header, then the data. A header-only control message therefore goes out
        /// as length 10 followed by 10 bytes, 14 bytes in all. Null data is sent as empty.
        /// </summary>
        private static void Send(Socket socket, HSMSHeader header, byte[] data = null)
        {
            data = data ?? new byte[0];
            var frame = new List<byte>(BigEndianConverter.GetBytes((uint)(10 + data.Length)));
            frame.AddRange(header.GetBytes());
            frame.AddRange(data);
            socket.Send(frame.ToArray());
        }

        /// <summary>
        /// Loops because Receive may return fewer bytes than asked for.
        /// </summary>
        private static byte[] Read(Socket socket, int length)
        {
            var bytes = new byte[length];
            for (int read = 0; read < length; )
            {
                int n = socket.Receive(bytes, read, length - read, SocketFlags.None);
                // Receive returning 0 on a stream socket means the remote side closed. Null lets
                // callers tell a close apart from a full read.
                if (n == 0)
                    return null;
                read += n;
            }
            return bytes;
        }

        /// <summary>
        /// Reads frames up to the first of the given SType (the entity's own Linktest.req are skipped).
        /// </summary>
        private static HSMSHeader Expect(Socket socket, byte stype)
        {
            while (true)
            {
                // Reads the length prefix and then the whole message body. Parse takes the header
                // from offset 0 of the body, and any data bytes after the header are dropped.
                var length = BigEndianConverter.ToUInt32(Read(socket, 4), 0);
                var header = new HSMSHeader();
                header.Parse(Read(socket, (int)length), 0);
                if (header.SType == stype)
                    return header;
            }
        }

        /// <summary>
        /// Reads frames until the entity closes the connection.
        /// </summary>
        private static bool ClosedByEntity(Socket socket)
        {
            // Drains whole frames until Read reports a close, so it can only return true. If the
            // entity keeps the link open past the receive timeout, Receive throws and the test
            // fails through the exception.
            for (byte[] length; (length = Read(socket, 4)) != null; )
                Read(socket, (int)BigEndianConverter.ToUInt32(length, 0));
            return true;
        }

        private static HSMSHeader Control(byte stype, uint system_bytes)
        {
            // Control headers use session ID 0xFFFF and leave stream and function unset.
            return new HSMSHeader { SessionID = 0xFFFF, SType = stype, SystemBytes = system_bytes };
        }

        private static HSMSHeader Data(int stream, int function, bool wbit, uint system_bytes)
        {
            // Data headers keep the default session ID, PType and SType. Header_FollowsE37 shows
            // the PType and SType bytes come out as zero.
            return new HSMSHeader { SecsStream = stream, SecsFunction = function, IsWbit = wbit, SystemBytes = system_bytes };
        }
        #endregion

        private static HSMSLib NewPassive(int port)
        {
            // T5 is set to 1 so that waits governed by that timer stay short in tests.
            return new HSMSLib { ConnPort = port, IsActiveMode = false, T5 = 1 };
        }

        private static HSMSLib Listen(HSMSLib hsms)
        {
            // Open must succeed and listening must be up before a peer connects, or Connect would
            // be refused.
            Assert.True(hsms.Open());
            Assert.True(Loopback.WaitFor(() => hsms.IsListeningNow));
            return hsms;
        }

        [Fact]
        public void Header_FollowsE37()
        {
            // Byte 2 is 0x86 because the W-bit (0x80) is combined with stream 6. Function 11
            // follows, then PType 0 and SType 0, then system bytes 0x01020304 in big-endian order.
            var header = Data(6, 11, true, 0x01020304);
            header.SessionID = 0x0A0B;
            Assert.Equal(new byte[] { 0x0A, 0x0B, 0x86, 11, 0, 0, 1, 2, 3, 4 }, header.GetBytes());
            Assert.True(header.IsRequiredResponseMessage);

            // CloneForRes keeps the session ID and system bytes, clears the W-bit (0x86 becomes
            // 0x06) and turns function 11 into 12.
            var reply = header.CloneForRes();
            Assert.Equal(new byte[] { 0x0A, 0x0B, 0x06, 12, 0, 0, 1, 2, 3, 4 }, reply.GetBytes());
            Assert.True(reply.IsResponseMessage);
            Assert.False(reply.IsRequiredResponseMessage);

            var parsed = new HSMSHeader();
            // Parsing starts at offset 1 to skip the leading 9. Stream 1 comes from the low bits
            // of 0x81, function 0 is even so the header counts as a response, and bytes 0,0,0,7
            // give system bytes 7.
            parsed.Parse(new byte[] { 9, 0x0A, 0x0B, 0x81, 0, 0, 0, 0, 0, 0, 7 }, 1);
            Assert.Equal(1, parsed.SecsStream);
            Assert.Equal(0, parsed.SecsFunction);
            Assert.True(parsed.IsResponseMessage);
            Assert.Equal(7u, parsed.SystemBytes);

            // Linktest.req expects a reply and Reject.req counts as a response. Separate.req is a
            // request that needs no reply.
            Assert.True(Control(HSMSLib.STYPE_LINKTEST_REQ, 1).IsRequiredResponseMessage);
            Assert.True(Control(HSMSLib.STYPE_REJECT_REQ, 1).IsResponseMessage);
            Assert.True(Control(HSMSLib.STYPE_SEPARATE_REQ, 1).IsRequestMessage);
            Assert.False(Control(HSMSLib.STYPE_SEPARATE_REQ, 1).IsRequiredResponseMessage);
        }

        [Fact]
        public void Passive_AnswersControlMessagesAndRejectsWhatItCannotTake()
        {
            int port = Loopback.FreePort();
            var hsms = NewPassive(port);
            int listening_stops = 0;
            hsms.ListeningStateChanged += x => { if (!x) Interlocked.Increment(ref listening_stops); };
            Listen(hsms);
            try
            {
                // A connection that is opened and dropped at once must leave the entity able to
                // serve the next one.
                Connect(port).Close();
                using (var peer = Connect(port))
                {
                    // A data message sent before Select.req is rejected as entity-not-selected,
                    // and the reject echoes its system bytes 5.
                    Send(peer, Data(1, 1, true, 5));
                    var reject = Expect(peer, HSMSLib.STYPE_REJECT_REQ);
                    Assert.Equal(1, listening_stops);
                    Assert.Equal(HSMSLib.REJECT_REASON_ENTITY_NOT_SELECTED, reject.Byte3);
                    Assert.Equal(5u, reject.SystemBytes);

                    Send(peer, Control(HSMSLib.STYPE_SELECT_REQ, 10));
                    var select = Expect(peer, HSMSLib.STYPE_SELECT_RES);
                    Assert.Equal(HSMSLib.SELECT_RST_ESTABLISHED, select.Byte3);
                    Assert.Equal(10u, select.SystemBytes);
                    Assert.True(hsms.IsSelected);

                    Send(peer, Control(HSMSLib.STYPE_LINKTEST_REQ, 11));
                    Assert.Equal(11u, Expect(peer, HSMSLib.STYPE_LINKTEST_RES).SystemBytes);

                    // PType 1 is not supported. Byte2 of the reject carries the offending PType.
                    var bad_ptype = Data(1, 1, true, 12);
                    bad_ptype.PType = 1;
                    Send(peer, bad_ptype);
                    reject = Expect(peer, HSMSLib.STYPE_REJECT_REQ);
                    Assert.Equal(HSMSLib.REJECT_REASON_PTYPE, reject.Byte3);
                    Assert.Equal(1, reject.Byte2);

                    // SType 10 is not a known control type. Byte2 of the reject carries it back.
                    Send(peer, Control(10, 13));
                    reject = Expect(peer, HSMSLib.STYPE_REJECT_REQ);
                    Assert.Equal(HSMSLib.REJECT_REASON_STYPE, reject.Byte3);
                    Assert.Equal(10, reject.Byte2);

                    // S1F2 has an even function and no W-bit, so it is a reply. Its system bytes
                    // 14 match no request the entity sent, so no transaction is open for it.
                    Send(peer, Data(1, 2, false, 14));
                    reject = Expect(peer, HSMSLib.STYPE_REJECT_REQ);
                    Assert.Equal(HSMSLib.REJECT_REASON_TRANSACTION_NOT_OPEN, reject.Byte3);
                    Assert.Equal(14u, reject.SystemBytes);

                    // Deselect ends selection but keeps the TCP link, which is why Select.req can
                    // be sent again on the same socket.
                    Send(peer, Control(HSMSLib.STYPE_DESELECT_REQ, 15));
                    Assert.Equal(HSMSLib.DESELECT_RST_COMM_END, Expect(peer, HSMSLib.STYPE_DESELECT_RES).Byte3);
                    Assert.True(Loopback.WaitFor(() => hsms.ConnectionState == HSMSLib.CONNECTED_NOT_SELECTED));

                    Send(peer, Control(HSMSLib.STYPE_SELECT_REQ, 16));
                    Expect(peer, HSMSLib.STYPE_SELECT_RES);
                    // Separate.req gets no reply. The entity just drops the selection.
                    Send(peer, Control(HSMSLib.STYPE_SEPARATE_REQ, 17));
                    Assert.True(Loopback.WaitFor(() => !hsms.IsSelected));
                }

                // After the peer socket is disposed, the entity must return to not-connected and
                // listen again, and a fresh connection must be able to select.
                Assert.True(Loopback.WaitFor(() => hsms.ConnectionState == HSMSLib.NOT_CONNECTED && hsms.IsListeningNow));
                using (var peer = Connect(port))
                {
                    Send(peer, Control(HSMSLib.STYPE_SELECT_REQ, 20));
                    Assert.Equal(20u, Expect(peer, HSMSLib.STYPE_SELECT_RES).SystemBytes);
                }
            }
            finally
            {
                hsms.Close();
            }
        }

        [Fact]
        public void Active_SelectsAndRetriesAfterT5WhileNobodyListens()
        {
            int port = Loopback.FreePort();
            var hsms = Loopback.ActiveHsms(port);
            // Link tests are made frequent and this peer never answers them. The test expects the
            // entity to close the connection before the 15 s receive timeout below runs out.
            hsms.LinkTestPeriod = 1;
            try
            {
                // Open reports failure while nobody listens, yet the entity keeps trying: the
                // listener started afterwards gets a pending connection.
                Assert.False(hsms.Open());

                var listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
                Assert.True(Loopback.WaitFor(() => listener.Pending()));
                using (var peer = listener.AcceptSocket())
                {
                    peer.ReceiveTimeout = Loopback.Timeout;
                    var select = Expect(peer, HSMSLib.STYPE_SELECT_REQ);
                    // The Select.rsp must echo the system bytes of the entity's Select.req to be
                    // matched.
                    var reply = Control(HSMSLib.STYPE_SELECT_RES, select.SystemBytes);
                    Send(peer, reply);
                    Assert.True(Loopback.WaitFor(() => hsms.IsSelected));

                    peer.ReceiveTimeout = 15000;
                    Assert.True(ClosedByEntity(peer));
                }
                // A new pending connection after the close shows the active entity reconnects on
                // its own.
                Assert.True(Loopback.WaitFor(() => listener.Pending()));
                listener.Stop();
            }
            finally
            {
                hsms.Close();
            }
        }

        [Fact]
        public void PostAndQuery_RaiseTheirEvents()
        {
            int port = Loopback.FreePort();
            var passive = NewPassive(port);
            var listening = new List<bool>();
            var states = new List<int>();
            var received = new List<HSMSMessage>();
            passive.ListeningStateChanged += x => { lock (listening) listening.Add(x); };
            passive.ConnectionStateChanged += (prev, next) => { lock (states) states.Add(next); };
            // Acts as an echo peer. It ignores control messages, records data messages, and
            // answers each W-bit message with a reply that carries the same data.
            passive.HSMSMessageReceived += args =>
            {
                if (!args.Message.Header.IsSecsMessage)
                    return;
                lock (received) received.Add(args.Message);
                if (args.Message.Header.IsRequiredResponseMessage)
                {
                    var reply = args.Message.CreateResponseMessage();
                    reply.Data = args.Message.Data;
                    passive.Post(reply);
                }
            };
            Listen(passive);

            var active = Loopback.ActiveHsms(port);
            var sent = new List<HSMSMessage>();
            var queued = new List<HSMSMessage>();
            var rejected = new List<HSMSMessage>();
            active.HSMSMessageSent += x => { lock (sent) sent.Add(x); };
            active.HSMSMessageQueued += x => { lock (queued) queued.Add(x); };
            active.HSMSMessageRejected += x => { lock (rejected) rejected.Add(x); };
            try
            {
                Assert.True(active.Open());
                Assert.True(Loopback.WaitFor(() => active.IsSelected && passive.IsSelected));

                var post = new HSMSMessage();
                post.Header = Data(5, 1, false, 0);
                post.Data = new DataItemASCII("posted").GetBytes();
                // S5F1 without the W-bit is fire-and-forget. The only proof of delivery is the
                // passive side recording it.
                Assert.True(active.Post(post));
                Assert.True(Loopback.WaitFor(() => received.Exists(x => x.Header.SecsStream == 5)));

                var query = new HSMSMessage();
                query.Header = Data(2, 25, true, 0);
                query.Data = new DataItemBinary(1, 2, 3).GetBytes();
                // Query blocks until the reply arrives. The reply must be function 26, carry the
                // same system bytes as the query header and bring back the same data.
                var reply = active.Query(query, Loopback.Timeout);
                Assert.Equal(26, reply.Header.SecsFunction);
                Assert.Equal(query.Header.SystemBytes, reply.Header.SystemBytes);
                Assert.Equal(query.Data, reply.Data);

                var bad = new HSMSMessage();
                bad.Header = Data(1, 1, false, 0);
                // PType 2 is not supported, so the passive side rejects the message. The active
                // side raises HSMSMessageRejected for the original message, matched by system
                // bytes.
                bad.Header.PType = 2;
                Assert.True(active.Post(bad));
                Assert.True(Loopback.WaitFor(() => rejected.Count == 1));
                Assert.Equal(bad.Header.SystemBytes, rejected[0].Header.SystemBytes);

                // The posted S5F1 is seen through HSMSMessageSent and the queried S2F25 through
                // HSMSMessageQueued.
                Assert.Contains(sent, x => x.Header.SecsStream == 5);
                Assert.Contains(queued, x => x.Header.SecsStream == 2);
                // The passive side stops listening once connected, and its connection state goes
                // through not-selected and then selected. The states are cast to byte to compare
                // with the constants.
                Assert.Equal(new[] { true, false }, listening.ToArray());
                Assert.Equal(new[] { HSMSLib.CONNECTED_NOT_SELECTED, HSMSLib.CONNECTED_SELECTED }, states.ConvertAll(x => (byte)x).ToArray());

                // With callbacks on new threads, a subscriber that throws must not stop a second
                // post from reaching the peer.
                active.UseNewThreadForCallbackEvent = true;
                active.HSMSMessageQueued += x => throw new InvalidOperationException("subscriber");
                Assert.True(active.Post(post));
                Assert.True(Loopback.WaitFor(() => received.FindAll(x => x.Header.SecsStream == 5).Count == 2));
            }
            finally
            {
                active.Close();
                passive.Close();
            }
        }

        [Fact]
        public void Post_RefusesReplyToNothingAndWbitReply()
        {
            // IsRun is set without any connection, so Post can only fail on the message itself.
            var hsms = new HSMSLib { IsRun = true };
            var reply = new HSMSMessage();
            // S1F2 with system bytes 9 answers no open transaction. With the W-bit added it is a
            // reply that asks for a reply, and it is refused as well.
            reply.Header = Data(1, 2, false, 9);
            Assert.False(hsms.Post(reply));
            reply.Header.IsWbit = true;
            Assert.False(hsms.Post(reply));
        }

        [Fact]
        public void T3_RaisesTimeoutAndSecs2LibSendsS9F9()
        {
            int port = Loopback.FreePort();
            var equipment = new SECS2Lib();
            // SetHSMSLib swaps in a passive link. Its receive handler records only stream 9, so
            // S1F1 is never answered.
            equipment.SetHSMSLib(NewPassive(port));
            var s9f9 = new List<SECS2Message>();
            equipment.SECS2MessageReceived += args => { lock (s9f9) if (args.Secs2Message.Secs2Stream == 9) s9f9.Add(args.Secs2Message); };
            Listen(equipment.HSMSLib);

            var host = new SECS2Lib();
            host.SetHSMSLib(Loopback.ActiveHsms(port));
            // With T3 at 1 the host gives up waiting for S1F2, raises timeout type 3, and SECS2Lib
            // sends S9F9 to the peer.
            host.HSMSLib.T3 = 1;
            var timeouts = new List<int>();
            host.HSMSLib.HSMSTimeOutOccured += (type, sec, header) => { lock (timeouts) timeouts.Add(type); };
            try
            {
                Assert.True(host.HSMSLib.Open());
                Assert.True(Loopback.WaitFor(() => host.HSMSLib.IsSelected && equipment.HSMSLib.IsSelected));

                var s1f1 = new SECS2Message(1, 1, true);
                Assert.True(host.PostMessage(s1f1));

                Assert.True(Loopback.WaitFor(() => s9f9.Count == 1));
                Assert.Equal(9, s9f9[0].Secs2Function);
                Assert.Contains(3, timeouts);
                // The S9F9 data is the 10 header bytes of the timed-out S1F1, including the system
                // bytes it was sent with.
                var mhead = s9f9[0].Secs2Data.Elements<byte>();
                Assert.Equal(s1f1.Header.GetBytes(), mhead);
            }
            finally
            {
                host.HSMSLib.Close();
                equipment.HSMSLib.Close();
            }
        }

        [Fact]
        public void T7_ClosesAConnectionThatIsNeverSelected()
        {
            int port = Loopback.FreePort();
            var hsms = NewPassive(port);
            // The peer connects but never sends Select.req. With T7 at 1 the entity closes the
            // link, which Read sees as null, and raises timeout type 7.
            hsms.T7 = 1;
            var timeouts = new List<int>();
            hsms.HSMSTimeOutOccured += (type, sec, header) => { lock (timeouts) timeouts.Add(type); };
            Listen(hsms);
            try
            {
                using (var peer = Connect(port))
                {
                    Assert.True(Loopback.WaitFor(() => hsms.IsConnected));
                    Assert.Null(Read(peer, 1));
                    Assert.Contains(7, timeouts);
                }
            }
            finally
            {
                hsms.Close();
            }

            int active_port = Loopback.FreePort();
            var active = Loopback.ActiveHsms(active_port);
            active.T7 = 1;
            var listener = new TcpListener(IPAddress.Loopback, active_port);
            listener.Start();
            try
            {
                // Active side: the peer swallows Select.req and never answers. The entity must
                // close the link and then reconnect, which shows up as a new pending connection.
                Assert.True(active.Open());
                using (var peer = listener.AcceptSocket())
                {
                    peer.ReceiveTimeout = Loopback.Timeout;
                    Expect(peer, HSMSLib.STYPE_SELECT_REQ);
                    Assert.True(ClosedByEntity(peer));
                }
                Assert.True(Loopback.WaitFor(() => listener.Pending()));
            }
            finally
            {
                active.Close();
                listener.Stop();
            }
        }

        [Fact]
        public void LinkTest_IsSentEveryPeriod()
        {
            int port = Loopback.FreePort();
            var passive = NewPassive(port);
            // Only the passive side sends link tests often, since the active period is 3600. The
            // active handler counts their arrival, and the passive side still being selected shows
            // they were answered.
            passive.LinkTestPeriod = 1;
            Listen(passive);
            var active = Loopback.ActiveHsms(port);
            active.LinkTestPeriod = 3600;
            int link_tests = 0;
            active.HSMSMessageReceived += args => { if (args.Message.Header.SType == HSMSLib.STYPE_LINKTEST_REQ) Interlocked.Increment(ref link_tests); };
            try
            {
                Assert.True(active.Open());
                Assert.True(Loopback.WaitFor(() => link_tests >= 3, 10000));
                Assert.True(passive.IsSelected);
            }
            finally
            {
                active.Close();
                passive.Close();
            }
        }

        [Fact]
        public void Secs2Lib_QueriesAndNamesS6F11FromMetaNames()
        {
            int port = Loopback.FreePort();
            var equipment = new SECS2Lib();
            // Keeps the HSMSLib that SECS2Lib holds before SetHSMSLib. The end of the test uses it
            // to show that a replaced link no longer feeds the equipment's handler.
            var previous = equipment.HSMSLib;
            equipment.SetHSMSLib(NewPassive(port));
            int equipment_received = 0;
            equipment.SECS2MessageReceived += args =>
            {
                Interlocked.Increment(ref equipment_received);
                // Answers every W-bit message with a reply whose data is a single binary 0.
                if (args.Secs2Message.Header.IsRequiredResponseMessage)
                {
                    var reply = SECS2Message.CreateResponseMessage(args.Secs2Message);
                    reply.SetData(new DataItemBinary(0));
                    equipment.PostMessage(reply);
                }
            };
            Listen(equipment.HSMSLib);

            var host = new SECS2Lib();
            host.SetHSMSLib(Loopback.ActiveHsms(port));
            // These tables let the host name the CEID 100 and RPTID 7 items of incoming S6F11
            // messages.
            host.MetaEventNames.Add(new SECS2IDNameItem(100, "LotStart"));
            host.MetaReportNames.Add(new SECS2IDNameItem(7, "LotReport"));
            var received = new List<SECS2Message>();
            host.SECS2MessageReceived += args => { lock (received) received.Add(args.Secs2Message); };
            try
            {
                Assert.True(host.HSMSLib.Open());
                Assert.True(Loopback.WaitFor(() => host.HSMSLib.IsSelected && equipment.HSMSLib.IsSelected));

                var reply = host.QueryMessage(new SECS2Message(1, 1, true), Loopback.Timeout);
                Assert.Equal(2, reply.Secs2Function);
                Assert.Equal((byte)0, reply.Secs2Data.ElementAt<byte>(0));

                var s6f11 = new SECS2Message(6, 11, false);
                // The S6F11 layout is DATAID 1, then CEID 100, then a list of reports. Each report
                // is RPTID 7 followed by its value list.
                s6f11.SetData(new DataList
                {
                    new DataItemUInt32(1),
                    new DataItemUInt32(100),
                    new DataList { new DataList { new DataItemUInt32(7), new DataList { new DataItemASCII("LOT1") } } },
                });
                Assert.True(equipment.PostMessage(s6f11));

                Assert.True(Loopback.WaitFor(() => received.Exists(x => x.Secs2Stream == 6)));
                var report = received.Find(x => x.Secs2Stream == 6).Secs2Data;
                Assert.Equal("LotStart", report.SubList(1).ItemName);
                // SubList(2) is the report list, its first entry is the report, and the first item
                // of that report is the RPTID.
                Assert.Equal("LotReport", report.SubList(2).SubList(0).SubList(0).ItemName);

                // A throwing subscriber on a callback thread must be counted in MessageErrorCount
                // while the earlier subscriber still receives the second S6F11.
                host.UseNewThreadForCallbackEvent = true;
                host.SECS2MessageReceived += args => throw new InvalidOperationException("subscriber");
                Assert.True(equipment.PostMessage(s6f11));
                Assert.True(Loopback.WaitFor(() => host.MessageErrorCount == 1 && received.FindAll(x => x.Secs2Stream == 6).Count == 2));

                int previous_port = Loopback.FreePort();
                previous.ConnPort = previous_port;
                int previous_received = 0;
                previous.HSMSMessageReceived += args => { if (args.Message.Header.IsSecsMessage) Interlocked.Increment(ref previous_received); };
                Listen(previous);
                using (var peer = Connect(previous_port))
                {
                    Send(peer, Control(HSMSLib.STYPE_SELECT_REQ, 1));
                    Expect(peer, HSMSLib.STYPE_SELECT_RES);
                    Send(peer, Data(5, 1, false, 2));
                    Assert.True(Loopback.WaitFor(() => previous_received == 1));
                }
                // The equipment saw only the S1F1, so the S5F1 sent through the replaced link did
                // not reach its handler.
                Assert.Equal(1, equipment_received);
            }
            finally
            {
                host.HSMSLib.Close();
                equipment.HSMSLib.Close();
                previous.Close();
            }
        }
    }
}
