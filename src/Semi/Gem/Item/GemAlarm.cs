/*
 * Represents one alarm and posts it to the host as an S5F1 message whenever its active flag
 * changes. The base constructor subscribes OnValueChanged to m_bActived.ValueChanged, so setting
 * m_bActived.Value is what triggers ReportAlarm. The ALCD byte combines the category in m_cALCD
 * with a top bit that reflects the active state. Alarms are ordered by ALID through CompareTo.
 */
using System;
using System.Text;
using Semi.Secs.Items;
using Semi.Secs.Utils;
using log4net;
using Semi.Secs;
using Semi.Gem.Dictionary;

namespace Semi.Gem.Item
{
    public class GemAlarm : IComparable
    {
        public GemBase Gem { get; set; }

        /// <summary>
        /// Alarm identifier.
        /// </summary>
        public ItemBase<uint> m_nALID { get; protected set; }
        public ItemBase<string> m_strALTX { get; protected set; }
        public ItemBase<bool> m_bEnabled { get; protected set; }
        /// <summary>
        /// 定義alarm的第一byte  bit8 bit7跟bit6
        /// </summary>
        public ItemBase<byte> m_cALCD { get; protected set; }  //bit7 = 0 error 1 warning
                                                               //define by user program
        public ItemBase<bool> m_bActived { get; protected set; }  //charge or discharge
                                                                  //define by user program //bit8

        public GemAlarm(GemBase gem)
        {
            m_nALID = new ItemBase<uint>(0);
            m_strALTX = new ItemBase<string>("");
            m_bEnabled = new ItemBase<bool>(true);
            m_cALCD = new ItemBase<byte>(0x02);
            m_bActived = new ItemBase<bool>(false);
            Gem = gem;
            m_bActived.ValueChanged += OnValueChanged;
        }
        public GemAlarm(GemBase gem, uint alid, int code, string text) : this(gem)
        {
            m_nALID.Value = alid;
            m_strALTX.Value = text;
            // The cast keeps only the low byte of code; the set bit is added separately in
            // GetActiveCode.
            m_cALCD.Value = (byte)code;
        }
        public GemAlarm(GemBase gem, uint alid, eALCD code, string text) : this(gem, alid, (int)code, text) { }

        public virtual DataItemBinary GetActiveCode()
        {
            // For example, category 0x02 gives 0x82 while active and 0x02 when cleared. If m_cALCD
            // already has bit 0x80 set, the byte reads as set whatever m_bActived holds.
            byte cAlarmSetBit = m_bActived.Value ? (byte)0x80 : (byte)0x00;
            return new DataItemBinary(new byte[] {(byte)(m_cALCD.Value | cAlarmSetBit)});
        }

        /// <summary>
        /// GEM can send the alarm to the host when it is enabled.
        /// </summary>
        public virtual bool ReportAlarm()
        {
            // Without a gem nothing is sent and false is returned. A disabled alarm still returns
            // true even though no S5F1 is posted.
            if (Gem == null) return false;
            //S5F1
            if (m_bEnabled.Value)
            {
                SECS2Message s5f1 = new SECS2Message(5, 1, true);
                // The body lists ALCD, ALID and ALTX in that order.
                s5f1.SetData(
                    new DataList()
                    {
                        GetActiveCode(),//ALCD,
                        m_nALID.Convert(),   //ALID
                        m_strALTX.Convert()  //ALTX
                    });
                Gem.PostMessage(s5f1);
            }

            return true;
        }

        /// <summary>
        /// Orders by ALID. Anything that is not a GemAlarm, including null, compares as equal.
        /// </summary>
        public int CompareTo(object obj)
        {
            GemAlarm val = obj as GemAlarm;
            if (val != null)
            {
                uint xval = m_nALID.Value;
                uint xval2 = val.m_nALID.Value;
                if (xval == xval2)
                    return 0;
                return xval > xval2 ? 1 : -1;
            }
            return 0;
        }

        private void OnValueChanged(ItemBase<bool> alarm, bool prev, bool next)
        {
            // Skips reporting when the old and new values match, so only a real set/clear
            // transition sends S5F1.
            if (prev == next) return;

            ReportAlarm();
        }
    }
}
