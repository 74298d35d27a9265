/*
 * Bit flags that pick the parts of an export file name; for example, DocNumber | FileName is 5.
 */
using System;

namespace Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Enums;

[Flags]
public enum FileNameParts
{
    None = 0,
    DocNumber = 1 << 0,
    Id = 1 << 1,
    FileName = 1 << 2,
    Prefix = 1 << 3,
    Suffix = 1 << 4
}
