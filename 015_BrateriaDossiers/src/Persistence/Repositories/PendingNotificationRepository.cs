/*
 * Keeps the queue of pending notifications per dossier: it adds them, finds them by dossier and
 * type, deletes them one by one or per dossier, and lists those not yet checked today. A caller
 * can read the due list, then record each check with UpdateLastChecked so that entry leaves the
 * list until the next day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;
using Brateria.Dossiers.Persistence.Context;
using Brateria.Dossiers.Resources;
using Microsoft.EntityFrameworkCore;

namespace Brateria.Dossiers.Persistence.Repositories;

[ScopedLifetime]
internal sealed class PendingNotificationRepository(IDossiersDbContext context) : IPendingNotificationRepository
{
    private readonly IDossiersDbContext _context = context;

    public async Task CreatePendingNotification(PendingNotification pendingNotification)
    {
        _context.PendingNotifications.Add(pendingNotification);
        await _context.SaveChangesAsync();
    }

    public async Task DeletePendingNotification(Guid id)
    {
        // A missing id throws here instead of returning false as the comment repository does.
        var notification = await _context.PendingNotifications
            .Where(x => x.Id == id)
            .SingleOrDefaultAsync()
            ?? throw new KeyNotFoundException(ExceptionMessages.PendingNotificationWithIdDoesNotExistAnymore.FormatWith(id));

        _context.PendingNotifications.Remove(notification);
        await _context.SaveChangesAsync();
    }
    
    public async Task DeletePendingNotificationsByDossierId(int dossierId)
    {
        // Delete all pending notifications for the dossier
        await _context.PendingNotifications
            .Where(pn => pn.DossierId == dossierId)
            .ExecuteDeleteAsync();
        
        await _context.SaveChangesAsync();
    }

    public async Task<PendingNotification> GetPendingNotificationForDossierAndType(int dossierId, NotificationType type)
    {
        // Returns null when none matches; if several match, which one comes back is not fixed,
        // since no order is applied.
        return await _context.PendingNotifications
            .Where(x => x.DossierId == dossierId && x.Type == type)
            .FirstOrDefaultAsync();
    }

    public async Task<List<PendingNotification>> GetPendingNotifications(int? amount = null)
    {
        // Due means never checked or last checked before today's local date; an entry checked
        // today is skipped.
        var query = _context.PendingNotifications
            .Where(x => x.LastChecked == null || x.LastChecked < DateOnly.FromDateTime(DateTime.Today));

        // Oldest first by creation time; a null amount returns every due entry, otherwise at most
        // amount of them.
        return amount == null
            ? await query.OrderBy(x => x.Created).ToListAsync()
            : await query.OrderBy(x => x.Created).Take(amount.Value).ToListAsync();
    }

    public async Task UpdateLastChecked(Guid id, DateOnly lastChecked)
    {
        var toBeModified = await _context.PendingNotifications
            .Where(x => x.Id == id)
            .SingleOrDefaultAsync()
            ?? throw new KeyNotFoundException(ExceptionMessages.PendingNotificationWithIdDoesNotExistAnymore.FormatWith(id));

        // The loaded entity is already tracked, so this assignment alone would be saved; Update
        // marks the whole row as modified.
        toBeModified.LastChecked = lastChecked;
        _context.PendingNotifications.Update(toBeModified);
        await _context.SaveChangesAsync();
    }
}
