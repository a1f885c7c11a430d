namespace RalreRel.Services
{
    /// <summary>
    /// Long and short differ only in display time.
    /// </summary>
    public interface IToastManager
    {
        /// <summary>
        /// Create and show a temporary toast message
        /// </summary>
        void LongAlert(string parMessage);


        /// <summary>
        /// Create and show a temporary toast message
        /// </summary>
        void ShortAlert(string parMessage);
    }
}
