using System;
using System.Collections.Generic;
using Semi.Secs.Items;
using Semi.Gem.State;

namespace Semi.Gem.Item
{
    /// <summary>
    /// A class describing an event that can occur within the equipment and that is defined by the IC.
    /// </summary>
    public class GemEvent : IComparable
    {
        public GemBase Gem { get; set; }

        public event Action<GemEvent> EventOccured;

        public ItemBase<uint> m_nID { get; protected set; }
        public ItemBase<string> m_strName { get; protected set; }
        /// <summary>
        /// A collection that links various types of data that form part or all of the definition of this type of custom data.
        /// </summary>
        public List<GemVar> m_listVID { get; protected set; }
        /// <summary>
        /// A set of report.
        /// </summary>
        public List<GemReport> m_listReport { get; protected set; }
        /// <summary>
        /// A flag whether or not this event would be reported to the host.
        /// </summary>
        public bool m_bEnabled { get; set; }
        /// <summary>
        /// Pairs of Tag and Object for additional information.
        /// </summary>
        public Dictionary<string, object> m_dicTags { get; protected set; }
        public bool bWriteLog = true;  //control whether this event writes a log

        public GemEvent(GemBase gem)
        {
            Gem = gem;
            m_nID = new ItemBase<uint>();
            m_strName = new ItemBase<string>("");
            m_listVID = new List<GemVar>();
            m_listReport = new List<GemReport>();
            // New events start disabled, so nothing reaches the host until m_bEnabled is set.
            m_bEnabled = false;
            m_dicTags = new Dictionary<string, object>();
        }
        public GemEvent(GemBase gem, uint id, string name, bool bWriteLog=true)
            : this(gem)
        {
            m_nID.Value = id;
            m_strName.Value = name;
            this.bWriteLog = bWriteLog;
        }

        /// <summary>
        /// Orders by m_nID, ascending. Anything that is not a GemEvent, including null, compares as
        /// equal.
        /// </summary>
        public int  CompareTo (object obj)
        {
 	        GemEvent val = obj as GemEvent;
            if (val != null)
            {
                uint xval = m_nID.Value;
                uint xval2 = val.m_nID.Value;
                if (xval == xval2)
                    return 0;
                return xval > xval2 ? 1 : -1;
            }
            return 0;
        }

        /// <summary>
        /// Appends without checking for duplicates, so a variable registered twice appears twice.
        /// </summary>
        public void RegisterVID(params GemVar[] vars)
        {
            m_listVID.AddRange(vars);
        }

        /// <summary>
        /// Local EventOccured handlers run first and always run, even when the event is disabled or
        /// Gem is null. A host report is sent only when Gem is set and m_bEnabled is true. The log
        /// line is written only when EventReport returns true and bWriteLog is set.
        /// </summary>
        public virtual void TriggerEvent(string strCarrierID = "")
        {
            if (EventOccured != null)
            {
                EventOccured(this);
            }

            if (Gem != null)
            {
                if (m_bEnabled)
                {
                    if (Gem.EventReport(this))
                    {
                        if (bWriteLog)
                        {
                            Gem.LogNormal("", "", strCarrierID, string.Format("Report {0}", m_strName.Value));     // log
                        }
                    }
                }
            }
        }
    }
}
