/*
 * Groups a report ID with the variables whose values make up that report; the list starts empty
 * and the ID starts at zero.
 */
using System.Collections.Generic;

namespace Semi.Gem.Item
{
    public class GemReport
    {
        public ItemBase<uint> ID { get; protected set; }
        public List<IGemVar> VIDs { get; protected set; }

        public GemReport()
        {
            ID = new ItemBase<uint>();
            VIDs = new List<IGemVar>();
        }
    }
}
