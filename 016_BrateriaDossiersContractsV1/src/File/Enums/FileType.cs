namespace Brateria.Dossiers.Contracts.V1.File.Enums
{
    /// <summary>
    /// Numbering starts at 1, so the later members are 2 to 5 and a zero value is not a defined
    /// kind.
    /// </summary>
    public enum FileType
    {
        OriginalFile = 1,
        ActiveProcessFile,
        ProcessMetadata,
        IntermediateAnonymized,
        FinalAnonymized
    }
}
