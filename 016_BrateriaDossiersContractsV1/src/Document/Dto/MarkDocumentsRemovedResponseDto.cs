/*
 * Empty response body for the mark-removed request; it carries no fields.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public record MarkDocumentsRemovedResponseDto
{
}
