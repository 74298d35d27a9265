using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Persistence.Context;

namespace Brateria.Dossiers.Persistence.Repositories;

/// <summary>
/// A scoped <see langword="implementation"/> of the <see cref="IDocumentHistoryRepository"/>.
/// Provides the data access layer for storing historical statistics as <see cref="DocumentStats"/> instance(s).
/// </summary>
[ScopedLifetime]
internal sealed class DocumentStatsRepository(
    IDossiersDbContext context,
    ILogger<DocumentStatsRepository> logger
) : IDocumentHistoryRepository {

    private readonly IDossiersDbContext _context = context;
    private readonly ILogger<DocumentStatsRepository> _logger = logger;

    public async Task AddRange(IEnumerable<DocumentStats> documents) {

        // Only begins tracking the records; nothing reaches the database until the save below.
        await _context.DocumentStats.AddRangeAsync(documents);
        // One save writes every change pending in this scope's context, including changes made
        // elsewhere, not just these records.
        await _context.SaveChangesAsync();
    }
}
