namespace DorraVex.Core.Packages
{
    /// <summary>
    /// Schema db actions adding result.
    /// </summary>
    public enum SchemaDBActionsAddingResult
    {
        /// <summary>
        /// Actions are added.
        /// </summary>
        Added,

        /// <summary>
        /// Actions are skipped.
        /// </summary>
        Skipped
    }
}
