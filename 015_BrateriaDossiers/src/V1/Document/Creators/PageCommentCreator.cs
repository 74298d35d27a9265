using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.V1.Document.Creators;

/// <summary>
/// Provides methods to create <see cref="GetPageCommentResponseDto"/> objects from <see cref="PageComment"/> entities.
/// </summary>
[ScopedLifetime]
internal sealed class PageCommentCreator : ICreator<PageComment, GetPageCommentResponseDto>
{
    /// <summary>
    /// Creates a <see cref="GetPageCommentResponseDto"/> from the provided <see cref="PageComment"/>.
    /// </summary>
    /// <param name="source">The page comment entity to map.</param>
    /// <returns>A task that represents the asynchronous operation, containing the <see cref="GetPageCommentResponseDto"/> mapped from the provided page comment entity.</returns>
    public ValueTask<GetPageCommentResponseDto> CreateAsync(PageComment source)
    {
        // FileName is read through the Document navigation, so the comment must be loaded with its
        // Document; otherwise this line fails on a null reference.
        var result = new GetPageCommentResponseDto
        {
            Id = source.Id,
            TimeStamp = source.TimeStamp,
            PageNumber = source.PageNumber,
            CommentText = source.CommentText,
            DocumentId = source.DocumentId,
            FileName = source.Document.FileName,
            Creator = source.Creator
        };
        
        // The mapping is synchronous, so the result is wrapped in a completed ValueTask instead of
        // allocating a Task.
        return ValueTask.FromResult(result)!;
    }
}
