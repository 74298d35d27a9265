/*
 * Numbers the kinds of file a document can have. Values start at 1, so a default of 0 names no
 * member.
 */
namespace Brateria.DossierManager.Contracts.V1.Document.Enums;

public enum FileType
{
    OriginalFile = 1,
    ActiveProcessFile = 2,
    ProcessMetadata = 3,
    IntermediateAnonymized = 4,
    FinalAnonymized = 5,
}
