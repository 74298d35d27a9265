/*
 * Kinds of stored file, numbered 1 to 5 with no zero member.
 */
namespace Brateria.Dossiers.Domain.Enums;

public enum FileType
{
    OriginalFile = 1,
    ActiveProcessFile = 2,
    ProcessMetadata = 3,
    IntermediateAnonymized = 4,
    FinalAnonymized = 5
}
