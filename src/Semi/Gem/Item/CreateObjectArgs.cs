/*
 * Collects the fields of an object-creation request and turns them into a nested SECS list.
 * CreateObjectArgs holds the object ID, job ID and ordering and start flags, plus an ACK and an
 * error list for the outcome. GetDataList builds the attribute tree from these fields and calls
 * MtrlOutSpec for the source and destination entries. Slot lists are read when GetDataList runs,
 * so callers fill SourceSlotID and DestSlotID before calling it.
 */
using System.Collections.Generic;
using Semi.Secs;
using Semi.Secs.Items;
using Semi.Gem;
using Semi.Gem.State;
using Semi.Secs.Utils;

namespace Semi.Gem.Item
{
    public class CreateObjectArgs
    {
        public string ObjectSpec { get; set; } = "";
        public string ObjectType { get; set; } = "";
        public string ObjectID { get; set; } = "";
        public string PRJobID { get; set; } = "";
        public MtrlOutSpec MtrlOutSpec { get; private set; } = new MtrlOutSpec();
        public byte ACK { get; set; } = 0;
        public byte ProcessOrderMgmt { get; set; } = 0;
        public bool StartMethod { get; set; } = false;
        public List<CarrierActionError> ErrorList { get; private set; } = new List<CarrierActionError>();

        /// <summary>
        /// Builds five name/value pairs in order: ObjID, ProcessingCtrlSpec, MtrlOutSpec,
        /// ProcessOrderMgmt and StartMethod. ProcessingCtrlSpec holds one entry made of the job ID
        /// and two empty lists. ProcessOrderMgmt is sent as a one-byte unsigned item and
        /// StartMethod as a boolean. ObjectSpec, ObjectType, ACK and ErrorList are not written into
        /// this list.
        /// </summary>
        public DataList GetDataList()
        {
            DataList msg = new DataList()
            {
                new DataList(){ new DataItemASCII("ObjID"), new DataItemASCII(this.ObjectID) },
                //sub-spec
                new DataList() {
                    new DataItemASCII("ProcessingCtrlSpec"),
                    new DataList(){
                        new DataList()
                        {
                            new DataItemASCII(this.PRJobID),
                            new DataList(),  //RecipeSpec
                            new DataList(),  //RecipeMethod
                        }
                    }
                },

                //sub-spec
                new DataList() {
                    new DataItemASCII("MtrlOutSpec"),
                    new DataList(){ 
                        new DataList()
                        {
                            // The single entry pairs the source list with the destination list,
                            // giving [[Source, slots], [Dest, slots]].
                            this.MtrlOutSpec.GetDataListSource(),
                            this.MtrlOutSpec.GetDataListDest()
                        }
                    }
                },
                //sub-spec
                new DataList()
                {                       
                    new DataItemASCII("ProcessOrderMgmt"),//sub-spec
                    new DataItemUInt8(ProcessOrderMgmt),   //processOrderMgmt
                },
                new DataList()
                {
                    new DataItemASCII("StartMethod"),//start_method
                    new DataItemBoolean(StartMethod),
                },
            };

            return msg;
        }
    }

    public class MtrlOutSpec
    {
        public string Source { get; set; } = "";
        public List<byte> SourceSlotID { get; private set; } = new List<byte>();
        public string Dest { get; set; } = "";
        public List<byte> DestSlotID { get; private set; } = new List<byte>();

        /// <summary>
        /// Internal, so code outside this assembly gets an instance only through
        /// CreateObjectArgs.MtrlOutSpec.
        /// </summary>
        internal MtrlOutSpec()
        {
        }

        /// <summary>
        /// Yields [Source, [slot, ...]] with each slot as a one-byte unsigned item in list order.
        /// For example, slots 1 and 3 give [Source, [1, 3]], and with no slots the inner list is
        /// empty.
        /// </summary>
        public DataList GetDataListSource()
        {
            DataList slots = new DataList();
            foreach (var i in SourceSlotID)
                slots.Add(new DataItemUInt8(i));

            return new DataList() {
                new DataItemASCII(Source),
                slots
            };
        }

        /// <summary>
        /// Same shape as GetDataListSource, built from Dest and DestSlotID.
        /// </summary>
        public DataList GetDataListDest()
        {
            DataList slots = new DataList();
            foreach (var i in DestSlotID)
                slots.Add(new DataItemUInt8(i));

            return new DataList() {
                new DataItemASCII(Dest),
                slots
            };
        }

    }
}
