/*
 * Enumerations of GEM status and acknowledgement codes: trace initialization results, alarm
 * categories and enable flags, and the replies to report definition, equipment constant change and
 * event link requests. All but eTIAACK are backed by byte, so each value fits in one byte. eTIAACK
 * is int-backed, and its values are set by declaration order.
 */
using System.Collections.Generic;

namespace Semi.Gem
{
    //===============================================================
    //[enum.eTIAACK]
    public enum eTIAACK
    {
        EverythingCorrect = 0,
        /// <summary>
        /// Values after EverythingCorrect are implicit and count up from 1, so NoSuchModuleID is 8.
        /// Reordering the members changes the codes.
        /// </summary>
        TooManySVIDs,
        NoMoreTracesAllowed,
        InvalidPeriod,
        SamplePeriodIsEmpty,
        AbnormalSamplingPerioddata,
        ReportingGroupSizeIsTooBig,
        NotExistSVID,
        NoSuchModuleID,
    }
}


namespace Semi.Gem.Dictionary
{
    //===============================================================
    //[enum.eALCD]
    public enum eALCD : byte
    {
        NotUsed = 0,
        PersonalSafety = 1,
        EquipmentSafety = 2,
        ParameterControlWarning = 3,
        ParameterControlError = 4,
        IrrecoverableError = 5,
        EquipmentStatusWarning = 6,
        AttensionFlags = 7,
        DataIntegrity = 8,
        /// <summary>
        /// Reserved is one above the highest named category, as are the Reserved members of eDRACK
        /// and eLRACK.
        /// </summary>
        Reserved = 9,
    }

    //===============================================================
    //[enum.eALED]
    public enum eALED : byte
    {
        Disable = 0,
        Enable = 1,
    }

    //===============================================================
    //[enum.eDRACK]
    public enum eDRACK : byte
    {
        Accept = 0,
        InsufficientSpace = 1,
        InvalidFormat = 2,
        AtLeastOneReportIDAlreadyDefined = 3,
        AtLeastOneVIDDoesNotExist = 4,
        Reserved = 5,
    }

    //===============================================================
    //[enum.eEAC]
    public enum eEAC : byte
    {
        Acknowledge = 0,
        Denied_EcidDoseNotExist = 1,
        Denied_Busy = 2,
        Denied_ValueOutOfRange = 3,
        InvalidFormat = 4,
        Denied_Reserve = 5,
    }

    //===============================================================
    //[enum.eLRACK]
    public enum eLRACK : byte
    {
        Accepted = 0,
        InsufficientSpace =1 ,
        InvalidFormat = 2,
        AtLeastOneCEIDAlreadyDefined = 3,
        AtLeastOneCEIDDoesNotExist = 4,
        AtLeastOneRptIDDoesNotExist = 5,
        Reserved = 6,
    }
}
