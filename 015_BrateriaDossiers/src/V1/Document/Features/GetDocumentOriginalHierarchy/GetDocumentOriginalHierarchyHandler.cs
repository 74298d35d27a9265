/*
 * Rebuilds the original tree of a document from its stored records. All records in the hierarchy
 * are fetched in one call, the first record flagged as root is chosen, and BuildNode attaches the
 * children beneath it recursively.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Contracts.V1.Document.Query;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.V1.Document.Features.GetDocumentOriginalHierarchy;

internal sealed class GetDocumentOriginalHierarchyHandler(IDocumentRecordRepository documentRecordRepository)
	: IRequestHandler<GetDocumentOriginalHierarchyQuery, DocumentOriginalHierarchyResponseDto>
{
	private readonly IDocumentRecordRepository _documentRecordRepository = documentRecordRepository;

	public async Task<DocumentOriginalHierarchyResponseDto> Handle(GetDocumentOriginalHierarchyQuery request, CancellationToken cancellationToken)
	{
		if (request.DocumentId == null)
		{
			throw new RequiredPropertyIsNullException(nameof(request.DocumentId));
		}
		IReadOnlyCollection<DocumentRecord> allRecords = await _documentRecordRepository.GetAllInHierarchyOf(request.DocumentId.Value);
		// An empty record set and a set without a root both return an empty response rather than
		// throwing.
		if (allRecords.Count == 0)
		{
			return new DocumentOriginalHierarchyResponseDto();
		}

		DocumentRecord? root = allRecords.FirstOrDefault(r => r.IsRoot);
		if (root == null)
		{
			return new DocumentOriginalHierarchyResponseDto();
		}

		return BuildNode(root, allRecords);
	}

	private static DocumentOriginalHierarchyResponseDto BuildNode(DocumentRecord node, IReadOnlyCollection<DocumentRecord> all)
	{
		// Each level scans the whole record list, and root records are never taken as children.
		// For example, under root A, record B with OrderIndex 2 and record C with OrderIndex 1
		// yield the children C, then B.
		List<DocumentOriginalHierarchyResponseDto> children = all
			.Where(r => r.ParentDocumentId == node.Id && !r.IsRoot)
			.OrderBy(r => r.OrderIndex)
			.Select(r => BuildNode(r, all))
			.ToList();

		return new DocumentOriginalHierarchyResponseDto
		{
			FileName = node.FileName,
			OriginalFileName = node.OriginalFileName,
			IsRemovedWithDeduplication = node.IsRemovedWithDeduplication ?? default,
			Children = children
		};
	}
}
