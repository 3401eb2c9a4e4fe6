/*
 * Tells which side of the connection a GEM terminal plays: equipment or host.
 */
namespace Semi.Gem
{
    //==============================================================================
    //[enum.eGemTerminalType]
    public enum eGemTerminalType
    {
        Equipment, Host
    }
}
