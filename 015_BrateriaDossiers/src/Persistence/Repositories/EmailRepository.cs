/*
 * Stores email records per dossier and keeps their reply links, HasResponse flags and Base64
 * thread indexes consistent. An email's parent is the email in the same dossier whose MessageId
 * equals its InReplyTo. CreateEmailAsync inserts an email and then reconciles its thread index
 * with whichever of its parent and replies were stored first, saving after each step through the
 * shared context. A fresh index is 22 bytes, and each derived index appends 5 random bytes to its
 * parent's bytes. Two flags record whether an index was generated fresh or derived from a parent.
 * The read methods rebuild reply trees, find thread roots and sort by index bytes, and the delete
 * methods recompute the parents' HasResponse flags.
 */
using System.Runtime.InteropServices;
using Microsoft.EntityFrameworkCore;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Core.Comparers;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Persistence.Context;

namespace Brateria.Dossiers.Persistence.Repositories;

/// <summary>
/// Every method uses the one injected context, so entities loaded in one step stay tracked, and
/// each later SaveChangesAsync writes all pending changes, not only the change just made.
/// </summary>
[ScopedLifetime]
internal sealed class EmailRepository(IDossiersDbContext context) : IEmailRepository
{
    // HINWEIS BEI ÄNDERUNG DER THREADINDEX LOGIK: IMMER DOKUMENTATION UND SAMMLUNG DER FÄLLE NACHFÜHREN
    // Durch die Komplexität der Berechnung gibt es viele Fälle, die bedacht werden müssen.
    // Wichtig ist immer, dass der Thread-Index immer relativ zum Parent berechnet wird, da sonst Parents anschließend fehlerhaft werden können.
    // Ein direkte Anpassung eines Parents sollte vermieden werden und stets nur beim Erstellen/Anpassen der Email abl relativ zum Parent erfolgen.
    // Dementsprechend wird die Berechnung erfolgen MUSS folgende Umstände berücksichtigen:
    // 1. Email existiert nicht und hat einen Parent => Parent JETZT relativ zum neuen Thread-Index anpassen, Thread-Index neu berechnen
    // 2. Email existiert nicht und hat keinen Parent => Neue E-Mail erstellen
    // 3. Email existiert und hat keine Änderung am Parent
    //      - Email hat keinen Thread-Index => Berechnen
    //      - Email hat Thread-Index => Keine Veränderung
    // 4. Email existiert und hat einen neuen Parent => Neuen Parent prüfen
    //      - Parent existiert nicht
    //          - Email hat Thread-Index => Parent berechnen, Email anpassen
    //          - Email hat keinen Thread-Index => Berechnen
    //      - Parent existiert
    //          - Email hat Thread-Index => WAS MACHEN?! (noch nicht benötigt)
    //          - Email hat keinen Thread-Index => Berechnen
    public async Task<bool> CreateEmailAsync(Email email)
    {
        // On any exception the method returns false instead of throwing. Changes already saved by
        // earlier steps stay in the database, because each step saves separately.
        try
        {
            // A reply can be stored before its parent, so the flag is read from the database
            // before the insert. For example, if a reply with InReplyTo "a" already exists,
            // inserting message "a" starts with HasResponse true.
            var hasResponse = await context.Emails
                                           .Where(e => e.DossierId == email.DossierId
                                                       && e.InReplyTo == email.MessageId).AnyAsync();

            email.HasResponse = hasResponse;

            // An email that arrives without an index gets a new 22-byte root index, and the flags
            // mark it as generated fresh rather than derived from a parent.
            if (email.ThreadIndex == null)
            {
                email.ThreadIndex = CreateInitialThreadIndex();
                email.ThreadIndexComputedFromScratch = true;
                email.ThreadIndexComputedFromParent  = false;
            }

            // The row is saved before any reconciliation, so that concurrent creations of its
            // parent or its replies can find it within their retry loops.
            context.Emails.Add(email);
            await context.SaveChangesAsync();

            await CheckHasChildren(email);

            // This only runs when replies already existed, because only then can a child's index
            // be used to reconstruct this email's index.
            if (email.HasResponse)
            {
                await HandleEmailFromChildrenAsync(email);
            }

            // The order matters. Linking to the parent may replace the index, the replies are then
            // rebuilt from that index, and the last parent pass can override a freshly generated
            // or derived index with one based on the parent's stored index.
            await HandleParentEmail(email);
            await HandleChildEmailsAsync(email);
            await HandleParentThreadIndex(email);

            // Copies the reconciled values onto the stored row of the same MessageId and dossier
            // and saves them.
            await UpdateEmailAsync(email);

            // Re-queries the replies so that the in-memory email reflects replies stored while the
            // preceding steps ran.
            if (!email.HasResponse)
            {
                await CheckHasChildren(email);
            }

            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Sets HasResponse only on the given instance. The caller's later save writes it, because the
    /// instance is tracked.
    /// </summary>
    private async Task CheckHasChildren(Email email)
    {
        var hasResponse = await context.Emails
                                       .Where(e => e.DossierId == email.DossierId
                                                   && e.InReplyTo == email.MessageId).AnyAsync();

        email.HasResponse = hasResponse;
    }

    private async Task HandleParentEmail(Email email)
    {
        var _maxRetries = 2;
        Email? parent   = null;

        if (email.InReplyTo == null)
            return;

        // Makes two lookups and waits 500 ms after each miss, so the wait is at most about one
        // second for a parent inserted concurrently.
        for (var i = 0; i < _maxRetries; i++)
        {
            parent = await context.Emails.Where(e => e.DossierId == email.DossierId && e.MessageId == email.InReplyTo)
                                  .FirstOrDefaultAsync();

            if (parent != null)
                break;

            await Task.Delay(500);
        }

        if (parent == null)
        {
            return;
        }

        // The parent is tracked, so this flag is written by the next SaveChangesAsync on the
        // context.
        parent.HasResponse = true;

        if (email.ThreadIndex != null)
        {
            // The && binds tighter than the ||. The branch runs when the parent's index was
            // generated fresh, or when the parent's index was derived but the email's was not.
            if (parent.ThreadIndexComputedFromParent && !email.ThreadIndexComputedFromParent
                || parent.ThreadIndexComputedFromScratch)
            {
                if (email.ThreadIndexDecoded != null)
                {
                    // Die Email hat einen Index angehängt, ist er auch von einem Parent berechnet?
                    // WICHTIG: Hieraus folgt wichtige LOGIK FÜR ANPASSUNG IN HandlerEmailFromChildAsync
                    if (email.ThreadIndexDecoded.Length == 22)
                    {
                        // Es ist Parent Thread-Index, die neueste Regel ist, die der eigene Threadindex immer von Parent berechnet wird
                        email.ThreadIndex                   = CalculateThreadFromParent(parent.ThreadIndexDecoded);
                        // A derived index is 27 bytes here: the parent's 22 bytes plus 5 random
                        // bytes. It inherits the parent's fresh-generation flag.
                        email.ThreadIndexComputedFromScratch = parent.ThreadIndexComputedFromScratch;
                        email.ThreadIndexComputedFromParent = true;
                        await context.SaveChangesAsync();
                    }
                    else
                    {
                        // The parent is rebuilt from the email's index with its last 5 bytes
                        // dropped. For example, a 27-byte child yields a 22-byte parent, and both
                        // flags are cleared to mark it as taken from a received index.
                        parent.ThreadIndex                   = CalculateThread(email.ThreadIndexDecoded);
                        parent.ThreadIndexComputedFromParent = false;
                        parent.ThreadIndexComputedFromScratch = false;
                        await context.SaveChangesAsync();
                    }

                    // After the change, the adjustment walks up to the grandparent, and then both
                    // subtrees are re-derived from the new indexes.
                    await HandleParentEmail(parent);
                    await HandleChildEmailsAsync(parent);
                    await HandleChildEmailsAsync(email);
                }
            }
        }
    }

    /// <summary>
    /// Handles a parent stored after its replies. It only acts when this email's index is missing
    /// or was computed here rather than received, and a reply with an index exists.
    /// </summary>
    private async Task HandleEmailFromChildrenAsync(Email email)
    {
        // Dies ist für den Fall eines Children, wenn die Antwort vorher erstellt wird
        if (email.ThreadIndex == null || email.ThreadIndexComputedFromParent || email.ThreadIndexComputedFromScratch)
        {
            var _maxRetries     = 2;
            Email? childWithThreadIndex = null;

            if (email.MessageId == null)
                return;

            for (var i = 0; i < _maxRetries; i++)
            {
                // In the ordering, false sorts before true. Replies whose index has neither flag
                // set, which is a received index, are preferred, and freshly generated ones come
                // last.
                childWithThreadIndex = await context.Emails.Where(e => e.DossierId == email.DossierId
                                                                       && e.InReplyTo == email.MessageId
                                                                       && e.ThreadIndex != null)
                                                    .OrderBy(e => e.ThreadIndexComputedFromScratch)
                                                    .ThenBy(e => e.ThreadIndexComputedFromParent)
                                                    .FirstOrDefaultAsync();

                if (childWithThreadIndex != null)
                    break;

                await Task.Delay(500);
            }

            // Es gibt ein Child mit Thread-Index
            if (childWithThreadIndex?.ThreadIndexDecoded != null)
            {
                // Email ist noch nicht berechnet oder hat den Thread-Index von Parent oder ist von Scratch erstellt
                if (email.ThreadIndex == null
                    || (email.ThreadIndexComputedFromParent && childWithThreadIndex.ThreadIndexComputedFromParent)
                    || email.ThreadIndexComputedFromScratch)
                {
                    // A 22-byte child index has no appended block. That child gets 5 random bytes
                    // appended to its own bytes, and this email is left unchanged.
                    if (childWithThreadIndex.ThreadIndexDecoded.Length == 22)
                    {
                        // Es ist ein Forward, rechne vom child index zurück
                        childWithThreadIndex.ThreadIndex =
                            CalculateThreadFromParent(childWithThreadIndex.ThreadIndexDecoded);
                        childWithThreadIndex.ThreadIndexComputedFromParent = true;
                        childWithThreadIndex.ThreadIndexComputedFromScratch =
                            email.ThreadIndexComputedFromScratch;
                        await context.SaveChangesAsync();
                    }
                    else
                    {
                        // Otherwise the email takes the child's index minus its last 5 bytes, for
                        // example 27 → 22 bytes, and copies the child's flags.
                        email.ThreadIndex = CalculateThread(childWithThreadIndex.ThreadIndexDecoded);
                        email.ThreadIndexComputedFromScratch = childWithThreadIndex.ThreadIndexComputedFromScratch;
                        email.ThreadIndexComputedFromParent = childWithThreadIndex.ThreadIndexComputedFromParent;
                        await context.SaveChangesAsync();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds, recursively, every reply whose index is missing or was computed here. Replies that
    /// carry a received index, with both flags false, keep it and stop the descent below them.
    /// </summary>
    private async Task HandleChildEmailsAsync(Email email)
    {
        if (email.ThreadIndex != null)
        {
            // Hole alle Children, wo noch kein Thread-Index verwendet wird
            // Dies ist praktisch, wenn ein Parent erstellt wurde, wo ein Child kein Thread-Index hat
            var children = await context.Emails.Where(e => e.DossierId == email.DossierId
                                                           && e.InReplyTo == email.MessageId
                                                           && (e.ThreadIndex == null
                                                               || e.ThreadIndexComputedFromScratch
                                                               || e.ThreadIndexComputedFromParent)).ToListAsync();

            foreach (var child in children)
            {
                if (email.ThreadIndexDecoded != null)
                {
                    // Each child gets the parent's bytes plus 5 new random bytes. Repeated calls
                    // therefore give the same prefix but a different last block.
                    child.ThreadIndex                   = CalculateThreadFromParent(email.ThreadIndexDecoded);
                    child.ThreadIndexComputedFromParent = true;
                    child.ThreadIndexComputedFromScratch = email.ThreadIndexComputedFromScratch;
                    await context.SaveChangesAsync();
                    // The recursion runs depth-first down the reply tree, and it saves once per
                    // child.
                    await HandleChildEmailsAsync(child);
                }
            }
        }
    }

    /// <summary>
    /// Unlike HandleParentEmail, this method never retries the lookup. It also overwrites any
    /// computed index, but never a received one.
    /// </summary>
    private async Task HandleParentThreadIndex(Email email)
    {
        var parent = await context.Emails.Where(e => e.DossierId == email.DossierId
                                                     && e.MessageId == email.InReplyTo).FirstOrDefaultAsync();

        // Hier nicht retryen, wenn der Parent noch nicht da ist, ist er auch in Zukunft nicht da
        if (parent == null)
            return;

        if (parent.ThreadIndex != null)
        {
            // Es ist kein Thread-Index verhanden oder er wurde gerade erstellt
            if (email.ThreadIndex == null || email.ThreadIndexComputedFromScratch
                                          || email.ThreadIndexComputedFromParent)
            {
                if (parent.ThreadIndexDecoded != null)
                {
                    // The change to email is not saved here. It is written by the children's saves
                    // or by the later UpdateEmailAsync in CreateEmailAsync.
                    email.ThreadIndex                   = CalculateThreadFromParent(parent.ThreadIndexDecoded);
                    email.ThreadIndexComputedFromParent = true;
                    email.ThreadIndexComputedFromScratch = parent.ThreadIndexComputedFromScratch;
                    await HandleChildEmailsAsync(email);
                }
            }
        }
    }

    /// <summary>
    /// If no row matches the MessageId and dossier, nothing is written.
    /// </summary>
    private async Task UpdateEmailAsync(Email email)
    {
        var emailDb =
            await context.Emails.Where(e => e.MessageId == email.MessageId && e.DossierId == email.DossierId)
                        .FirstOrDefaultAsync();

        if (emailDb != null)
        {
            UpdateEmailDb(email, emailDb);
            context.Emails.Update(emailDb);
            await context.SaveChangesAsync();
        }
    }

    /// <summary>
    /// Merge rules: HasResponse can only be set, never cleared. From, ThreadIndex and InReplyTo
    /// keep the stored value when the incoming one is null, while both flags are always
    /// overwritten.
    /// </summary>
    private static void UpdateEmailDb(Email email, Email emailDb)
    {
        emailDb.HasResponse                   = email.HasResponse || emailDb.HasResponse;
        emailDb.From                          = email.From ?? emailDb.From;
        emailDb.ThreadIndexComputedFromParent = email.ThreadIndexComputedFromParent;
        emailDb.ThreadIndexComputedFromScratch = email.ThreadIndexComputedFromScratch;
        emailDb.ThreadIndex                   = email.ThreadIndex ?? emailDb.ThreadIndex;
        emailDb.InReplyTo                     = email.InReplyTo ?? emailDb.InReplyTo;
    }

    /// <summary>
    /// Returns the email with the given document followed by all its descendants, in depth-first
    /// order. It returns an empty list when the document is unknown in the dossier.
    /// </summary>
    public async Task<List<Email>> GetChildEmails(Guid documentId, int dossierId)
    {
        var email = await context.Emails.Where(e => e.DossierId == dossierId).Where(x => x.DocumentId == documentId)
                                 .FirstOrDefaultAsync();

        if (email == null)
            return [];

        // Loads the whole dossier once, so the tree is walked in memory instead of with one query
        // per level.
        var allEmails = await context.Emails.Where(e => e.DossierId == dossierId).ToListAsync();

        var result = new List<Email>();
        result.Add(email);
        result.AddRange(GetHierarchy(email.MessageId, allEmails));

        return result;
    }

    /// <summary>
    /// Each reply is followed directly by its own subtree. A reply with a null MessageId is skipped
    /// together with everything below it.
    /// </summary>
    private static List<Email> GetHierarchy(string messageId, List<Email> emails)
    {
        var children = new List<Email>();

        foreach (var email in emails.Where(e => e.InReplyTo == messageId).ToList())
        {
            if (email.MessageId != null)
            {
                var childChild = GetHierarchy(email.MessageId, emails);

                children.Add(email);
                children.AddRange(childChild);
            }
        }

        return children;
    }

    /// <summary>
    /// Builds 16 random bytes followed by 6 bytes of the current Unix time in milliseconds. The 22
    /// bytes encode to 32 Base64 characters.
    /// </summary>
    private static string CreateInitialThreadIndex()
    {
        var initialThreadIndex = new byte[22];
        var random             = new Random();

        random.NextBytes(initialThreadIndex.AsSpan(0, 16));

        // BitConverter uses machine byte order. On a little-endian machine, the six copied bytes
        // are the low-order bytes of the timestamp.
        var bytes = BitConverter.GetBytes(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
        Array.Copy(bytes, 0, initialThreadIndex, 16, 6);

        return Convert.ToBase64String(initialThreadIndex);
    }

    // Get all Emails per dossier
    public async Task<List<Email>> GetEmails(int dossierId)
    {
        var emails = await context.Emails.Where(e => e.DossierId == dossierId).ToListAsync();
        // Sorts by the index bytes with ByteListComparer. Emails without an index are compared as
        // an empty byte list.
        return emails.OrderBy<Email, IList<byte>>(x => x.ThreadIndexDecoded ?? Array.Empty<byte>(), new ByteListComparer()).ToList();
    }

    // Get all Emails that have no response yet
    public async Task<List<Email>> GetLastEmails(int dossierId)
    {
        // Returns the dossier's emails that have no reply, in the same byte-order sort as
        // GetEmails.
        var emails = await context.Emails.Where(x => x.DossierId == dossierId && !x.HasResponse).ToListAsync();
        return emails.OrderBy<Email, IList<byte>>(x => x.ThreadIndexDecoded ?? Array.Empty<byte>(), new ByteListComparer()).ToList();
    }

    // Get all Emails that have a response yet
    public async Task<List<Email>> GetEmailsWithResponse(int dossierId)
    {
        // Returns the dossier's emails that have at least one reply, sorted the same way.
        var emails = await context.Emails.Where(x => x.DossierId == dossierId && x.HasResponse).ToListAsync();
        return emails.OrderBy<Email, IList<byte>>(x => x.ThreadIndexDecoded ?? Array.Empty<byte>(), new ByteListComparer()).ToList();
    }

    public Task<Email?> GetEmailByDocumentId(Guid documentId, int dossierId)
    {
        // SingleOrDefaultAsync throws if more than one email in the dossier has this document ID.
        return context.Emails.SingleOrDefaultAsync(e => e.DocumentId == documentId && e.DossierId == dossierId);
    }

    /// <summary>
    /// Drops the last 5 bytes, which turns a child index into its parent's, for example 27 → 22
    /// bytes. An input of exactly 5 bytes gives an empty string, and a shorter input throws.
    /// </summary>
    private static string CalculateThread(byte[] childThread)
    {
        var thread = new byte[childThread.Length - 5];
        Array.Copy(childThread, 0, thread, 0, childThread.Length - 5);

        return Convert.ToBase64String(thread);
    }

    /// <summary>
    /// Returns true when the email has a reply, or when its parent exists in the same dossier. It
    /// returns false for an unknown document.
    /// </summary>
    public async Task<bool> HasEmailCluster(Guid id, int dossierId)
    {
        var email = await context.Emails.Where(x => x.DossierId == dossierId)
                                 .Where(x => x.DocumentId == id).Select(x => new { x.MessageId, x.InReplyTo })
                                 .SingleOrDefaultAsync();

        if (email == null)
            return false;

        var hasChildren = await context.Emails.Where(x => x.DossierId == dossierId)
                                       .AnyAsync(x => x.InReplyTo == email.MessageId);

        if (hasChildren)
            return true;

        // Has InReplyTo
        if (email.InReplyTo != null)
            return await context.Emails.Where(x => x.DossierId == dossierId)
                                .AnyAsync(x => x.MessageId == email.InReplyTo);

        return false;
    }

    /// <summary>
    /// Appends 5 random bytes to a copy of the parent's bytes. A 22-byte parent gives 27 bytes,
    /// which encode to 36 Base64 characters.
    /// </summary>
    private static string CalculateThreadFromParent(byte[] parentThread)
    {
        var random = new Random();

        var child = new byte[5];
        random.NextBytes(child);

        var newThread = new byte[parentThread.Length + 5];
        Array.Copy(parentThread, 0, newThread, 0, parentThread.Length);
        Array.Copy(child, 0, newThread, parentThread.Length, 5);

        return Convert.ToBase64String(newThread);
    }

    /// <summary>
    /// Keeps only the first 22 bytes, the root part. Array.Copy throws if the input is shorter than
    /// 22 bytes.
    /// </summary>
    private static string CalculateBaseThread(byte[] parentThread)
    {
        var result = new byte[22];
        Array.Copy(parentThread, 0, result, 0, 22);

        return Convert.ToBase64String(result);
    }

    /// <summary>
    /// Finds the thread's root document. It first looks for a stored email whose index equals this
    /// email's 22-byte prefix, and otherwise follows InReplyTo links upward.
    /// </summary>
    public async Task<Guid?> GetRootEmail(Guid documentId, int dossierId)
    {
        var currentEmail = await context.Emails.Where(x => x.DossierId == dossierId
                                                           && x.DocumentId == documentId)
                                        .FirstOrDefaultAsync();
        if (currentEmail == null)
            return null;

        if (currentEmail.ThreadIndexDecoded != null)
        {
            var baseIndex = CalculateBaseThread(currentEmail.ThreadIndexDecoded);

            // The comparison is on the Base64 string, so it matches only when a stored index is
            // exactly the 22-byte root encoding.
            Guid? documentIdExists =
                (
                    await context.Emails.Where(x => x.DossierId == dossierId
                                                    && x.ThreadIndex == baseIndex)
                                 .FirstOrDefaultAsync()
                )?.DocumentId;
            if (documentIdExists != null)
                return documentIdExists;
        }

        var currentEmailAttribute = new
        {
            currentEmail.DocumentId,
            currentEmail.MessageId,
            currentEmail.InReplyTo,
        };

        // Each step loads only the three needed columns. The loop stops at an email without
        // InReplyTo or at a parent that is not stored.
        while (currentEmailAttribute.InReplyTo != null)
        {
            var email = await context.Emails.Where(x => x.DossierId == dossierId)
                                     .Where(e => e.MessageId == currentEmailAttribute.InReplyTo)
                                     .Select(x => new
                                     {
                                         x.DocumentId,
                                         x.MessageId,
                                         x.InReplyTo,
                                     })
                                     .FirstOrDefaultAsync();
            // When the parent is missing from the dossier, the highest email found so far is
            // treated as the root.
            if (email == null)
                return currentEmailAttribute.DocumentId;

            currentEmailAttribute = email;
        }

        return currentEmailAttribute.DocumentId;
    }

    public async Task DeleteEmails(IEnumerable<Guid> documentIds, int dossierId)
    {
        var emailsToRemove = await context.Emails
                                          .Where(e => e.DossierId == dossierId && documentIds.Contains(e.DocumentId))
                                          .ToListAsync();

        // Loads the parents of the emails being removed, so their reply flags can be recalculated.
        var emailsWithRemoveParents = await context.Emails.Where(e => e.DossierId == dossierId && emailsToRemove
                                                                     .Select(er => er.InReplyTo)
                                                                     .Contains(e.MessageId)).ToListAsync();
        context.Emails.RemoveRange(emailsToRemove);

        foreach (var emailToChange in emailsWithRemoveParents)
        {
            // The removals are not saved yet, so the database still contains the deleted replies.
            // They are excluded by document ID to count only the remaining ones.
            var hasResponse =
                await context.Emails.AnyAsync(e => e.DossierId == dossierId && e.InReplyTo == emailToChange.MessageId
                                                   && !documentIds.Contains(e.DocumentId));
            emailToChange.HasResponse = hasResponse;
        }

        await context.SaveChangesAsync();
    }
    /// <summary>
    /// Keeps emails that have a reply, or replies whose parent is among the loaded emails. The
    /// result is sorted by index bytes like GetEmails.
    /// </summary>
    public async Task<List<Email>> GetEmailsWithRelation(int dossierId)
    {
        var allEmails = await context.Emails.Where(e => e.DossierId == dossierId)
                                     .Where(e => e.HasResponse || e.InReplyTo != null).ToListAsync();

        var emails = allEmails;
        emails = emails.Where(e => e.HasResponse || (e.InReplyTo != null && emails.Where(x => x.DossierId == dossierId)
                                                                                   .Any(x =>
                                                                                            x.MessageId ==
                                                                                            e.InReplyTo)))
                       .ToList();
        return emails.OrderBy<Email, IList<byte>>(x => x.ThreadIndexDecoded ?? Array.Empty<byte>(), new ByteListComparer()).ToList();
    }
    /// <summary>
    ///     Deletes all emails for a dossier
    /// </summary>
    /// <param name="dossierId"></param>
    public async Task DeleteEmailsByDossierId(int dossierId)
    {
        // ExecuteDeleteAsync deletes directly in the database without the change tracker. The
        // following SaveChangesAsync only writes other pending tracked changes.
        await context.Emails.Where(e => e.DossierId == dossierId).ExecuteDeleteAsync();
        await context.SaveChangesAsync();
    }
}
