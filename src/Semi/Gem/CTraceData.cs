/*
 * Manages one trace-data collection request. The constructor checks the hhmmss sampling period (at
 * least 10 seconds) and the group size (at most 1000), throwing CTraceException with an
 * acknowledge code when a check fails. It then starts a one-shot timer whose ticks count samples
 * and call OnPeriod. The timer is re-armed only when OnPeriod is set and returns false. Callers
 * add one value per SVID through AddTraceData, and GetAllSv returns a full group and empties the
 * buffers. Dispose nulls the timer under the lock, so a later tick does nothing.
 */
using Semi.Gem.Item;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Semi.Gem {
    public class CTraceData : IDisposable {
        public uint m_nTRID { get; set; }
        public uint m_nCurrentSampleCount { get; set; }
        public uint AccumulatedCount { get { return m_nAccumulatedCount; } }
        /// <summary>
        /// The "ff" specifier gives hundredths of a second, so the result is always 16 characters.
        /// </summary>
        public string m_strSampleTime { get { return m_DTSampled.ToString("yyyyMMddHHmmssff"); } }
        private TimeSpan SamplePeriod { get; set; }

        private uint m_nTotalSample;
        private uint m_nReportGroupSize;
        private DateTime m_DTSampled;

        private uint m_nAccumulatedCount = 0;

        /// <summary>
        /// Compares against the per-group count, which only ResetCurrentCount sets back to zero.
        /// AccumulatedCount keeps growing across groups.
        /// </summary>
        public bool IsMadeGroup {
            get { return m_nCurrentSampleCount >= m_nReportGroupSize; }
        }

        public bool IsCompleted {
            get { return m_nAccumulatedCount >= m_nTotalSample; }
        }

        public override string ToString() {
            return string.Format("TRID:{0} DSMP:{1}sec RPGRPSZ:{2} TOTSMP:{3}",
                                m_nTRID, SamplePeriod.TotalSeconds, m_nReportGroupSize, m_nTotalSample);
        }

        private List<CTraceDataItem> m_ListTraceItem = new List<CTraceDataItem>();

        public CTraceData(uint nTrId, string strSamplingPeriod, uint nTotalSample, uint nReportGroupSize, List<uint> listSvID) {
            m_nTRID = nTrId;
            m_nCurrentSampleCount = 0;
            m_nTotalSample = nTotalSample;
            m_nReportGroupSize = nReportGroupSize;
            if (string.IsNullOrEmpty(strSamplingPeriod))
                throw new CTraceException(eTIAACK.SamplePeriodIsEmpty, "Sampling Period is Empty");
            // Only the length is checked here. Non-numeric text fails later in int.Parse. For
            // example, "000130" parses to 90 seconds.
            if (strSamplingPeriod.Length != "hhmmss".Length)
                throw new CTraceException(eTIAACK.AbnormalSamplingPerioddata, "Abnormal Sampling Period data : {0} ", strSamplingPeriod);
            if (nReportGroupSize > 1000)
                throw new CTraceException(eTIAACK.ReportingGroupSizeIsTooBig, "Reporting Group Size is too big : {0} ", nReportGroupSize);
            try {
                SamplePeriod = new TimeSpan(0,
                    int.Parse(strSamplingPeriod.Substring(0, 2)),
                    int.Parse(strSamplingPeriod.Substring(2, 2)),
                    int.Parse(strSamplingPeriod.Substring(4, 2)));
            }
            catch (Exception ex) {
                throw new CTraceException(eTIAACK.InvalidPeriod,
                    "Sampling Period Parsing Error : {0}", ex.Message);
            }
            // "000009" is rejected here; "000010" is the smallest accepted period.
            if (SamplePeriod.TotalSeconds < 10)
                throw new CTraceException(eTIAACK.InvalidPeriod, "Sample period is too small : {0}sec, Minimum 10 seconds", SamplePeriod.TotalSeconds);

            listSvID.ForEach(x => m_ListTraceItem.Add(new CTraceDataItem(x)));
            // The period argument is infinite, so the timer fires once per arming, and OnTriggered
            // must re-arm it after each tick.
            m_TimerSampling = new System.Threading.Timer(OnTriggered, this, SamplePeriod, Timeout.InfiniteTimeSpan);
        }
        ~CTraceData() {
            if (m_TimerSampling != null)
                m_TimerSampling.Dispose();
        }

        public void Dispose() {
            lock (this) {
                if (m_TimerSampling != null) {
                    m_TimerSampling.Dispose();
                    m_TimerSampling = null;
                }
            }
        }

        #region // Periodic Event
        public Func<CTraceData, bool> OnPeriod;

        private System.Threading.Timer m_TimerSampling;

        /// <summary>
        /// The timer is stopped first, so ticks never overlap while OnPeriod runs. A true return
        /// from OnPeriod leaves it stopped, which ends sampling until something else changes the
        /// timer.
        /// </summary>
        private void OnTriggered(object Obj) {
            lock (this) {
                if (m_TimerSampling == null) return;
                m_TimerSampling.Change(Timeout.Infinite, Timeout.Infinite);
            }
            // Both counters and the sample time are updated outside the lock.
            m_nAccumulatedCount++;
            m_nCurrentSampleCount++;
            m_DTSampled = DateTime.Now;

            if (OnPeriod == null) return;
            if (OnPeriod(this)) return;
            lock (this) {
                if (m_TimerSampling != null)
                    m_TimerSampling.Change(SamplePeriod, Timeout.InfiniteTimeSpan);
            }
        }
        #endregion
        public void ResetCurrentCount() {
            m_nCurrentSampleCount = 0;
        }
        public void AddTraceData(Dictionary<uint, object> listSV) {
            // Every SVID must be a key in listSV; a missing key throws KeyNotFoundException.
            m_ListTraceItem.ForEach(x => x.Add(listSV[x.SVID].ToString()));
        }
        public void AddTraceData(List<GemVar> listGemVar) {
            m_ListTraceItem.ForEach(x =>
            {
                // Find returns null when no GemVar has this SVID, and the next line then throws
                // NullReferenceException.
                GemVar gemVar = listGemVar.Find(y => y.ID.Value == x.SVID);
                x.Add(gemVar.GetValue().ValueObject.ToString());
            });
        }

        public List<string> GetAllSv() {
            List<string> listRet = new List<string>();

            // Output is sample-major. With a group size of 2 and SVIDs A and B, the order is A0,
            // B0, A1, B1. Each item must hold at least m_nReportGroupSize values, or the indexer
            // throws.
            for (int i = 0; i < m_nReportGroupSize; i++) {
                m_ListTraceItem.ForEach(x => listRet.Add(x[i]));
            }
            // Clearing every item means the next group's values start again at index 0.
            m_ListTraceItem.ForEach(x => x.Clear());

            return listRet;
        }
    }

    public class CTraceDataItem : List<string> {
        private uint m_nSVID;
        public uint SVID { get { return m_nSVID; } }
        public CTraceDataItem(uint nSVID) {
            m_nSVID = nSVID;
        }
    }

    public class CTraceException : Exception {
        public eTIAACK TIACK { get; protected set; }
        public CTraceException(eTIAACK nTIACK, string strFormat, params object[] Param) {
            TIACK = nTIACK;
            // The message is formatted once here and returned unchanged by Message.
            m_strMessage = string.Format(strFormat, Param);
        }
        public CTraceException(eTIAACK nTIACK, Exception ex) {
            TIACK = nTIACK;
            m_strMessage = ex.Message;
        }
        public override string Message {
            get { return m_strMessage; }
        }
        private string m_strMessage = "";
    }

}
