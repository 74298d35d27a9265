using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Activities.Attributes;
using Brateria.Dossiers.Domain.Enums;

namespace Brateria.Dossiers.Domain.Activities.Document.Payloads.V1;

/// <summary>
/// Represents the payload for the ManualValidationReady document activity: the process the document is validated in.
/// </summary>
[Activity(DocumentActivityType.ManualValidationReady, 1)]
public record ManualValidationReadyPayload(int ProcessId) : IPayload;
