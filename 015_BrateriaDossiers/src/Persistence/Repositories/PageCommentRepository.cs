/*
 * Stores, pages through and deletes page comments through the injected dossiers database context,
 * scoped by document id and dossier id. Create-or-update and the single and per-document deletes
 * load or track entities and then save them. The dossier-wide delete runs as one set-based
 * statement. The two paged readers build a filtered, ordered query and count it once before taking
 * a zero-based page with each comment's Document loaded.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Persistence.Context;
using Brateria.Dossiers.Resources;
using Microsoft.EntityFrameworkCore;
using System;

namespace Brateria.Dossiers.Persistence.Repositories;

[ScopedLifetime]
internal sealed class PageCommentRepository(IDossiersDbContext context) : IPageCommentRepository
{
    private readonly IDossiersDbContext _context = context;

    public async Task<Guid> CreateOrUpdateDocumentCommentAsync(PageComment documentComment)
    {
        // FindAsync looks at entities the context already tracks before it queries the database,
        // so a comment added earlier in the same scope counts as existing.
        var pageComment = await _context.PageComments.FindAsync(documentComment.Id);
        if (pageComment == null)
        {
            await _context.PageComments.AddAsync(documentComment);
        }
        else
        {
            // Copies the incoming values onto the tracked entity, so only changed columns are
            // marked modified and the passed object itself stays untracked.
            _context.PageComments.Entry(pageComment).CurrentValues.SetValues(documentComment);
        }
        await _context.SaveChangesAsync();
        return documentComment.Id;
    }

    public async Task<bool> DeleteDocumentComment(Guid documentCommentId, Guid documentId)
    {
        try
        {
            // The comment must match both ids, so an id that belongs to another document is
            // treated as missing.
            var documentComment = await _context.PageComments.Where(c => c.Id == documentCommentId && c.DocumentId == documentId).SingleOrDefaultAsync()
                ?? throw new KeyNotFoundException(ExceptionMessages.DocumentCommentWithIdDoesNotExistAnymore.FormatWith(documentCommentId));
            // Any failure, including the not-found exception above or a failed save, is caught
            // below and reported as false rather than thrown.
            _context.PageComments.Remove(documentComment);
            await _context.SaveChangesAsync();
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public async Task<bool> DeleteDocumentCommentsByDocumentIds(IEnumerable<Guid> documentIds, int dossierId)
    {
        try
        {
            // Contains on the id list becomes an IN filter, and the dossier id keeps the delete
            // inside one dossier; an empty list matches nothing and still returns true.
            var documentComments = await _context.PageComments
                .Where(c => c.DossierId == dossierId && documentIds.Contains(c.DocumentId))
                .ToListAsync();
            
            _context.PageComments.RemoveRange(documentComments);
            await _context.SaveChangesAsync();
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public async Task<(int, IEnumerable<PageComment>)> GetDocumentCommentsByDocumentId(Guid documentId, int dossierId, string sortByField, int PageNumber, int PageSize)
    {
        var commentsQuery = _context.PageComments
            .Where(c => c.DossierId == dossierId && c.DocumentId == documentId);
        
        // Unknown or null sort names fall back to page-then-time order, the same as "PageNumber".
        commentsQuery = sortByField switch
        {
            "PageNumber" => commentsQuery
                .OrderBy(x => x.PageNumber)
                .ThenBy(x => x.TimeStamp),
            "TimeStamp" => commentsQuery
                .OrderBy(x => x.TimeStamp)
                .ThenBy(x => x.PageNumber),
            _ => commentsQuery
                .OrderBy(x => x.PageNumber)
                .ThenBy(x => x.TimeStamp),
        };
        
        // Counted before Skip and Take, so the total is every match rather than the page size.
        var total = await commentsQuery.CountAsync();
        
        // Example: PageNumber 2 with PageSize 10 skips 20 rows and returns rows 21 to 30.
        var result = await commentsQuery
            .Skip(PageNumber * PageSize) // 0-indexed
            .Take(PageSize)
            .Include(x => x.Document)
            .ToListAsync();
        
        return (total, result);
    }
    
    public async Task<(int, IEnumerable<PageComment>)> GetDocumentCommentsByDossierId(int dossierId, string sortByField, int PageNumber, int PageSize)
    {
        // Comments are grouped by their document first, so the sort field only orders within each
        // document.
        var commentsQuery = _context.PageComments
            .Where(c => c.DossierId == dossierId)
            .OrderBy(x => x.Document.DocumentId);

        commentsQuery = sortByField switch
        {
            "PageNumber" => commentsQuery
                .ThenBy(x => x.PageNumber)
                .ThenBy(x => x.TimeStamp),
            "TimeStamp" => commentsQuery
                .ThenBy(x => x.TimeStamp)
                .ThenBy(x => x.PageNumber),
            _ => commentsQuery
                .ThenBy(x => x.PageNumber)
                .ThenBy(x => x.TimeStamp),
        };

        var total = await commentsQuery.CountAsync();

        var result = await commentsQuery
            .Skip(PageNumber * PageSize) // 0-indexed
            .Take(PageSize)
            .Include(x => x.Document)
            .ToListAsync();

        return (total, result);
    }

    public async Task<int> CountDocumentComments(Guid documentId, int dossierId)
    {
        return await _context.PageComments.CountAsync(x => x.DocumentId == documentId && x.DossierId == dossierId);
    }

    /// <summary>
    /// ExecuteDeleteAsync deletes in the database at once without loading or tracking rows.
    /// </summary>
    public async Task DeleteCommentsByDossierId(int dossierId)
    {
        // Delete all comments for the dossier
        await _context.PageComments
            .Where(pc => pc.DossierId == dossierId)
            .ExecuteDeleteAsync();
        
        await _context.SaveChangesAsync();
    }
}
