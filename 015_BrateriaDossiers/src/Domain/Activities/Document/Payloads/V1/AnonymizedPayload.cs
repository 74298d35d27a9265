using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Activities.Attributes;
using Brateria.Dossiers.Domain.Enums;

namespace Brateria.Dossiers.Domain.Activities.Document.Payloads.V1;

/// <summary>
/// Represents the payload for the Anonymized document activity: the process id the anonymization was started under.
/// </summary>
[Activity(DocumentActivityType.Anonymized, 1)]
public record AnonymizedPayload(int? ProcessId) : IPayload;
