/*
 * Immutable record pairing an endpoint string with a consumed flag, compared by value.
 */
using Microsoft.IdentityModel.Tokens;

namespace Brateria.Core.Handlers;

internal sealed record PreparedDownstreamEndpoint(string Endpoint, bool AllRequestDataConsumed);
