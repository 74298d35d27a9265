/*
 * Wraps one page of comments with Total and PageAmount, the counts needed for paging.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public class GetPageCommentsResult
{
    /// <summary>
    /// The required keyword makes object initializers and System.Text.Json deserialization supply
    /// this list; [Required] then rejects a null.
    /// </summary>
    [Required]
    [JsonPropertyName("documentComments")]
    public required IEnumerable<GetPageCommentResponseDto> DocumentComments { get; set; }

    [Required]
    [JsonPropertyName("total")]
    public required int Total { get; set; }

    [Required]
    [JsonPropertyName("pageAmount")]
    public required int PageAmount { get; set; }
}
