/*
 * Bit flags for file-name parts that combine; for example, DocNumber|FileName is 0x5.
 */
namespace Brateria.Dossiers.Domain.Enums;

[Flags]
public enum FileNameParts
{
    None = 0x0,
    DocNumber = 0x1,
    Id = 0x2,
    FileName = 0x4,
    Prefix = 0x8,
    Suffix = 0x10
}
