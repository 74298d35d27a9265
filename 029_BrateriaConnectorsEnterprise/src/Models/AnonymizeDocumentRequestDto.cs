namespace Brateria.Connectors.Enterprise.Models;

/// <summary>
/// Everything needed to hand one document to the external process service for anonymization.
/// DocumentId is the document's Guid, DossierDocumentId its number within the dossier.
/// </summary>
public class AnonymizeDocumentRequestDto
{
    public int? WorkflowId { get; set; }

    public int? AccountId { get; set; }

    public int? ProjectId { get; set; }

    public Guid? DocumentId { get; set; }

    public int? DossierId { get; set; }

    public string? FilePath { get; set; }

    public string? OriginalFileName { get; set; }

    public Guid? ExternalTenantId { get; set; }

    public string? IdentityProviderId { get; set; }

    public string? DocumentTags { get; set; }

    public int? DossierDocumentId { get; set; }

    public string? MetaDataPath { get; set; }

    public string? MetadataFields { get; set; }
}
