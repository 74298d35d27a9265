using Microsoft.EntityFrameworkCore;
using Brateria.AskReply.Domain.Entities;

namespace Brateria.AskReply.Persistence.Context;

/// <summary>
/// Maps search queries, their action payloads and their results into the AskReply schema.
/// </summary>
public sealed class AskReplyDbContext(DbContextOptions<AskReplyDbContext> options) : DbContext(options)
{
    public DbSet<SearchQuery> SearchQueries => Set<SearchQuery>();
    public DbSet<SearchResult> SearchResults => Set<SearchResult>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);

        modelBuilder.Entity<SearchQuery>().ToTable("SearchQuery", "AskReply");
        modelBuilder.Entity<SearchResult>().ToTable("SearchResult", "AskReply");
        modelBuilder.Entity<ActionPayload>().ToTable("ActionPayload", "AskReply");

        // The payloads of a query are kept through its ActionPayloads list and its SearchQueryId.
        modelBuilder.Entity<SearchQuery>()
            .HasMany(q => q.ActionPayloads)
            .WithOne()
            .HasForeignKey(a => a.SearchQueryId);

        modelBuilder.Entity<SearchQuery>()
            .HasMany(q => q.SearchResults)
            .WithOne(r => r.SearchQuery)
            .HasForeignKey(r => r.SearchQueryId);
    }
}
