/*
 * Maps a log entity to its response DTO by copying only the message and timestamp; nothing is
 * awaited, so the finished DTO is wrapped with ValueTask.FromResult.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.FunctionalLogging.Dto;
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.V1.FunctionalLogging.Creators;

[ScopedLifetime]
internal sealed class LogCreator : ICreator<Log, LogResponseDto>
{
    public ValueTask<LogResponseDto> CreateAsync(Log source)
        => ValueTask.FromResult(new LogResponseDto()
        {
            Message = source.Message,
            TimeStamp = source.TimeStamp
        });
}
