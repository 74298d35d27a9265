/*
 * Builds a SearchQuery domain entity from the request, attaches action payloads for three phases,
 * and stores it. Handle creates the entity, then calls SetupActionPayloads for OnStart, then
 * OnCompleteBatch, then OnCompletion. Each of those calls maps the DTO types through the injected
 * creator into ActionPayload objects and adds them to the entity. The first failed Result ends the
 * flow and is returned as is. As a result, the repository is only called when the entity and all
 * three phases succeed. A null request body throws instead of giving a failure.
 */
using Brateria.AskReply.Contracts.V1.SearchQuery.Dto;
using Brateria.AskReply.Contracts.V1.SearchQuery.Response;
using Brateria.AskReply.Domain.Abstractions.Repositories;
using Brateria.AskReply.Domain.Entities;
using Brateria.Common.Crosscutting.CQRS;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Common.Crosscutting.ResultPattern;

namespace Brateria.AskReply.Application.V1.SearchQuery.UseCases.CreateSearchQuery;

public class CreateSearchQueryCommandHandler : ICommandHandler<CreateSearchQueryCommand, CreateSearchQueryResponseDto>
{
    private readonly ISearchQueryRepository _searchQueryRepository;
    /// <summary>
    /// Maps the contract ActionPayloadType of each DTO to the domain ActionPayloadType that
    /// ActionPayload.Create expects.
    /// </summary>
    private readonly ICreator<Contracts.V1.SearchQuery.Enums.ActionPayloadType, Domain.Enums.ActionPayloadType> _creator;

    public CreateSearchQueryCommandHandler(ISearchQueryRepository searchQueryRepository, 
        ICreator<Contracts.V1.SearchQuery.Enums.ActionPayloadType, Domain.Enums.ActionPayloadType> creator)
    {
        _searchQueryRepository = searchQueryRepository;
        _creator = creator;
    }

    public async Task<Result<CreateSearchQueryResponseDto>> Handle(CreateSearchQueryCommand request, CancellationToken cancellationToken)
    {
        if(request.SearchQuery is null)
        {
            // Callers get an exception here, not a failed Result, unlike the validation failures
            // below.
            throw new RequiredPropertyIsNullException(nameof(request.SearchQuery));
        }

        // A missing JsonData becomes the literal "{}". Checks on the query text and ids happen
        // inside Create, and its failure is passed through unchanged.
        var searchQueryCreationResult = Domain.Entities.SearchQuery.Create(
            query: request.SearchQuery.Query,
            dossierId: request.SearchQuery.DossierId,
            userId: request.SearchQuery.UserId,
            jsonData: request.SearchQuery.JsonData ?? "{}"
        );

        if (!searchQueryCreationResult.IsSuccess)
        {
            return Result<CreateSearchQueryResponseDto>.Failure(searchQueryCreationResult.Error);
        }

        var searchQuery = searchQueryCreationResult.Value;

        // Process actions for each phase
        var onStartResult = await SetupActionPayloads(request.SearchQuery.OnStartActions, ActionPhase.OnStart, searchQuery);
        if (!onStartResult.IsSuccess)
        {
            return Result<CreateSearchQueryResponseDto>.Failure(onStartResult.Error);
        }

        var onBatchCompletedResult = await SetupActionPayloads(request.SearchQuery.OnBatchCompletedActions, ActionPhase.OnCompleteBatch, searchQuery);
        if (!onBatchCompletedResult.IsSuccess)
        {
            return Result<CreateSearchQueryResponseDto>.Failure(onBatchCompletedResult.Error);
        }

        var onCompletionResult = await SetupActionPayloads(request.SearchQuery.OnCompletionActions, ActionPhase.OnCompletion, searchQuery);
        if (!onCompletionResult.IsSuccess)
        {
            return Result<CreateSearchQueryResponseDto>.Failure(onCompletionResult.Error);
        }

        // Reached only after all three phases succeeded, so a half-built entity is never stored.
        // The response is built with no properties set.
        await _searchQueryRepository.AddEntity(searchQuery);

        return Result<CreateSearchQueryResponseDto>.Success(new CreateSearchQueryResponseDto());
    }

    /// <summary>
    /// Turns one phase's DTOs into payloads and adds them to the entity. Failures from payload
    /// creation or from AddActions both come back as a plain Result.
    /// </summary>
    private async Task<Result> SetupActionPayloads(IEnumerable<ActionPayloadDto>? actionDtos, ActionPhase phase, Domain.Entities.SearchQuery searchQuery)
    {
        var actions = await CreateActionPayloads(actionDtos, phase);
        if (!actions.IsSuccess)
        {
            return Result.Failure(actions.Error);
        }
        
        // Reads Value only after a failed CreateActionPayloads result has been returned above.
        var searchQueryAdded = searchQuery.AddActions(actions.Value);

        return !searchQueryAdded.IsSuccess
            ? Result.Failure(searchQueryAdded.Error)
            : Result.Success();
    }

    private async Task<Result<List<ActionPayload>>> CreateActionPayloads(IEnumerable<ActionPayloadDto>? actionDtos, ActionPhase phase)
    {
        // Gracefully handle absence of action DTOs
        if (actionDtos is null)
        {
            // A null list counts as "no actions", so AddActions still runs with an empty list and
            // the phase succeeds.
            return Result<List<ActionPayload>>.Success([]);
        }

        var actions = new List<ActionPayload>();
        
        // Stops at the first DTO whose payload fails, dropping the payloads already built for this
        // phase.
        foreach (var actionDto  in actionDtos)
        {
            // Awaited one DTO at a time, so the creator calls run in sequence and in list order.
            var actionType = await _creator.CreateAsync(actionDto.Type);
            var action = ActionPayload.Create(actionType, phase);

            if (!action.IsSuccess)
            {
                return Result<List<ActionPayload>>.Failure(action.Error);
            }

            actions.Add(action.Value);
        }

        return Result<List<ActionPayload>>.Success(actions);
    }
}
