/*
 * Lists the inventory-list columns, each with an EnumMember path string such as
 * "InventoryListItem.Tags". Implicit numbering runs from 0 for Index to 19 for PageStart, so
 * inserting or reordering members shifts every later stored number.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Inventory.Enums;

/// <summary>
/// System.Text.Json's JsonStringEnumConverter serializes by member name, such as "Tags", and
/// ignores the EnumMember strings.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum InventoryListField
{
    /// <summary>
    /// The only member whose string omits the InventoryListItem prefix; it is the bare word Index.
    /// </summary>
    [EnumMember(Value = "Index")]
    Index,
    [EnumMember(Value = "InventoryListItem.DossierDocumentId")]
    DossierDocumentId,
    [EnumMember(Value = "InventoryListItem.OriginalFileName")]
    OriginalFileName,
    [EnumMember(Value = "InventoryListItem.FileName")]
    FileName,
    [EnumMember(Value = "InventoryListItem.IsAttachment")]
    IsAttachment,
    [EnumMember(Value = "InventoryListItem.DuplicateCount")]
    DuplicateCount,
    [EnumMember(Value = "InventoryListItem.IsDeduplicated")]
    IsDeduplicated,
    [EnumMember(Value = "InventoryListItem.RefusalGrounds")]
    RefusalGrounds,
    [EnumMember(Value = "InventoryListItem.IsFailure")]
    IsFailure,
    [EnumMember(Value = "InventoryListItem.IsRemoved")]
    IsRemoved,
    [EnumMember(Value = "InventoryListItem.PageCountStart")]
    PageCountStart,
    [EnumMember(Value = "InventoryListItem.PageCountEnd")]
    PageCountEnd,
    [EnumMember(Value = "InventoryListItem.OriginalFileCreationDate")]
    OriginalFileCreationDate,
    [EnumMember(Value = "InventoryListItem.Comment")]
    Comment,
    [EnumMember(Value = "InventoryListItem.Tags")]
    Tags,
    [EnumMember(Value = "InventoryListItem.DocumentState")]
    DocumentState,
    [EnumMember(Value = "InventoryListItem.Subsets")]
    Subsets,
    [EnumMember(Value = "InventoryListItem.SenderEmail")]
    SenderEmail,
    [EnumMember(Value = "InventoryListItem.ReceiverEmail")]
    ReceiverEmail,
    /// <summary>
    /// PageStart is the last member, with value 19.
    /// </summary>
    [EnumMember(Value = "InventoryListItem.PageStart")]
    PageStart
}
