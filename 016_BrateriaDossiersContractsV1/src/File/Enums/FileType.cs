namespace Brateria.Dossiers.Contracts.V1.File.Enums
{
    /// <summary>
    /// Numbering starts at 1, so the later members are 2 to 6 and a zero value is not a defined
    /// kind.
    /// </summary>
    public enum FileType
    {
        OriginalFile = 1,
        ActiveProcessFile,
        ProcessMetadata,
        IntermediateAnonymized,
        FinalAnonymized,
        // A stored archive that is extracted before use (the orchestration's FileService).
        Document,

        // The names the export and the files service use for the same files.
        OriginalDocument = OriginalFile,
        Completion = IntermediateAnonymized,
        AnonymizedDocument = FinalAnonymized,
        Anonymized = FinalAnonymized,
        Merged = FinalAnonymized
    }
}
