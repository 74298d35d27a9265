/*
 * Holds one e-mail of a cluster as plain settable properties with no logic of its own. The
 * Documents view-model namespace is imported only for the DocumentState type of State and
 * OriginalState.
 */
using Brateria.DossierManager.Portal.Core.Documents.ViewModels;

namespace Brateria.DossierManager.Portal.Core.EmailCluster.ViewModels;

/// <summary>
/// One e-mail of a cluster. Id is the message id; InReplyTo names the parent's message id.
/// </summary>
public class EmailViewModel
{
    public bool IsSelected { get; set; }

    public Guid DocumentId { get; set; }

    public int DossierDocumentNumber { get; set; }

    /// <summary>
    /// Non-nullable but starts as null through the null-forgiving default, so it must be set before
    /// it is read.
    /// </summary>
    public string Id { get; set; } = null!;

    public string? InReplyTo { get; set; }

    public string? ThreadIndex { get; set; }

    public int Level { get; set; }

    public int DuplicateCount { get; set; }

    public string? Sender { get; set; }

    /// <summary>
    /// Starts as an empty list, so receivers can be added without a null check, unlike SubsetNames,
    /// which may be null.
    /// </summary>
    public List<string> Receivers { get; set; } = [];

    public string? Subject { get; set; }

    public DateTime? TimeStamp { get; set; }

    public string? FileName { get; set; }

    public List<string>? SubsetNames { get; set; }

    public DocumentState State { get; set; }

    public DocumentState OriginalState { get; set; }

    public bool HasChildren { get; set; }

    public bool IsRemoved { get; set; }
}
