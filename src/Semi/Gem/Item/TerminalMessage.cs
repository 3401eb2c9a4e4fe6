/*
 * Records one terminal text message with its terminal ID, which side sent it, and the local time
 * at which the object was created; both constructors stamp that time.
 */
using System;

namespace Semi.Gem.Item
{
    public class TerminalMessage
    {
        public TerminalMessage()
        {
            Message = "";
            TransferedTime = DateTime.Now;
            HostSideMessage = false;
            TerminalID = 0;
        }

        public TerminalMessage(int tid, string message, bool host_side)
        {
            TerminalID = tid;
            Message = message;
            HostSideMessage = host_side;
            TransferedTime = DateTime.Now;
        }

        public DateTime TransferedTime { get; set; }
        public string Message { get; set; }
        public bool HostSideMessage { get; set; }
        public int TerminalID { get; set; }

        public override string ToString()
        {
            // Renders the timestamp with milliseconds, then the terminal ID in brackets, then the
            // text; terminal 3 with text Ready gives the timestamp followed by [3] - Ready.
            return string.Format("{0}[{1}] - {2}", TransferedTime.ToString("yyyy-MM-dd HH:mm:ss.fff"), TerminalID, Message);
        }
    }
}
