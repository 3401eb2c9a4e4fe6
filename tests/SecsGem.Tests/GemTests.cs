/*
 * Tests a GEM equipment end to end over an HSMS link. Each test opens a Link, sends primaries from
 * its Host end with Query or PostMessage, and checks three things: the replies, the messages the
 * Eqp end sends back (counted with CountReceived or awaited with WaitReceived), and what the
 * equipment recorded in HasHook, LastArg or the GEM database. Small helpers build the SECS-II
 * bodies. WithGemHost instead pairs a TestEquipment with a real GemBase host. LocalZoneTests runs
 * on its own because it changes the process time zone.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Semi.Gem;
using Semi.Gem.Config;
using Semi.Gem.Dictionary;
using Semi.Gem.Item;
using Semi.Gem.State;
using Semi.Secs;
using Semi.Secs.Items;
using Xunit;

namespace SecsGem.Tests
{
    public class GemTests
    {
        /// <summary>
        /// Builds a flat list of U4 items in the order given, used as the VID, ECID, CEID or ALID
        /// list of many requests.
        /// </summary>
        private static DataList U4List(params uint[] ids)
        {
            var list = new DataList();
            foreach (var id in ids)
                list.Add(new DataItemUInt32(id));
            return list;
        }

        /// <summary>
        /// Takes element 0 of the reply body as a byte; the tests use it on replies whose body is a
        /// single acknowledge code, where 0 means accepted.
        /// </summary>
        private static byte Ack(SECS2Message reply)
        {
            return reply.Secs2Data.ElementAt<byte>(0);
        }

        /// <summary>
        /// Builds an S2F15 body holding one pair, L[L[U4 ecid, value]], so each call tests a single
        /// constant.
        /// </summary>
        private static DataList SetEc(uint ecid, IDataItem value)
        {
            return new DataList { new DataList { new DataItemUInt32(ecid), value } };
        }

        [Fact]
        public void EstablishComm_RunStateLoopRetriesS1F13UntilAnswered()
        {
            // Starts without established communication, so the equipment's own state loop must
            // send S1F13.
            using (var link = new Link(establish: false))
            {
                // Shortens the retry timeout to 1. HostAnswer returns null for the first S1F13;
                // once two have been received, it answers with binary 0 and an empty list, so
                // success needs exactly one retry.
                link.Eqp.m_ecidEstablishCommunicationTimeout.Data.Value = 1;
                link.HostAnswer = msg => (msg.Secs2Function == 13 && link.CountReceived(1, 13) >= 2)
                    ? new DataList { new DataItemBinary(0), new DataList() } : null;
                link.Eqp.RunStateLoop();

                // Exactly two S1F13 should have been sent by the time Communicating is reached.
                Assert.True(Loopback.WaitFor(() => link.Eqp.svidCommState.Data.Value == eCommState.Communicating, 10000));
                Assert.Equal(2, link.CountReceived(1, 13));

                // Reads SVIDs 200 and 201 through S1F3; both states are read as ushort, so they
                // are sent as U2 items holding the enum values.
                var states = link.Query(1, 3, U4List(200, 201)).Secs2Data;
                Assert.Equal((ushort)eCommState.Communicating, states.SubList(0).ElementAt<ushort>(0));
                Assert.Equal((ushort)eControlState.Remote, states.SubList(1).ElementAt<ushort>(0));
            }
        }

        [Fact]
        public void EstablishComm_HostInitiatedWaitsForTheHostsS1F13()
        {
            using (var link = new Link(establish: false))
            {
                // With host-initiated connect the equipment waits in HostInitConn_WaitCR and must
                // not send S1F13 itself.
                link.Eqp.m_bUseHostInitiatedConnect = true;
                link.Eqp.RunStateLoop();
                Assert.True(Loopback.WaitFor(() => link.Eqp.svidCommState.Data.Value == eCommState.HostInitConn_WaitCR));
                Assert.Equal(0, link.CountReceived(1, 13));

                // The host's S1F13 is answered with 0 in the first item and the model name as the
                // first entry of the second list, and the equipment moves straight to
                // Communicating.
                var reply = link.Query(1, 13, new DataList());
                Assert.Equal(0, reply.Secs2Data.SubList(0).ElementAt<byte>(0));
                Assert.Equal("MDLN-1", reply.Secs2Data.SubList(1).SubList(0).GetString());
                Assert.Equal(eCommState.Communicating, link.Eqp.svidCommState.Data.Value);
            }
        }

        [Fact]
        public void S1F1_AnswersS1F2WithModelAndSoftwareRevision()
        {
            using (var link = new Link())
            {
                // S1F1 carries no body; the S1F2 reply lists the model name first and the software
                // revision second.
                var reply = link.Query(1, 1, null);
                Assert.Equal(2, reply.Secs2Function);
                Assert.Equal("MDLN-1", reply.Secs2Data.SubList(0).GetString());
                Assert.Equal("1.0.0", reply.Secs2Data.SubList(1).GetString());
            }
        }

        [Fact]
        public void S1F3_S1F11_S1F21_AnswerVariables()
        {
            using (var link = new Link())
            {
                // Adds a data variable 300 and a byte[] status variable 301 beyond the configured
                // ones.
                link.Eqp.m_listGemVID.Add(new GemDVar<int>(300, "LotCount", 4));
                link.Eqp.m_listGemVID.Add(new GemSVar<byte[]>(301, "Raw", new byte[] { 1, 2 }));

                // Unknown VID 999 still takes a slot in the S1F3 reply, as an empty list, so the
                // reply keeps one entry per requested ID.
                var values = link.Query(1, 3, U4List(220, 999)).Secs2Data;
                Assert.Equal("MDLN-1", values.SubList(0).GetString());
                Assert.True(values.SubList(1).IsList() && values.SubList(1).Count == 0);
                Assert.Equal(new byte[] { 1, 2 }, link.Query(1, 3, U4List(301)).Secs2Data.SubList(0).Elements<byte>());
                // A data variable read through S1F3 comes back with Count 0 rather than its value
                // 4, while VID 220 beside it is still answered.
                var data_variable = link.Query(1, 3, U4List(300, 220)).Secs2Data;
                Assert.Equal(0, data_variable.SubList(0).Count);
                Assert.Equal("MDLN-1", data_variable.SubList(1).GetString());

                // S1F11 answers each SVID with a list starting with its ID and name; 221 is named
                // SOFTREV.
                var names = link.Query(1, 11, U4List(221)).Secs2Data.SubList(0);
                Assert.Equal(221u, names.SubList(0).ElementAt<uint>(0));
                Assert.Equal("SOFTREV", names.SubList(1).GetString());

                // S1F21 lists data variables; unknown 998 is echoed back with an empty name
                // instead of being dropped.
                var dvs = link.Query(1, 21, U4List(300, 998)).Secs2Data;
                Assert.Equal("LotCount", dvs.SubList(0).SubList(1).GetString());
                Assert.Equal(998u, dvs.SubList(1).SubList(0).ElementAt<uint>(0));
                Assert.Equal("", dvs.SubList(1).SubList(1).GetString());
            }
        }

        [Fact]
        public void S1F15_S1F17_ReachTheirHooks()
        {
            using (var link = new Link())
            {
                // S1F15 and S1F17 are answered with F16 and F18, and both reach the equipment's
                // hooks.
                Assert.Equal(16, link.Query(1, 15, null).Secs2Function);
                Assert.Equal(18, link.Query(1, 17, null).Secs2Function);
                Assert.True(link.Eqp.HasHook("S1F15") && link.Eqp.HasHook("S1F17"));
            }
        }

        [Fact]
        public void S2F13_S2F29_AnswerConstants()
        {
            using (var link = new Link())
            {
                // In S2F13, ECID 106 holds 45 and unknown 999 gives an entry of Count 0; ECID 101
                // is an ASCII constant.
                var values = link.Query(2, 13, U4List(106, 999)).Secs2Data;
                Assert.Equal(45u, values.SubList(0).ElementAt<uint>(0));
                Assert.Equal(0, values.SubList(1).Count);
                Assert.Equal("AP-MR-01", link.Query(2, 13, U4List(101)).Secs2Data.SubList(0).GetString());

                // The S2F29 entry for 106 has six fields; character items are read with GetString
                // and numeric ones with ToStringAt(0), so all six compare as text.
                var names = link.Query(2, 29, U4List(106)).Secs2Data.SubList(0);
                Assert.Equal(new[] { "106", "T3Timeout", "1", "120", "45", "sec" },
                    Enumerable.Range(0, 6).Select(i => names.SubList(i).IsCharacter() ? names.SubList(i).GetString() : names.SubList(i).ToStringAt(0)));
            }
        }

        [Fact]
        public void S2F15_SetsConstantsThatReachHsmsAndTheDatabase()
        {
            using (var link = new Link())
            {
                // Sets two constants in one S2F15. Ack 0 confirms the values, and they then appear
                // as m_hsmsLib properties.
                var set = new DataList
                {
                    new DataList { new DataItemUInt32(106), new DataItemUInt32(30) },
                    new DataList { new DataItemUInt32(103), new DataItemUInt32(60) },
                };
                Assert.Equal(0, Ack(link.Query(2, 15, set)));
                Assert.Equal(30, link.Eqp.m_hsmsLib.T3);
                Assert.Equal(60, link.Eqp.m_hsmsLib.LinkTestPeriod);

                // A separate GemDatabase opened on the same file shows the new value of 106 was
                // saved, stored as the text "30".
                var db = new GemDatabase();
                Assert.True(db.Open(link.DbPath));
                Assert.Equal("30", db.SelectECID().Find(x => x.m_nECID == 106).m_strValue);

                // Refusals by case: unknown ECID 999 gives 1, value 2 for ECID 105 gives 2, and a
                // pair missing its value gives 4 and also triggers an S9F7. None of them change
                // ECID 106 from 30.
                Assert.Equal(1, Ack(link.Query(2, 15, SetEc(999, new DataItemUInt32(1)))));
                Assert.Equal(2, Ack(link.Query(2, 15, SetEc(105, new DataItemUInt32(2)))));
                Assert.Equal(4, Ack(link.Query(2, 15, new DataList { new DataList { new DataItemUInt32(106) } })));
                Assert.NotNull(link.WaitReceived(9, 7));
                Assert.Equal(30u, link.Eqp.m_ecidT3Timeout.Data.Value);
            }
        }

        [Fact]
        public void S2F17_AnswersInEachTimeFormat()
        {
            using (var link = new Link())
            {
                // ECID 105 selects the S2F17 time format: 0 gives 12 digits and 1 gives 16.
                Assert.Equal(0, Ack(link.Query(2, 15, SetEc(105, new DataItemUInt32(0)))));
                Assert.Matches(new Regex(@"^\d{12}$"), link.Query(2, 17, null).Secs2Data.GetString());

                Assert.Equal(0, Ack(link.Query(2, 15, SetEc(105, new DataItemUInt32(1)))));
                Assert.Matches(new Regex(@"^\d{16}$"), link.Query(2, 17, null).Secs2Data.GetString());

                // Format 2 is written directly because S2F15 refuses 2 for ECID 105, as shown
                // above. It gives an ISO-style stamp with milliseconds and the UTC offset.
                link.Eqp.m_ecidTimeFormat.Data.Value = 2;
                Assert.Matches(new Regex(@"^\d{4}-\d\d-\d\dT\d\d:\d\d:\d\d\.\d{3}[+-]\d\d:\d\d$"), link.Query(2, 17, null).Secs2Data.GetString());
            }
        }

        [Fact]
        public void S2F31_SetsTheClockAndAnswersABadTimeWith1()
        {
            using (var link = new Link())
            {
                // Counts TimeSetReceived with Interlocked so the counter can be read safely after
                // the replies arrive.
                int time_set = 0;
                link.Eqp.TimeSetReceived += () => Interlocked.Increment(ref time_set);

                // A 16-digit time is accepted with ack 0 and raises the event once. An 8-digit one
                // is refused with ack 1 and leaves the count at 1.
                Assert.Equal(0, Ack(link.Query(2, 31, new DataItemASCII("2026121012000000"))));
                Assert.Equal(1, time_set);

                Assert.Equal(1, Ack(link.Query(2, 31, new DataItemASCII("20261210"))));
                Assert.Equal(1, time_set);
            }
        }

        [Fact]
        public void ReceivedS2F18_SetsTheClock()
        {
            using (var link = new Link())
            {
                int time_set = 0;
                link.Eqp.TimeSetReceived += () => Interlocked.Increment(ref time_set);
                // The host answers every request, including the equipment's time query, with a
                // 16-digit time; receiving that reply should raise TimeSetReceived.
                link.HostAnswer = msg => new DataItemASCII("2026121012000000");

                Assert.True(link.Eqp.QueryTimeCheck(Loopback.Timeout));
                Assert.True(Loopback.WaitFor(() => time_set == 1));
            }
        }

        [Fact]
        public void S2F23_StartsATraceThatSendsS6F1WithTheValue()
        {
            using (var link = new Link())
            {
                link.Eqp.m_listGemVID.Add(new GemSVar<uint>(300, "Counter", 42));
                // S2F23 body: TRID 5, period "000010", total samples 1, a fourth U4 of 1, and the
                // SVID list [300].
                var trace = new DataList { new DataItemUInt32(5), new DataItemASCII("000010"), new DataItemUInt32(1), new DataItemUInt32(1), U4List(300) };

                Assert.Equal(24, link.Query(2, 23, trace).Secs2Function);
                // The single sample arrives as S6F1, with TRID 5 first and 1 at index 1. The
                // values list is at index 3, where the uint 42 is sent as the text "42".
                var s6f1 = link.WaitReceived(6, 1, 15000).Secs2Data;
                Assert.Equal(5u, s6f1.SubList(0).ElementAt<uint>(0));
                Assert.Equal(1u, s6f1.SubList(1).ElementAt<uint>(0));
                Assert.Equal("42", s6f1.SubList(3).SubList(0).GetString());
            }
        }

        [Fact]
        public void S2F23_AnswersTiaackAndTotsmp0StopsATrace()
        {
            using (var link = new Link())
            {
                // Sends one trace request with the given TRID, period, sample total and SVID, and
                // returns the TIAACK byte.
                Func<uint, string, uint, uint, byte> trace = (trid, period, totsmp, svid) => Ack(link.Query(2, 23,
                    new DataList { new DataItemUInt32(trid), new DataItemASCII(period), new DataItemUInt32(totsmp), new DataItemUInt32(1), U4List(svid) }));

                // The order matters. An unknown SVID, period "000005", and total 0 for a trace
                // that does not exist yet are each refused. Once TRID 6 runs, total 0 stops it
                // with EverythingCorrect, and a second stop is refused because the trace is gone.
                Assert.Equal((byte)eTIAACK.NotExistSVID, trace(6, "000010", 5, 999));
                Assert.Equal((byte)eTIAACK.InvalidPeriod, trace(6, "000005", 5, 200));
                Assert.Equal((byte)eTIAACK.NoSuchModuleID, trace(6, "000010", 0, 200));
                Assert.Equal((byte)eTIAACK.EverythingCorrect, trace(6, "000010", 5, 200));
                Assert.Equal((byte)eTIAACK.EverythingCorrect, trace(6, "000010", 0, 200));
                Assert.Equal((byte)eTIAACK.NoSuchModuleID, trace(6, "000010", 0, 200));
            }
        }

        [Fact]
        public void S2F25_EchoesItsData()
        {
            using (var link = new Link())
            {
                // S2F25 is a loopback: the binary body comes back unchanged in S2F26.
                var reply = link.Query(2, 25, new DataItemBinary(1, 2, 3));
                Assert.Equal(26, reply.Secs2Function);
                Assert.Equal(new byte[] { 1, 2, 3 }, reply.Secs2Data.Elements<byte>());
            }
        }

        /// <summary>
        /// Body shared by S2F33 and S2F35: L[U4 0, L[L[id, U4 list]]], defining one report or event
        /// together with its links.
        /// </summary>
        private static DataList Links(uint id, params uint[] ids)
        {
            return new DataList { new DataItemUInt32(0), new DataList { new DataList { new DataItemUInt32(id), U4List(ids) } } };
        }

        [Fact]
        public void ReportsLinksAndEnables_AreSavedAndRestored()
        {
            using (var link = new Link())
            {
                // S2F33 accepts a new RPTID, refuses to redefine 10, and refuses a report naming
                // any unknown VID even when its other VIDs exist.
                Assert.Equal((byte)eDRACK.Accept, Ack(link.Query(2, 33, Links(10, 220, 106))));
                Assert.Equal((byte)eDRACK.AtLeastOneReportIDAlreadyDefined, Ack(link.Query(2, 33, Links(10, 221))));
                Assert.Equal((byte)eDRACK.AtLeastOneVIDDoesNotExist, Ack(link.Query(2, 33, Links(11, 999))));
                Assert.Equal((byte)eDRACK.AtLeastOneVIDDoesNotExist, Ack(link.Query(2, 33, Links(11, 106, 999))));

                // S2F35 links CEID 1001 to report 10. Linking it again, using unknown CEID 999, or
                // using unknown RPTID 77 each gets its own LRACK.
                Assert.Equal((byte)eLRACK.Accepted, Ack(link.Query(2, 35, Links(1001, 10))));
                Assert.Equal((byte)eLRACK.AtLeastOneCEIDAlreadyDefined, Ack(link.Query(2, 35, Links(1001, 10))));
                Assert.Equal((byte)eLRACK.AtLeastOneCEIDDoesNotExist, Ack(link.Query(2, 35, Links(999, 10))));
                Assert.Equal((byte)eLRACK.AtLeastOneRptIDDoesNotExist, Ack(link.Query(2, 35, Links(1002, 77))));

                // S2F37 enables CEID 1001 with ack 0; an unknown CEID gives 1.
                Assert.Equal(0, Ack(link.Query(2, 37, new DataList { new DataItemBoolean(true), U4List(1001) })));
                Assert.Equal(1, Ack(link.Query(2, 37, new DataList { new DataItemBoolean(true), U4List(999) })));
                Assert.Equal(0, Ack(link.Query(2, 15, SetEc(106, new DataItemUInt32(33)))));

                // A second equipment loads the same database file. The restored report is the very
                // object linked to ControlStateOffLine, whose enabled flag was kept, while
                // ControlStateLocal stays disabled.
                var restored = new TestEquipment(link.DbPath);
                Assert.True(restored.m_gemDB.Open(link.DbPath));
                Assert.True(restored.LoadEcDataFromGemDB());
                Assert.True(restored.LoadDefinedReportData());
                Assert.True(restored.LoadDefinedEventsData());

                Assert.Equal(33u, restored.m_ecidT3Timeout.Data.Value);
                var report = Assert.Single(restored.m_listGemReports);
                Assert.Equal(new uint[] { 220, 106 }, report.VIDs.Select(x => x.GetID().Value));
                Assert.Same(report, Assert.Single(restored.ControlStateOffLine.m_listReport));
                Assert.True(restored.ControlStateOffLine.m_bEnabled);
                Assert.False(restored.ControlStateLocal.m_bEnabled);
            }
        }

        [Fact]
        public void TriggerEvent_SendsS6F11WithTheLinkedReport()
        {
            using (var link = new Link())
            {
                // Registers CEID 5000 and counts BeforeEventReport for it alone. The host acks
                // every primary with binary 0.
                var lot_start = new GemEvent(link.Eqp, 5000, "LotStart");
                link.Eqp.m_listGemCEID.Add(lot_start);
                int before = 0;
                link.Eqp.BeforeEventReport += (gem, evt) => { if (evt == lot_start) Interlocked.Increment(ref before); };
                link.HostAnswer = msg => new DataItemBinary(0);

                Assert.Equal(0, Ack(link.Query(2, 33, Links(10, 220))));
                Assert.Equal(0, Ack(link.Query(2, 35, Links(5000, 10))));
                // This first trigger comes before S2F37 enables the event. It sends nothing and
                // does not raise BeforeEventReport, which is why the count ends at 1.
                lot_start.TriggerEvent();
                Assert.Equal(0, Ack(link.Query(2, 37, new DataList { new DataItemBoolean(true), U4List(5000) })));
                lot_start.TriggerEvent();

                // S6F11 layout: CEID at index 1, then reports as L[RPTID, L[values]], so report 10
                // carries the model name from VID 220.
                var s6f11 = link.WaitReceived(6, 11).Secs2Data;
                Assert.Equal(1, before);
                Assert.Equal(5000u, s6f11.SubList(1).ElementAt<uint>(0));
                Assert.Equal(10u, s6f11.SubList(2).SubList(0).SubList(0).ElementAt<uint>(0));
                Assert.Equal("MDLN-1", s6f11.SubList(2).SubList(0).SubList(1).SubList(0).GetString());

                // EventReport by CEID returns false for an unknown ID. For 5000 it sends a second
                // S6F11.
                Assert.True(link.Eqp.EventReport(5000));
                Assert.False(link.Eqp.EventReport(4999));
                Assert.True(Loopback.WaitFor(() => link.CountReceived(6, 11) == 2));
            }
        }

        [Fact]
        public void Alarms_SendS5F1WhileEnabledAndAnswerS5F3_S5F5_S5F7()
        {
            using (var link = new Link())
            {
                // Setting m_bActived raises the alarm and sends S5F1, whose first byte is 0x82
                // while it is active and whose third item is the text.
                var door = new GemAlarm(link.Eqp, 1, eALCD.EquipmentSafety, "Door open");
                link.Eqp.m_listGemAlarms.Add(door);
                link.HostAnswer = msg => new DataItemBinary(0);

                door.m_bActived.Value = true;
                var s5f1 = link.WaitReceived(5, 1).Secs2Data;
                Assert.Equal(0x82, s5f1.SubList(0).ElementAt<byte>(0));
                Assert.Equal("Door open", s5f1.SubList(2).GetString());

                // S5F5 takes a list of ALIDs, a U4 vector (unknown 9 gives an empty entry, 1 gives
                // the alarm), an empty U4 or an empty list; the last two each answer with one
                // entry here.
                var listed = link.Query(5, 5, U4List(1)).Secs2Data.SubList(0);
                Assert.Equal(0x82, listed.SubList(0).ElementAt<byte>(0));
                var vector = link.Query(5, 5, new DataItemUInt32(9, 1)).Secs2Data;
                Assert.Equal(0, vector.SubList(0).SubList(0).Count);
                Assert.Equal("Door open", vector.SubList(1).SubList(2).GetString());
                Assert.Equal(1, link.Query(5, 5, new DataItemUInt32()).Secs2Data.Count);
                Assert.Equal(1, link.Query(5, 5, new DataList()).Secs2Data.Count);
                Assert.Equal(1, link.Query(5, 7, null).Secs2Data.Count);

                // S5F3 with ALED 0: a vector holding unknown 9 is refused, disabling alarm 1 is
                // accepted, and repeating it is refused with 1.
                Assert.Equal(1, Ack(link.Query(5, 3, new DataList { new DataItemBinary(0), new DataItemUInt32(1, 9) })));
                Assert.Equal(0, Ack(link.Query(5, 3, new DataList { new DataItemBinary(0), new DataItemUInt32(1) })));
                Assert.Equal(1, Ack(link.Query(5, 3, new DataList { new DataItemBinary(0), new DataItemUInt32(1) })));
                // Because alarm 1 is now disabled, clearing it sends no second S5F1, and S5F7
                // lists nothing.
                door.m_bActived.Value = false;
                Assert.Equal(0, link.Query(5, 7, null).Secs2Data.Count);
                Assert.Equal(1, link.CountReceived(5, 1));
            }
        }

        [Fact]
        public void RemoteCommands_ReachTheirHooks()
        {
            using (var link = new Link())
            {
                // S2F41 with RCMD START and one name/value pair. The args handed to the hook keep
                // the raw parameter list.
                var param = new DataList { new DataList { new DataItemASCII("PPID"), new DataItemASCII("R1") } };
                Assert.Equal(42, link.Query(2, 41, new DataList { new DataItemASCII("START"), param }).Secs2Function);
                var s2f41 = (RemoteCommandArgs)link.Eqp.LastArg;
                Assert.Equal("START", s2f41.RCmd);
                Assert.Equal("R1", s2f41.Param.SubList(0).SubList(1).GetString());

                // S2F49 body: U4 1, object "OBJ", RCMD "STOP" and an empty parameter list; the
                // hook gets the same RemoteCommandArgs type.
                var s2f49 = new DataList { new DataItemUInt32(1), new DataItemASCII("OBJ"), new DataItemASCII("STOP"), new DataList() };
                Assert.Equal(50, link.Query(2, 49, s2f49).Secs2Function);
                Assert.Equal("STOP", ((RemoteCommandArgs)link.Eqp.LastArg).RCmd);
            }
        }

        private static DataList Pair(string key, string value)
        {
            return new DataList { new DataItemASCII(key), new DataItemASCII(value) };
        }

        [Fact]
        public void S3F41_HandsTheParsedCarrierAction()
        {
            using (var link = new Link())
            {
                // Slot data as name/value pairs, nested under SLOT_DATA next to PPID inside the
                // attribute list. The parser must dig outCarrId, PPID and one lotId out of this
                // shape.
                var slot = new DataList
                {
                    Pair("inCarrSlotNo", "1"), Pair("manualInsp", "0"), Pair("prodMtrlId", "M1"), Pair("slotState", "OK"),
                    Pair("outCarrSlotNo", "2"), Pair("lotId", "LOT1"), Pair("mtrlFace", "UP"),
                };
                var attributes = new DataList
                {
                    Pair("sorterType", "DST"), Pair("inPortId", "P1"), Pair("inCarrId", "C1"), Pair("outPortId", "P2"), Pair("outCarrId", "C2"),
                    new DataList { new DataList { Pair("PPID", "R1"), new DataList { new DataItemASCII("SLOT_DATA"), new DataList { slot } } } },
                };
                // S3F41 top level: the carrier action, an ID, then L[L[job order, L[attributes]]].
                var s3f41 = new DataList
                {
                    new DataItemASCII("ProceedWithCarrier"), new DataItemASCII("EQP1"),
                    new DataList { new DataList { new DataItemASCII("ONE"), new DataList { attributes } } },
                };

                Assert.Equal(42, link.Query(3, 41, s3f41).Secs2Function);
                var args = (CarrierActionArgs)link.Eqp.LastArg;
                Assert.Equal("ProceedWithCarrier", args.CarrierAction);
                Assert.Equal("ONE", args.JobOrder);
                Assert.Equal("C2", args.outCarrId);
                Assert.Equal("R1", args.PPID);
                Assert.Equal("LOT1", Assert.Single(args.SlotDatas).lotId);
            }
        }

        [Fact]
        public void S14F9_HandsTheAttributesThatGetDataListWrites()
        {
            using (var link = new Link())
            {
                // The request is built with GetDataList and sent in S14F9. Each field of the
                // parsed args is then compared, so the writer and the S14F9 parser must agree.
                var sent = new CreateObjectArgs { ObjectID = "CJ1", PRJobID = "PJ1", ProcessOrderMgmt = 2, StartMethod = true };
                sent.MtrlOutSpec.Source = "C1";
                sent.MtrlOutSpec.SourceSlotID.AddRange(new byte[] { 1, 2 });
                sent.MtrlOutSpec.Dest = "C2";
                sent.MtrlOutSpec.DestSlotID.Add(3);

                var reply = link.Query(14, 9, new DataList { new DataItemASCII("EQP"), new DataItemASCII("ControlJob"), sent.GetDataList() });
                Assert.Equal(10, reply.Secs2Function);

                var got = (CreateObjectArgs)link.Eqp.LastArg;
                Assert.Equal("EQP", got.ObjectSpec);
                Assert.Equal("ControlJob", got.ObjectType);
                Assert.Equal("CJ1", got.ObjectID);
                Assert.Equal("PJ1", got.PRJobID);
                Assert.Equal("C1", got.MtrlOutSpec.Source);
                Assert.Equal(new byte[] { 1, 2 }, got.MtrlOutSpec.SourceSlotID);
                Assert.Equal("C2", got.MtrlOutSpec.Dest);
                Assert.Equal(new byte[] { 3 }, got.MtrlOutSpec.DestSlotID);
                Assert.Equal(2, got.ProcessOrderMgmt);
                Assert.True(got.StartMethod);
            }
        }

        /// <summary>
        /// S16F15 job: ID, MF 13, the given material, recipe L[method 1, PPID, L[L[name, bool]]], a
        /// process-start flag and an empty list.
        /// </summary>
        private static DataList PRJob(IDataItem material)
        {
            return new DataList
            {
                new DataItemASCII("PJ1"), new DataItemBinary(13), material,
                new DataList { new DataItemUInt8(1), new DataItemASCII("R1"), new DataList { new DataList { new DataItemASCII("Speed"), new DataItemBoolean(true) } } },
                new DataItemBoolean(true), new DataList(),
            };
        }

        [Fact]
        public void S16F15_S16F19_S16F21_ReachTheirHooks()
        {
            using (var link = new Link())
            {
                // The material here is a carrier ID with its slot numbers, parsed into CarrierID
                // and SlotID.
                var carriers = new DataList { new DataList { new DataItemASCII("C1"), new DataList { new DataItemUInt8(1), new DataItemUInt8(5) } } };
                var reply = link.Query(16, 15, new DataList { new DataItemUInt32(1), new DataList { PRJob(carriers) } });
                Assert.Equal(16, reply.Secs2Function);

                var got = (PRJobMultiCreateArgs)link.Eqp.LastArg;
                Assert.Equal("PJ1", got.PRJobID);
                Assert.Equal(13, got.MF);
                Assert.Equal("C1", got.CarrierID);
                Assert.Equal(new byte[] { 1, 5 }, got.SlotID);
                Assert.Equal(1, got.RecipeMethod);
                Assert.Equal("R1", got.SpecOrPPID);
                Assert.Equal("Speed", Assert.Single(got.PRJobRecipeItems).RecipeParam);
                Assert.True(got.PRJobRecipeItems[0].RecipeValue);
                Assert.True(got.ProcessStart);

                // The same job with a list of ASCII IDs fills SubstrateID instead.
                link.Query(16, 15, new DataList { new DataItemUInt32(2), new DataList { PRJob(new DataList { new DataItemASCII("W1"), new DataItemASCII("W2") }) } });
                Assert.Equal(new[] { "W1", "W2" }, ((PRJobMultiCreateArgs)link.Eqp.LastArg).SubstrateID);

                Assert.Equal(20, link.Query(16, 19, null).Secs2Function);
                Assert.Equal(22, link.Query(16, 21, new DataList()).Secs2Function);
                Assert.True(link.Eqp.HasHook("S16F19") && link.Eqp.HasHook("S16F21"));
            }
        }

        [Fact]
        public void S14_S16_OfTheWrongShapeOrFunction_AnswerS9()
        {
            using (var link = new Link())
            {
                // Posted without waiting for replies. S14F9 with missing fields and S16F15 with an
                // empty job each get S9F7, S14F1 gets S9F5, and neither hook runs.
                link.Host.PostMessage(Loopback.Message(14, 9, new DataList { new DataItemASCII("EQP") }));
                link.Host.PostMessage(Loopback.Message(16, 15, new DataList { new DataItemUInt32(1), new DataList { new DataList() } }));
                link.Host.PostMessage(Loopback.Message(14, 1, new DataList()));

                Assert.True(Loopback.WaitFor(() => link.CountReceived(9, 7) == 2 && link.CountReceived(9, 5) == 1));
                Assert.False(link.Eqp.HasHook("S14F9") || link.Eqp.HasHook("S16F15"));
            }
        }

        [Fact]
        public void S10F3_QueuesTheTerminalMessage()
        {
            using (var link = new Link())
            {
                TerminalMessage received = null;
                link.Eqp.TerminalMessageReceived += x => received = x;

                // S10F3 with TID 0 and text is accepted, raises TerminalMessageReceived and is
                // queued. TID 1 gives ack 2 and a non-ASCII text gives ack 1; neither is queued.
                Assert.Equal(0, Ack(link.Query(10, 3, new DataList { new DataItemBinary(0), new DataItemASCII("hello") })));
                Assert.Equal("hello", received.Message);
                Assert.Equal("hello", Assert.Single(link.Eqp.m_queueTerminalMsgHistory).Message);

                Assert.Equal(2, Ack(link.Query(10, 3, new DataList { new DataItemBinary(1), new DataItemASCII("x") })));
                Assert.Equal(1, Ack(link.Query(10, 3, new DataList { new DataItemBinary(0), new DataItemUInt8(1) })));
                Assert.Single(link.Eqp.m_queueTerminalMsgHistory);
            }
        }

        /// <summary>
        /// Posts a primary and waits for S9Fn. The S9 body holds the offending 10-byte header, and
        /// its system bytes at offset 6 must match.
        /// </summary>
        private static void AssertS9(Link link, int function, SECS2Message primary)
        {
            Assert.True(link.Host.PostMessage(primary));
            var s9 = link.WaitReceived(9, function);
            Assert.Equal(primary.Header.SystemBytes, Semi.Secs.Utils.BigEndianConverter.ToUInt32(s9.Secs2Data.Elements<byte>().ToArray(), 6));
        }

        [Fact]
        public void Errors_AnswerS9F3_S9F5_S9F7_S9F11()
        {
            using (var link = new Link())
            {
                // Unknown stream gives S9F3, unknown function S9F5, a body of the wrong shape
                // S9F7, and a 1000001-byte binary S9F11.
                AssertS9(link, 3, Loopback.Message(99, 1, null));
                AssertS9(link, 5, Loopback.Message(1, 99, null));
                AssertS9(link, 7, Loopback.Message(1, 3, new DataItemUInt32(1)));
                AssertS9(link, 11, Loopback.Message(2, 25, new DataItemBinary(new byte[1000001])));

                // A raw HSMS message whose body is a valid S1F3 list plus one extra byte. It earns
                // the test's second S9F7.
                var trailing_byte = new HSMSMessage();
                trailing_byte.Header = new HSMSHeader { SecsStream = 1, SecsFunction = 3, IsWbit = true };
                trailing_byte.Data = U4List(200).GetBytes().Concat(new byte[] { 0 }).ToArray();
                Assert.True(link.Host.HSMSLib.Post(trailing_byte));
                Assert.True(Loopback.WaitFor(() => link.CountReceived(9, 7) == 2));
            }
        }

        [Fact]
        public void DeviceIdMismatch_AnswersS9F1()
        {
            // Host session ID 1 differs from what the equipment checks, so its S1F13 gets S9F1 and
            // communication is not established.
            using (var link = new Link(establish: false, host_session_id: 1))
            {
                AssertS9(link, 1, Loopback.Message(1, 13, new DataList()));
                Assert.Equal(eCommState.NotCommunicating, link.Eqp.svidCommState.Data.Value);
            }
        }

        /// <summary>
        /// A passive equipment and a GemBase host in active mode, both with the given device ID.
        /// </summary>
        private static void WithGemHost(ushort session_id, Action<TestEquipment, GemBase> body)
        {
            // Both sides use session_id; the host connects actively to the equipment's port.
            // Cleanup closes the host before the equipment and deletes the equipment's database
            // file.
            int port = Loopback.FreePort();
            var eqp = new TestEquipment(Loopback.TempDb());
            eqp.SetPassiveMode(port, session_id, 120);
            var host = new GemBase { m_enumTerminalType = eGemTerminalType.Host };
            host.m_gemDB.Path = Loopback.TempDb();
            host.SetActiveMode("127.0.0.1", port, session_id, 120);
            try
            {
                Assert.True(eqp.Open());
                // The host opens only after the equipment is listening, and body runs only once
                // the link is selected.
                Assert.True(Loopback.WaitFor(() => eqp.m_hsmsLib.IsListeningNow));
                Assert.True(host.Open());
                Assert.True(Loopback.WaitFor(() => host.m_hsmsLib.IsSelected));
                body(eqp, host);
            }
            finally
            {
                host.Close();
                eqp.Close();
                System.IO.File.Delete(eqp.m_gemDB.Path);
            }
        }

        [Fact]
        public void DeviceIdGivenToSetPassiveMode_IsTheOneChecked()
        {
            // With both sides on device ID 1, S1F13 succeeds, so the check uses the ID passed to
            // SetPassiveMode.
            WithGemHost(1, (eqp, host) =>
            {
                Assert.True(host.QueryEstablishComm(Loopback.Timeout));
                Assert.Equal(eCommState.Communicating, eqp.svidCommState.Data.Value);
            });
        }

        [Fact]
        public void Offline_AnswersSxF0AndRefusesToSend()
        {
            using (var link = new Link())
            {
                // While HostOffline, S2F13 is answered with S2F0 but S1F1 still gets S1F2. Posting
                // S5F1 fails, and the previous control state stays Remote.
                link.Eqp.svidControlState.Data.Value = eControlState.HostOffline;

                var reply = link.Query(2, 13, U4List(106));
                Assert.Equal(2, reply.Secs2Stream);
                Assert.Equal(0, reply.Secs2Function);
                Assert.Equal(2, link.Query(1, 1, null).Secs2Function);

                Assert.False(link.Eqp.PostMessage(new SECS2Message(5, 1, true)));
                Assert.Equal(eControlState.Remote, link.Eqp.svidPreviousControlState.Data.Value);
            }
        }

        [Fact]
        public void HostRole_QueriesTheEquipmentAndAnswersItsS1F1()
        {
            WithGemHost(0, (eqp, host) =>
            {
                // The host establishes communication, then its ping and time queries succeed. The
                // equipment's own query is answered by the GemBase host, and that S1F2 reaches the
                // S1F2 hook.
                Assert.True(host.QueryEstablishComm(Loopback.Timeout));
                Assert.True(Loopback.WaitFor(() => host.svidCommState.Data.Value == eCommState.Communicating));
                Assert.True(host.QueryPingPong(Loopback.Timeout));
                Assert.True(host.QueryTimeCheck(Loopback.Timeout));

                Assert.True(eqp.QueryPingPong(Loopback.Timeout));
                Assert.True(Loopback.WaitFor(() => eqp.HasHook("S1F2")));
                Assert.Equal(2, ((SECS2Message)eqp.LastArg).Secs2Function);
            });
        }

        [Fact]
        public void Items_SetFromStringsValidateAndFormat()
        {
            // The bool SetValue takes "T" and "false", treats nonzero numbers as true and 0 as
            // false, and rejects other words.
            var flag = new GemSVar<bool>(1, "Flag", false);
            Assert.True(flag.SetValue("T") && flag.Data.Value);
            Assert.True(flag.SetValue("false") && !flag.Data.Value);
            Assert.True(flag.SetValue("2") && flag.Data.Value);
            Assert.True(flag.SetValue(0) && !flag.Data.Value);
            Assert.False(flag.SetValue("maybe"));

            // The enum SetValue takes a member name or a number: "1" maps to Disabled, 2 to
            // NotCommunicating, and an unknown name fails.
            var state = new GemSVar<eCommState>(2, "State", eCommState.Disabled);
            Assert.True(state.SetValue("Communicating"));
            Assert.Equal(eCommState.Communicating, state.Data.Value);
            Assert.True(state.SetValue("1"));
            Assert.Equal(eCommState.Disabled, state.Data.Value);
            Assert.True(state.SetValue(2));
            Assert.Equal(eCommState.NotCommunicating, state.Data.Value);
            Assert.False(state.SetValue("Nowhere"));

            // The unsigned SetValue parses "42" and rejects "-1".
            var number = new GemSVar<uint>(3, "Number", 0);
            Assert.True(number.SetValue("42"));
            Assert.Equal(42u, number.Data.Value);
            Assert.False(number.SetValue("-1"));

            // char and char[] items convert to items that read back as strings.
            Assert.Equal("x", new ItemBase<char>('x').Convert().GetString());
            Assert.Equal("xy", new ItemBase<char[]>(new[] { 'x', 'y' }).Convert().GetString());

            // Constant 106 has limits 1 and 120: 120 passes while 0 and 121 fail.
            // ValidateValueType accepts a uint and refuses an int.
            var t3 = new GemConstant<uint>(106, "T3", 45, 1, 120, 45, "sec");
            Assert.True(t3.ValidateValueRange(120));
            Assert.False(t3.ValidateValueRange(0));
            Assert.False(t3.ValidateValueRange(121));
            Assert.True(t3.ValidateValueType(5u));
            Assert.False(t3.ValidateValueType(5));

            var gem = new GemBase();
            gem.m_gemDB.Path = Loopback.TempDb();
            // ClockItem follows its GemBase's time format as it is when the value is read: 12
            // digits for 0 and 16 for 1.
            var clock = new ClockItem(5, "Clock", gem);
            gem.m_ecidTimeFormat.Data.Value = 0;
            Assert.Matches(new Regex(@"^\d{12}$"), clock.Data.Value);
            gem.m_ecidTimeFormat.Data.Value = 1;
            Assert.Matches(new Regex(@"^\d{16}$"), clock.ConvertValue().GetString());

            // GetDataList writes five named attributes in a fixed order, with StartMethod last as
            // a boolean.
            var attributes = new CreateObjectArgs { ObjectID = "CJ1", StartMethod = true }.GetDataList();
            Assert.Equal(new[] { "ObjID", "ProcessingCtrlSpec", "MtrlOutSpec", "ProcessOrderMgmt", "StartMethod" },
                Enumerable.Range(0, attributes.Count).Select(i => attributes.SubList(i).SubList(0).GetString()));
            Assert.True(attributes.SubList(4).SubList(1).ElementAt<bool>(0));
        }
    }

    /// <summary>
    /// Disables parallel runs for this collection so the process-wide TZ change cannot reach other
    /// tests.
    /// </summary>
    [CollectionDefinition("LocalZone", DisableParallelization = true)]
    public class LocalZoneCollection { }

    /// <summary>
    /// Runs alone: it sets this process's time zone to one that keeps daylight saving time today.
    /// </summary>
    [Collection("LocalZone")]
    public class LocalZoneTests
    {
        [Fact]
        public void TimeFormat2_GivesTheCurrentUtcOffset()
        {
            // Saves TZ for the finally block and picks a zone in daylight saving time right now.
            // Both zones are ahead of UTC, so the "+" prefix below holds.
            var tz = Environment.GetEnvironmentVariable("TZ");
            var zone = TimeZoneInfo.FindSystemTimeZoneById("Europe/Berlin").IsDaylightSavingTime(DateTime.UtcNow) ? "Europe/Berlin" : "Australia/Sydney";
            Environment.SetEnvironmentVariable("TZ", zone);
            // ClearCachedData makes TimeZoneInfo.Local pick up the new TZ; it is cleared again
            // after TZ is restored.
            TimeZoneInfo.ClearCachedData();
            try
            {
                using (var link = new Link())
                {
                    link.Eqp.m_ecidTimeFormat.Data.Value = 2;
                    // The expected suffix, e.g. +02:00. Both the S2F17 reply and a ClockItem must
                    // end with it.
                    var offset = "+" + TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).ToString(@"hh\:mm");
                    Assert.EndsWith(offset, link.Query(2, 17, null).Secs2Data.GetString());
                    Assert.EndsWith(offset, new ClockItem(5, "Clock", link.Eqp).Data.Value);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", tz);
                TimeZoneInfo.ClearCachedData();
            }
        }
    }
}
