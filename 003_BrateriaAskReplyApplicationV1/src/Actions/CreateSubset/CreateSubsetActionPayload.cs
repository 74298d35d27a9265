namespace Brateria.AskReply.Application.V1.Actions.CreateSubset;

/// <summary>
///     Represents the CreateSubset action payload.
/// </summary>
/// <param name="SubsetName">The subset name.</param>
public record CreateSubsetActionPayload(string SubsetName);
