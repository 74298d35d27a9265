using MediatR;
using JetBrains.Annotations;
using Brateria.DossierManager.Contracts.V1.Document.Dto;
using Brateria.DossierManager.Contracts.V1.Document.Enums;

namespace Brateria.DossierManager.Contracts.V1.Document.Command;

/// <summary>
/// This MediatR request is answered with a CallbackResponseDto. Its members carry no validation
/// attributes, and most are value types, so an omitted field arrives as its default instead of
/// failing. [UsedImplicitly] tells JetBrains analysis that the setters are used through binding.
/// </summary>
public record AnonymizeDocumentCallbackCommand : IRequest<CallbackResponseDto>
{
    /// <summary>
    /// FileId that represents the anonymized document in the CM.
    /// </summary>
    [UsedImplicitly]
    public Guid DocumentId { get; set; }
    
    /// <summary>
    /// The ID of the callback's dossier.
    /// </summary>
    [UsedImplicitly]
    public int DossierId { get; set; }
    
    /// <summary>
    /// The ID of the external tenant.
    /// </summary>
    [UsedImplicitly]
    public Guid ExternalTenantId { get; set; }
    
    /// <summary>
    /// indicates the state of the anonymization status 
    /// </summary>
    [UsedImplicitly]
    public ProcessState ProcessState { get; set; }
    
    /// <summary>
    /// The ID of the process.
    /// </summary>
    [UsedImplicitly]
    public int ProcessId { get; set; }
    
    /// <summary>
    /// Url to send the event resources.
    /// </summary>
    [UsedImplicitly]
    public Uri Url { get; set; } = null!;
}
