/*
 * Immutable payload carrying one subset Guid; as a record, two payloads with equal ids compare
 * equal.
 */
namespace Brateria.AskReply.Application.V1.Actions.AddToSubset;

using System;

public record AddToSubsetActionPayload(Guid SubsetId);
