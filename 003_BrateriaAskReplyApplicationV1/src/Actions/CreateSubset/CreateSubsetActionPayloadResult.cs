/*
 * Immutable record holding a single subset Guid, compared by value rather than by reference.
 */
namespace Brateria.AskReply.Application.V1.Actions.CreateSubset;

using System;

public record CreateSubsetActionPayloadResult(Guid SubsetId);
