/*
 * Mutable monitor row for one document, holding its identity, dossier, state values, optional
 * process and tenant links, and UI flags for selection and attachment status.
 */
using Brateria.DossierManager.Portal.Core.Documents.ViewModels;

namespace Brateria.DossierManager.Portal.Core.Monitor.ViewModels;

public sealed class MonitorDocumentViewModel
{
    public Guid DocumentId { get; set; }
    public int DocumentNumber { get; set; }
    public int DossierId { get; set; }
    /// <summary>
    /// Name and extension default to empty strings, so a row built without them never holds null in
    /// either property.
    /// </summary>
    public string DocumentName { get; set; } = string.Empty;
    public string OriginalFileExtension { get; set; } = string.Empty;
    public DocumentState State { get; set; }
    public DocumentState? ProcessState { get; set; }
    public DocumentState? ErrorState { get; set; }
    public string? SystemNote { get; set; }
    public int? ProcessId { get; set; }
    public string? IdPTenantName { get; set; }
    public Guid? IdPTenantId { get; set; }
    public string? VirtualTenantName { get; set; }
    public Guid? VirtualTenantId { get; set; }
    public bool IsSelected { get; set; }
    public bool IsAttachment { get; set; }
}
