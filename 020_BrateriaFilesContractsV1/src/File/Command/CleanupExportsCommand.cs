/*
 * Payload-free MediatR command; every instance compares equal, since records use value equality.
 */
using MediatR;

namespace Brateria.Files.Contracts.V1.File.Command
{
    public record CleanupExportsCommand : IRequest
    {
    }
}
