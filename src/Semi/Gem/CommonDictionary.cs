/*
 * Holds the common model-name and software-revision variables, with IDs 220 and 221 and empty
 * initial strings, and adds both to the owning GemBase's VID list when constructed.
 */
namespace Semi.Gem
{
    #region Attribute class - Common

    public class CommonDictionary
    {

        private GemBase Gem { get; set; }

        public Semi.Gem.Item.GemSVar<string> MDLN { get; set; }
        public Semi.Gem.Item.GemSVar<string> SOFTREV { get; set; }

        public CommonDictionary(GemBase gem)
        {
            Gem = gem;

            MDLN = new Item.GemSVar<string>(220, "MDLN", "");
            SOFTREV = new Item.GemSVar<string>(221, "SOFTREV", "");

            RegisterVIDs();
        }

        private void RegisterVIDs()
        {
            Gem.m_listGemVID.Add(this.MDLN);
            Gem.m_listGemVID.Add(this.SOFTREV);
        }
    }
    #endregion

}
