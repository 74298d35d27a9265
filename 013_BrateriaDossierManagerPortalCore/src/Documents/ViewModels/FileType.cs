namespace Brateria.DossierManager.Portal.Core.Documents.ViewModels;

/// <summary>
/// The numbers are explicit and 3 is not used. Any new member must not reuse an existing number.
/// </summary>
public enum FileType
{
    OriginalFile = 1,
    ActiveProcessFile = 2,
    IntermediateAnonymized = 4,
    FinalAnonymized = 5,

    // The names the portal's download buttons use for the same files.
    Original = OriginalFile,
    Intermediate = IntermediateAnonymized,
    Anonymized = FinalAnonymized
}
