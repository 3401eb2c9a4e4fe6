/*
 * Holds the inputs for creating a process job on one carrier, plus an ACK and an error list for
 * the outcome. The inputs are the job ID, the carrier, the slot and substrate lists, a recipe or
 * spec ID with recipe parameters, and start flags. The collections start empty and ACK starts
 * true, so a handler only has to change it on rejection.
 */
using System.Collections.Generic;
using Semi.Secs;
using Semi.Gem;
using Semi.Gem.State;

namespace Semi.Gem.Item
{
    public class PRJobMultiCreateArgs
    {
        public string PRJobID { get; set; } = "";
        public string CarrierID { get; set; } = "";
        public List<byte> SlotID { get; set; } = new List<byte>();
        public List<string> SubstrateID { get; set; } = new List<string>();
        public string SpecOrPPID { get; set; } = "";
        public List<PRJobRecipeItem> PRJobRecipeItems { get; private set; } = new List<PRJobRecipeItem>();
        public byte MF { get; set; }
        public byte RecipeMethod { get; set; }
        public bool ProcessStart { get; set; }
        public bool ACK { get; set; } = true;
        public List<CarrierActionError> ErrorList { get; private set; } = new List<CarrierActionError>();
    }

    public class PRJobRecipeItem
    {
        public string RecipeParam { get; set; } = "";
        public bool RecipeValue { get; set; }
    }
}
