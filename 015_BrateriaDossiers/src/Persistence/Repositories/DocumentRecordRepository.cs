/*
 * Stores document records and loads all records that share a root document with a given record,
 * through the injected dossiers database context.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Persistence.Context;

namespace Brateria.Dossiers.Persistence.Repositories;

[ScopedLifetime]
internal sealed class DocumentRecordRepository : IDocumentRecordRepository
{
    private readonly IDossiersDbContext _context;
    private readonly ILogger<DocumentRecordRepository> _logger;

    public DocumentRecordRepository(IDossiersDbContext context, ILogger<DocumentRecordRepository> logger)
    {
        _context = context;
        _logger = logger;
    }

    public async Task AddRange(IEnumerable<DocumentRecord> documents)
    {
        await _context.DocumentRecords.AddRangeAsync(documents);
        // Saving here commits the whole batch in one SaveChanges call, so callers need no separate
        // save step.
        await _context.SaveChangesAsync();
    }

    public async Task<IReadOnlyCollection<DocumentRecord>> GetAllInHierarchyOf(Guid id)
    {
        // The inner query looks up the root id of the record with the given id, and the outer
        // query returns every record carrying that same root id.
        return await _context.DocumentRecords.Where(d => d.RootDocumentId == _context.DocumentRecords.Where(x => x.Id == id).Select(x => x.RootDocumentId).FirstOrDefault()).ToListAsync();
    }
}
