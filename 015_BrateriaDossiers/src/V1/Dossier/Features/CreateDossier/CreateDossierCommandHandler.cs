/*
 * Creates a dossier and returns its new id. The handler maps the request DTO to an entity and
 * looks up the display text of the dossier's user status through a MediatR query. That text is
 * recorded as the initial status history, the dossier is saved, and a deadline notification is
 * queued when the request carries a deadline. The two validators below check the command first:
 * the command validator passes a non-null dossier to the DTO validator, and the DTO rules apply
 * only when a name is present.
 */
using System.Linq.Expressions;
using FluentValidation;
using Hangfire.Common;
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Contracts.V1.Dossier.Command;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;
using Brateria.Settings.Contracts.V1.Masterdata.DossierUserStatus.Query;
using System.Net.Mail;

namespace Brateria.Dossiers.V1.Dossier.Features.CreateDossier;

internal sealed class CreateDossierCommandHandler : IRequestHandler<CreateDossierCommand, CreateDossierResponseDto>
{
	private readonly IDossierRepository _dossierRepository;
	private readonly ICreator<CreateDossierRequestDto, Domain.Entities.Dossier> _dossierCreator;
	private readonly ILogger<CreateDossierCommandHandler> _logger;
	private readonly IPendingNotificationService _pendingNotificationsService;
	private readonly IDossierThroughputService _dossierThroughputService;
	private readonly ISender _sender;

	public CreateDossierCommandHandler(
		IDossierRepository dossierRepository,
		IPendingNotificationService pendingNotificationsService,
		ICreator<CreateDossierRequestDto, Domain.Entities.Dossier> dossierCreator,
		ILogger<CreateDossierCommandHandler> logger,
		IDossierThroughputService dossierThroughputService,
		ISender sender)
	{
		_dossierRepository = dossierRepository;
		_dossierCreator = dossierCreator;
		_logger = logger;
		_pendingNotificationsService = pendingNotificationsService;
		_dossierThroughputService = dossierThroughputService;
		_sender = sender;
	}

	public async Task<CreateDossierResponseDto> Handle(CreateDossierCommand request, CancellationToken cancellationToken)
	{
		if (request.Dossier == null)
		{
			throw new RequiredPropertyIsNullException(nameof(request.Dossier));
		}

		// The creator maps the request DTO to the domain entity, and its UserStatusKey drives the
		// status lookup that follows.
		var dossier = await _dossierCreator.CreateAsync(request.Dossier);
		
		// The status text is resolved before anything is saved, so a status key that cannot be
		// found stops creation with nothing persisted.
		var statusValueSnapshot = await GetStatusValueSnapshot(dossier.UserStatusKey, cancellationToken);
		
		// This runs before the repository save and receives the status text as it reads at
		// creation time.
		await _dossierThroughputService.AddInitialStatusHistoryAsync(dossier, statusValueSnapshot);

        var dossierId = await _dossierRepository.CreateDossierAsync(dossier);

		// The notification needs the id returned by the save, so it can only run after
		// CreateDossierAsync, and only when a deadline was supplied.
		if (request.Dossier.Deadline != null) {
			await SendDossierDeadLineExpiredNotification(dossierId, dossier.Tenant.ExternalId);
		}

		_logger.LogInformation("[DossierId={DossierId}] New dossier created.", dossierId);

		var createDossierResponseDto = new CreateDossierResponseDto
		{
			DossierId = dossierId,
		};

		return createDossierResponseDto;
	}

	private async Task<string> GetStatusValueSnapshot(Guid statusKey, CancellationToken cancellationToken)
	{
		var response = await _sender.Send(new GetDossierUserStatusesQuery(), cancellationToken);
		// First throws InvalidOperationException when no status has the key, and a status with a
		// null Value is recorded as an empty string.
		return response.First(m => m.Key == statusKey).Value ?? string.Empty;
	}

	/// <summary>
	/// Queues a DeadlineExpired notification stamped with the current UTC time, linked to the
	/// dossier and tenant, with an empty user list.
	/// </summary>
	public async Task SendDossierDeadLineExpiredNotification(int dossierId, Guid tenantId) 
	{
		var notification = new PendingNotification
		{
			Type = NotificationType.DeadlineExpired,
			Created = DateTime.UtcNow,
			DossierId = dossierId,
			TenantId = tenantId,
			UserIds = [],
		};

		await _pendingNotificationsService.CreatePendingNotification(notification);
	}
}

internal sealed class CreateDossierCommandValidator : AbstractValidator<CreateDossierCommand>
{
	public CreateDossierCommandValidator(ITimestampProvider timestampProvider)
	{
		// A null dossier passes validation here and is then rejected by the handler's own null
		// check.
		RuleFor(command => command.Dossier)
			.SetValidator(new CreateDossierRequestDtoValidator(timestampProvider))
			.When(command => command.Dossier != null);
	}
}

internal sealed class CreateDossierRequestDtoValidator : AbstractValidator<CreateDossierRequestDto>
{
	public CreateDossierRequestDtoValidator(ITimestampProvider timestampProvider)
	{
		// All three rules sit inside this condition, so a request with no DossierName skips the
		// deadline and applicant checks as well.
		When(dto => dto.DossierName != null, () =>
		{
			RuleFor(dto => dto.DossierName)
				.MinimumLength(3)
				.MaximumLength(255);

			// The value for today is taken once, when the validator is constructed. GreaterThan is
			// strict, so with today on the 10th a deadline on the 10th fails and one on the 11th
			// passes.
			var utcNow = timestampProvider.UtcNow;
			var today = DateOnly.FromDateTime(utcNow);

			RuleFor(dto => dto.Deadline)
				.GreaterThan(today);

			RuleFor(dto => dto.ApplicantName)
				.MinimumLength(3)
				.MaximumLength(255);
		});
	}
}
