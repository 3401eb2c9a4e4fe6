/*
 * Supplies a status variable whose string value is the current local time, rebuilt every time Data
 * is read. The format comes from the owning gem's m_ecidTimeFormat constant, so Gem must be
 * assigned before the first read.
 */
using System;
using System.Collections.Generic;
using Semi.Gem.State;
using Semi.Gem.Item;

namespace Semi.Gem.Dictionary
{
    public class ClockItem : GemSVar<string>
    {
        public GemBase Gem { get; set; }
        public override ItemBase<string> Data
        {
            get
            {
                DateTime dtNow = DateTime.Now;
                // A format value other than 0, 1 or 2 matches no case, so the last stored string
                // is returned unchanged.
                switch (Gem.m_ecidTimeFormat.Data.Value)
                {
                    case 0:
                        base.Data.Value = dtNow.ToString("yyMMddHHmmss");
                        break;
                    case 1:
                        base.Data.Value = dtNow.ToString("yyyyMMddHHmmssff");
                        break;
                    case 2:
                        TimeSpan utcOffset = TimeZoneInfo.Local.GetUtcOffset(dtNow);
                        // The sign comes from TotalSeconds, and the hours and minutes are made
                        // positive. An offset of minus five hours thirty has Hours -5 and Minutes
                        // -30, which gives -05:30. A zero offset gives +00:00.
                        base.Data.Value = string.Format("{0}{1}{2:00}:{3:00}", dtNow.ToString("yyyy-MM-ddTHH:mm:ss.fff"),
                            utcOffset.TotalSeconds >= 0 ? "+" : "-",
                            Math.Abs(utcOffset.Hours),
                            Math.Abs(utcOffset.Minutes));
                        break;
                }
                return base.Data;
            }
            protected set
            {
                base.Data = value;
            }
        }

        public ClockItem(ushort id, string name, GemBase gem)
            : base(id, name, "")
        {
            Gem = gem;
        }
    }
}
