/*
 * Turns a page comment request into a PageComment entity after checking that the document id,
 * dossier id, page number and comment text are present. A correlation id from the injected
 * provider is attached to both log entries, so this creation can be matched with other logs of the
 * same operation. Nothing is stored here; the entity is returned to the caller.
 */
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Core.Providers;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.V1.Document.Creators;

[ScopedLifetime]
internal sealed class CreatePageCommentCreator : ICreator<CreatePageCommentRequestDto, PageComment>
{
    private readonly ILogger<CreatePageCommentCreator> _logger;
    private readonly ICorrelationIdProvider _correlationIdProvider;

    public CreatePageCommentCreator(
        ILogger<CreatePageCommentCreator> logger,
        ICorrelationIdProvider correlationIdProvider)
    {
        _logger = logger;
        _correlationIdProvider = correlationIdProvider;
    }
    
    public ValueTask<PageComment> CreateAsync(CreatePageCommentRequestDto source)
    {
        if (source.DocumentId is null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.DocumentId));
        }
        
        if (source.DossierId is null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.DossierId));
        }

        if (source.PageNumber is null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.PageNumber));
        }

        // IsNullOrEmpty refuses an empty string the same way as null, while whitespace-only text
        // still passes. Both refusals raise RequiredPropertyIsNullException.
        if (string.IsNullOrEmpty(source.CommentText))
        {
            throw new RequiredPropertyIsNullException(nameof(source.CommentText));
        }

        // The id is fetched, or created when none exists yet, before logging, so both log lines
        // carry the same value.
        var correlationId = _correlationIdProvider.GetOrCreateCorrelationId();
        
        _logger.LogInformation(
            "Creating page comment for document {DocumentId}, page {PageNumber}. CorrelationId: {CorrelationId}",
            source.DocumentId, source.PageNumber, correlationId);

        // Id and Creator are copied from the request without checks. A missing TimeStamp falls
        // back to the current UTC time, while a supplied one is kept as given.
        var pageComment = new PageComment
        {
            Id = source.Id,
            DocumentId = source.DocumentId.Value,
            TimeStamp = source.TimeStamp ?? DateTime.UtcNow,
            PageNumber = source.PageNumber.Value,
            CommentText = source.CommentText,
            DossierId = source.DossierId.Value,
            Creator = source.Creator
        };

        _logger.LogDebug(
            "Page comment created with ID {CommentId}. CorrelationId: {CorrelationId}",
            pageComment.Id, correlationId);

        // All work is synchronous, so the entity is returned in an already completed ValueTask.
        return ValueTask.FromResult(pageComment);
    }
}
