namespace CyleNor
{
    /// <summary>
    /// These values indicate whether meta data is being loaded for a static
    /// (unchanging) instance of a DTM, or a dynamic (changeable) instance. 
    /// </summary>
    public enum KIND
    {
        /// <summary>
        /// local variant
        /// </summary>
        LOCAL,
        /// <summary>
        /// dynamic variant
        /// </summary>
        DYNAMIC,
        /// <summary>
        /// static variant
        /// </summary>
        STATIC
    }
}
