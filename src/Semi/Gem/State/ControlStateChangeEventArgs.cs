namespace Semi.Gem.State
{
    /// <summary>
    /// define several event arguments
    /// </summary>
    public class ControlStateChangeEventArgs
    {
        /// <summary>
        /// if hostrequesttonline was rejected, set this to true from user program
        /// </summary>
        public bool Cancel { get; set; }
        /// <summary>
        /// reject reason
        /// </summary>
        public byte ReasonCode { get; set; }
    }
}
