/*
 * Data objects that the GEM database loads and saves: a report with its VID list, an event link
 * with its report ID list and enabled flag, and an equipment constant with its value as text. The
 * two list types convert to and from the comma-joined strings stored in the database. Each
 * Set...List and Get...AsString pair must therefore keep the same format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Semi.Gem.Dictionary;


namespace Semi.Gem.Config
{
    //==============================================================================
    //[struct ItemRptIDVid]
    public class GemDefineReportData
    {
        static log4net.ILog log = log4net.LogManager.GetLogger(typeof(GemDefineReportData));

        public uint m_nReportID { set; get; }
        public List<uint> m_listVidItems { set; get; }

        public GemDefineReportData() 
        {
            m_nReportID = 0;
            m_listVidItems = new List<uint>();

        }

        /// <summary>
        /// Clears first, then splits on commas, drops empty pieces and parses each trimmed piece,
        /// so "1, 2,,3" gives [1,2,3]. The whole parse finishes before AddRange. On a bad piece
        /// such as "x" or "-1", the error is logged, false is returned and the list stays empty.
        /// The empty-piece filter runs before Trim, so "1, ,2" fails on the blank piece.
        /// </summary>
        public bool SetVIDList(string vid_list)
        {
            try
            {
                m_listVidItems.Clear();

                if (!string.IsNullOrEmpty(vid_list))
                {
                    var listVids = (from s in vid_list.Split(new char[] { ',' })
                                    where s.Length > 0
                                    select Convert.ToUInt32(s.Trim())).ToList();

                    m_listVidItems.AddRange(listVids);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Joins with bare commas and no spaces, so the output parses back through SetVIDList to
        /// the same list. An empty list gives an empty string.
        /// </summary>
        public string GetVIDListAsString()
        {
            return string.Join(",", (from x in m_listVidItems select x.ToString()).ToArray());
        }

        public override string ToString()
        {
            return string.Format("RptID({0}) Vids({1})", m_nReportID, GetVIDListAsString());
        }

    }

    ////==============================================================================
    ////[struct ItemEventLinkData]
    public class GemDefineEventLinkData
    {
        static log4net.ILog log = log4net.LogManager.GetLogger(typeof(GemDefineEventLinkData));

        public virtual uint m_nID { set; get; }
        public virtual bool m_bEnabled { set; get; }
        public virtual List<uint> m_listReportID { set; get; }
        
        public GemDefineEventLinkData()
        {
            m_nID = 0;
            m_bEnabled = false;
            m_listReportID = new List<uint>();
        }

        /// <summary>
        /// Parses the same way as SetVIDList, including clearing first and leaving the list empty
        /// on a parse error.
        /// </summary>
        public bool SetReportIDList(string rptid_list)
        {
            try
            {
                m_listReportID.Clear();

                if (!string.IsNullOrEmpty(rptid_list))
                {
                    var listReportIDs = (from s in rptid_list.Split(new char[] { ',' }) 
                                    where s.Length > 0 
                                    select Convert.ToUInt32(s.Trim())).ToList();

                    m_listReportID.AddRange(listReportIDs);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return false;
            }

            return true;
        }

        public string GetReportIDListAsString()
        {
            return string.Join(",", (from x in m_listReportID select x.ToString()).ToArray());
        }

        public override string ToString()
        {
            return string.Format("EvtID({0}) Rpts({1})", m_nID, GetReportIDListAsString());
        }
    }

    //==============================================================================
    //[struct GemDefineEcidData]
    public class GemEqpConstantData
    {
        static log4net.ILog log = log4net.LogManager.GetLogger(typeof(GemEqpConstantData));

        public virtual uint m_nECID { set; get; }
        public virtual string m_strValue { set; get; }
        
        /// <summary>
        /// Only the value is set here; m_nECID keeps its default of 0 until assigned.
        /// </summary>
        public GemEqpConstantData()
        {
            m_strValue = "";
        }

        public override string ToString()
        {
            return string.Format("ECID({0}) Value({1})", m_nECID, m_strValue);
        }
    }
}
