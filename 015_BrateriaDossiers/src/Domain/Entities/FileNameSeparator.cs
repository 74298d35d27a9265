namespace Brateria.Dossiers.Domain.Entities
{
    /// <summary>
    /// Defines the separator placed between the parts of an export file name.
    /// </summary>
    public enum FileNameSeparator
    {
        /// <summary>
        /// Standard underscore as separator
        /// </summary>
        Underscore = 1,

        /// <summary>
        /// Dash as separator
        /// </summary>
        Dash = 2,
    }
}
