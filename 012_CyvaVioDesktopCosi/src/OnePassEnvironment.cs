namespace CyvaVio.DesktopCosi
{
    /// <summary>
    /// Determines which OnePass environment we should connect to.
    /// For no real reason it defaults to QA.
    /// </summary>
    public enum OnePassEnvironment
    {
        /// <summary>
        /// The first member, so it is the default value.
        /// </summary>
        QA,
        PROD,

        // Other spellings used by callers.
        Development = QA,
        Production = PROD,
        Live = PROD
    }
}
