/*
 * Holds the SECS item formats used by default for SVID, UNITS and COMMACK values; a new instance
 * starts as UInt32, ASCII and Binary respectively, and each can be reassigned.
 */
using Semi.Secs.Items;
using System;
using System.Collections.Generic;

namespace Semi.Gem.Dictionary
{
    public class ItemDefaultType
    {
        public eItemFormatCodes SVID { get; set; }
        public eItemFormatCodes UNITS { get; set; }
        public eItemFormatCodes COMMACK { get; set; }

        public ItemDefaultType()
        {
            SVID = eItemFormatCodes.UInt32;
            UNITS = eItemFormatCodes.ASCII;
            COMMACK = eItemFormatCodes.Binary;
        }
    }
}
