/*
 * MediatR request answered with a DocumentOriginalHierarchyResponseDto, carrying a document id
 * read from the query string.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Brateria.Dossiers.Contracts.V1.Document.Dto;

namespace Brateria.Dossiers.Contracts.V1.Document.Query;

public record GetDocumentOriginalHierarchyQuery : IRequest<DocumentOriginalHierarchyResponseDto>
{
    /// <summary>
    /// Nullable so a missing documentId binds as null and fails Required validation instead of
    /// silently becoming Guid.Empty.
    /// </summary>
    [Required]
    [FromQuery(Name = "documentId")]
    public Guid? DocumentId { get; set; }
}
