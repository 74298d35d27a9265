/*
 * Names the columns of an inventory list. Each member except Index maps to a dotted path under
 * InventoryListItem. System.Text.Json writes the members as strings rather than numbers, while the
 * EnumMember attributes give the dotted names to serializers that read them.
 */
using System.Text.Json.Serialization;

namespace Brateria.Files.Contracts.V1.Document.Enums;

/// <summary>
/// JsonStringEnumConverter ignores EnumMember, so System.Text.Json writes DossierDocumentId rather
/// than InventoryListItem.DossierDocumentId, and by default it still reads integers such as 1.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum InventoryListField
{
    /// <summary>
    /// Index is the only value without the InventoryListItem prefix; it is member 0, so it is also
    /// the enum's default.
    /// </summary>
    [System.Runtime.Serialization.EnumMember(Value = "Index")]
    Index,

    [System.Runtime.Serialization.EnumMember(Value = "InventoryListItem.DossierDocumentId")]
    DossierDocumentId,

    [System.Runtime.Serialization.EnumMember(Value = "InventoryListItem.OriginalFileName")]
    OriginalFileName,

    [System.Runtime.Serialization.EnumMember(Value = "InventoryListItem.FileName")]
    FileName,

    [System.Runtime.Serialization.EnumMember(Value = "InventoryListItem.IsAttachment")]
    IsAttachment,

    [System.Runtime.Serialization.EnumMember(Value = "InventoryListItem.DuplicateCount")]
    DuplicateCount,

    [System.Runtime.Serialization.EnumMember(Value = "InventoryListItem.IsDeduplicated")]
    IsDeduplicated,

    [System.Runtime.Serialization.EnumMember(Value = "InventoryListItem.RefusalGrounds")]
    RefusalGrounds,

    [System.Runtime.Serialization.EnumMember(Value = "InventoryListItem.IsFailure")]
    IsFailure,

    [System.Runtime.Serialization.EnumMember(Value = "InventoryListItem.IsRemoved")]
    IsRemoved,

    [System.Runtime.Serialization.EnumMember(Value = "InventoryListItem.PageCountStart")]
    PageCountStart,

    [System.Runtime.Serialization.EnumMember(Value = "InventoryListItem.PageCountEnd")]
    PageCountEnd,

    [System.Runtime.Serialization.EnumMember(Value = "InventoryListItem.OriginalFileCreationDate")]
    OriginalFileCreationDate,

    [System.Runtime.Serialization.EnumMember(Value = "InventoryListItem.Comment")]
    Comment,

    [System.Runtime.Serialization.EnumMember(Value = "InventoryListItem.Tags")]
    Tags,

    [System.Runtime.Serialization.EnumMember(Value = "InventoryListItem.DocumentState")]
    DocumentState,

    [System.Runtime.Serialization.EnumMember(Value = "InventoryListItem.Subsets")]
    Subsets,

    [System.Runtime.Serialization.EnumMember(Value = "InventoryListItem.SenderEmail")]
    SenderEmail,

    [System.Runtime.Serialization.EnumMember(Value = "InventoryListItem.ReceiverEmail")]
    ReceiverEmail,

    /// <summary>
    /// Values run from 0 to 19 in declaration order, so new members must go at the end to keep
    /// stored numbers stable.
    /// </summary>
    [System.Runtime.Serialization.EnumMember(Value = "InventoryListItem.PageStart")]
    PageStart,
}
