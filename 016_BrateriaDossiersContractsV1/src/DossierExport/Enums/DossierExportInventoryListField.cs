/*
 * Names the inventory-list columns an export can include, each tagged with an EnumMember string
 * such as "InventoryListItem.FileName". Members have implicit values 0 to 19 in the same order as
 * InventoryListField, so an integer cast between the two enums keeps the member name.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.DossierExport.Enums;

/// <summary>
/// System.Text.Json's JsonStringEnumConverter writes and reads the member name, like "FileName";
/// the EnumMember strings take effect only with serializers that read that attribute.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum DossierExportInventoryListField
{
    /// <summary>
    /// Index is the only member whose string has no InventoryListItem prefix.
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
    [EnumMember(Value = "InventoryListItem.PageStart")]
    PageStart,
}
