/*
 * Runs a GEM example in one of two roles chosen on the command line: equipment, which listens
 * passively on a port until Enter is pressed, or host, which connects actively, waits to be
 * selected and then sends three queries. Both roles configure the connection mode, call Open and
 * then RunStateLoop, and call Close before returning an exit code.
 */
using System;
using System.Threading;
using Semi.Gem;

namespace GemExample
{
    /// <summary>
    /// An equipment program: a GemBase subclass that writes its log to the console.
    /// </summary>
    class ExampleEquipment : GemBase
    {
        public override void LogNormal(string strLog)
        {
            Console.WriteLine("[Normal] " + strLog);
        }
        public override void LogWarning(string strLog)
        {
            Console.WriteLine("[Warning] " + strLog);
        }
        /// <summary>
        /// LogError prints only the message and ignores the error code and the warning flag.
        /// </summary>
        public override void LogError(string strLog, uint nErrorCode = 0, bool bWarning = false)
        {
            Console.WriteLine("[Error] " + strLog);
        }
    }

    class Program
    {
        /// <summary>
        /// Returns 2 when the argument count or role word does not match, otherwise the chosen
        /// role's result; a non-numeric port makes int.Parse throw a FormatException.
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "equipment")
                return RunEquipment(int.Parse(args[1]));
            if (args.Length == 3 && args[0] == "host")
                return RunHost(args[1], int.Parse(args[2]));

            Console.Error.WriteLine("usage: GemExample equipment PORT | GemExample host ADDRESS PORT");
            return 2;
        }

        static int RunEquipment(int port)
        {
            ExampleEquipment eqp = new ExampleEquipment();
            eqp.m_commonDict.MDLN.Data.Value = "GemExample";
            eqp.m_commonDict.SOFTREV.Data.Value = "1.0.0";

            eqp.LoadEcDataFromGemDB();
            eqp.LoadDefinedReportData();
            eqp.LoadDefinedEventsData();

            eqp.SetPassiveMode(port, 0, 120);
            eqp.Open();
            eqp.RunStateLoop();
            Console.WriteLine("Equipment listens on port {0}. Press Enter to stop.", port);

            // Blocks until a line is read from the console, then closes the equipment.
            Console.ReadLine();
            eqp.Close();
            return 0;
        }

        static int RunHost(string address, int port)
        {
            GemBase host = new GemBase();
            host.m_enumTerminalType = eGemTerminalType.Host;
            host.SetActiveMode(address, port, 0, 120);
            host.Open();
            host.RunStateLoop();

            // Polls every 100 ms for at most 300 rounds, about 30 seconds, and stops early once
            // the session reports selected.
            for (int i = 0; i < 300 && !host.m_hsmsLib.IsSelected; i++)
                Thread.Sleep(100);
            if (!host.m_hsmsLib.IsSelected)
            {
                Console.WriteLine("Not selected by {0}:{1}.", address, port);
                host.Close();
                return 1;
            }

            // All three queries run even if an earlier one fails; the exit code is 0 only when
            // every one succeeds, otherwise 1.
            bool establish = host.QueryEstablishComm();
            Console.WriteLine("QueryEstablishComm: {0}", establish ? "success" : "failure");
            bool ping = host.QueryPingPong();
            Console.WriteLine("QueryPingPong: {0}", ping ? "success" : "failure");
            bool time = host.QueryTimeCheck();
            Console.WriteLine("QueryTimeCheck: {0}", time ? "success" : "failure");

            host.Close();
            return (establish && ping && time) ? 0 : 1;
        }
    }
}
