using System.Collections.Generic;
using Semi.Secs;
using Semi.Gem;
using Semi.Gem.State;

namespace Semi.Gem.Item
{
    /// <summary>
    /// eqpt->host 建Carrier時
    /// </summary>
    public class CarrierActionArgs
    {
        /// <summary>
        /// EQPID
        /// </summary>
        public string EQPID { get; set; } = "";
        /// <summary>
        /// 送步指示（“ONE” or “ALL”）
        /// </summary>
        public string JobOrder { get; set; } = "";
        /// <summary>
        /// CarrierAction
        /// </summary>
        public string CarrierAction { get; set; } = "";
        /// <summary>
        /// Sorter的種類（“DST”“ALIGN_TM_2”“FLIP_TM”etc.）
        /// </summary>
        public string sorterType { get; set; } = "";
        /// <summary>
        /// Loadport ID
        /// </summary>
        public string inPortId { get; set; } = "";
        /// <summary>
        /// Load Carrier ID
        /// </summary>
        public string inCarrId { get; set; } = "";
        /// <summary>
        /// Unload Loadport ID
        /// </summary>
        public string outPortId { get; set; } = "";        
        /// <summary>
        /// Unload Carrier ID
        /// </summary>
        public string outCarrId { get; set; } = "";
        /// <summary>
        /// Pricess Program ID
        /// </summary>
        public string PPID { get; set; } = "";
        /// <summary>
        /// Usage
        /// </summary>
        public string Usage { get; set; } = "";
        /// <summary>
        /// Slot資料清單
        /// </summary>
        public List<SlotDataItem> SlotDatas { get; private set; } = new List<SlotDataItem>();
        /// <summary>
        /// Acknowledge code for the carrier action. It is a byte and stays 0 until a handler sets
        /// it.
        /// </summary>
        public byte ACK { get; set; }
        /// <summary>
        /// Errors collected for the carrier action. The setter is private, so callers add to this
        /// list but cannot replace it.
        /// </summary>
        public List<CarrierActionError> ErrorList { get; private set; } = new List<CarrierActionError>();
    }

    /// <summary>
    /// One entry of SlotDatas. Every field is a string that starts empty, so an unset field reads
    /// as "" and never as null.
    /// </summary>
    public class SlotDataItem
    {
        /// <summary>
        /// LOAD SLOT
        /// </summary>
        public string inCarrSlotNo { get; set; } = "";
        /// <summary>
        /// 進片檢點 0:未Check 1:有Check
        /// </summary>
        public string manualInsp { get; set; } = "";
        /// <summary>
        /// Met 基材ID
        /// </summary>
        public string prodMtrlId { get; set; } = "";
        /// <summary>
        /// Met 基材狀態
        /// </summary>
        public string slotState { get; set; } = "";
        /// <summary>
        /// Unload SLOT
        /// </summary>
        public string outCarrSlotNo { get; set; } = "";
        /// <summary>
        /// 基材ID
        /// </summary>
        public string lotId { get; set; } = "";
        /// <summary>
        /// Wafer正面方向
        /// </summary>
        public string mtrlFace { get; set; } = "";
    }

    /// <summary>
    /// One entry of an ErrorList, pairing a numeric code with its display text.
    /// </summary>
    public class CarrierActionError
    {
        public ulong ErrorCode { get; set; }
        public string ErrorText { get; set; } = "";
    }
}
