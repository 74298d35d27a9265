/*
 * Turns a page comment DTO into a list item view model by copying its fields one to one, and
 * rejects a DTO that has no file name.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Microsoft.AspNetCore.DataProtection;
using Brateria.DossierManager.Portal.Core.PageComments.ViewModels;
using Brateria.Dossiers.Contracts.V1.Document.Dto;

namespace Brateria.DossierManager.Portal.Core.PageComments.Creators;

[ScopedLifetime]
internal sealed class DocumentCommentViewModelCreator : ICreator<GetPageCommentResponseDto, PageCommentListItemViewModel>
{
    public ValueTask<PageCommentListItemViewModel> CreateAsync(GetPageCommentResponseDto source)
    {
        // Only FileName is checked; the exception carries the property name and propagates to the
        // caller, so in PageCommentService one such comment fails the whole page load.
        if (source.FileName == null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.FileName));
        }
        
        return ValueTask.FromResult(new PageCommentListItemViewModel
        {
            Id = source.Id,
            CommentText = source.CommentText,
            DocumentId = source.DocumentId,
            PageNumber = source.PageNumber,
            TimeStamp = source.TimeStamp,
            FileName = source.FileName,
            Creator = source.Creator
        });
    }
}
