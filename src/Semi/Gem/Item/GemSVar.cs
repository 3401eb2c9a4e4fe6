using log4net;

using Semi.Secs.Items;
using Semi.Secs.Utils;

namespace Semi.Gem.Item
{
    /// <summary>
    /// For generic status variables (SV) and any other status variables not defined by this Specification.
    /// </summary>
    public class GemSVar<TValue> : GemVar<TValue>
    {
        /// <summary>
        /// SVID or SECSVariableID
        /// </summary>
        public override bool IsSVID
        {
            // GemConstant derives from this class and overrides this back to false.
            get { return true; }
        }

        /// <summary>
        /// Status variable IDs take the full uint range, unlike GemDVar.
        /// </summary>
        public GemSVar(uint id, string name, TValue value) : base(id, name, value) { }
    }
}
