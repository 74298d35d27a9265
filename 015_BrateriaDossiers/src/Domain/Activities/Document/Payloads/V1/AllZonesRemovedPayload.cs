using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Activities.Attributes;
using Brateria.Dossiers.Domain.Enums;

namespace Brateria.Dossiers.Domain.Activities.Document.Payloads.V1;

/// <summary>
/// Represents the payload for an activity where all zones are removed for a user.
/// This payload stores details about the user being operated on.
/// </summary>
/// <param name="UserName">The name of the user whose zones have been cleared.</param>
/// <param name="UserId">The unique identifier of the user being modified, if provided.</param>
[Activity(DocumentActivityType.AllZonesRemoved, 1)]
public record AllZonesRemovedPayload(string UserName, Guid? UserId) : IPayload;
