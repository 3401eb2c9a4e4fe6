namespace Semi.Gem.Item
{
    /// <summary>
    /// For data variables (DV) that are only valid when the related event occurs.
    /// </summary>
    public class GemDVar<TValue> : GemVar<TValue>
    {
        /// <summary>
        /// DVID or DataVariableID
        /// </summary>
        public override bool IsDVID
        {
            get { return true; }
        }

        /// <summary>
        /// DV IDs are limited to the ushort range, 0 to 65535.
        /// </summary>
        public GemDVar(ushort id, string name, TValue value) : base(id, name, value) { }
    }
}
