/*
 * Creates tenants and finds them by external id through the dossiers database context.
 */
using System;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Persistence.Context;

namespace Brateria.Dossiers.Persistence.Repositories;

[ScopedLifetime]
internal sealed class TenantRepository : ITenantRepository
{
  private readonly IDossiersDbContext _context;

  public TenantRepository(IDossiersDbContext context)
  {
    _context = context;
  }

  public async Task<int> CreateTenantAsync(Tenant tenant)
  {
    _context.Tenants.Add(tenant);
    await _context.SaveChangesAsync();
    // The id is read after SaveChangesAsync, so a key assigned on save is included in the result.
    return tenant.Id;
  }

  public async Task<Tenant?> GetTenantByExternalTenantIdAsync(Guid externalTenantId)
  {
    // Returns the first tenant whose ExternalId matches, or null when none does.
    return await _context.Tenants
      .FirstOrDefaultAsync(t => t.ExternalId == externalTenantId);
  }
}
