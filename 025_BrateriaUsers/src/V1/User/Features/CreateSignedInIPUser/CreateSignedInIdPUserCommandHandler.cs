/*
 * Makes sure the signed-in identity-provider user has a stored IdPUser record, then asks other
 * handlers through MediatR to create a user in each virtual tenant linked to the signed-in user's
 * groups. Handle only logs and hands off to HandleAzure. HandleAzure looks the account up by
 * tenant id and unique identifier, and creates and persists one if none exists. For each group it
 * fetches the virtual tenants scoped to the IdP user's tenant and sends one CreateUserCommand per
 * tenant. The response carries the IdP user id, whether the record is new or existing.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Contracts.V1.User.Command;
using Brateria.Users.Contracts.V1.User.Command;
using Brateria.Users.Contracts.V1.User.Dto;
using Brateria.Users.DbModel;
using Brateria.Users.Model;
using Brateria.Users.Providers;
using Brateria.Users.Repository;

namespace Brateria.Users.V1.User.Features.CreateSignedInIPUser;

/// <summary>
/// Command handler to create a new IdPUser.
/// </summary>
internal sealed class CreateSignedInIdPUserCommandHandler : IRequestHandler<CreateSignedInIdPUserCommand, CreateSignedInIdPUserResponseDto>
{
    private readonly ISignedInUserProvider _signedInUserProvider;
    private readonly IUserRepository _repository;
    private readonly ICreator<SignedInIdPUser, Brateria.Users.DbModel.IdPUser> _idPUserCreator;
    private readonly ILogger<CreateSignedInIdPUserCommandHandler> _logger;
    private readonly ISender _sender;
    private readonly IGroupRepository _groupRepository;

    /// <summary>
    /// Initializes a new instance of the <see cref="CreateSignedInIdPUserCommandHandler"/> class.
    /// </summary>
    /// <param name="signedInUserProvider">Injected Instance of <see cref="ISignedInUserProvider"/>.</param>
    /// <param name="repository">Injected Instance of <see cref="IUserRepository"/>.</param>
    /// <param name="idPUserCreator">Injected Instance of <see cref="UserConverters"/>.</param>
    /// <param name="logger">Instance of <see cref="ILogger"/>.</param>
    /// <param name="groupRepository">Instance of IGroupRepository</param>
    /// <param name="sender">Instance of ISender</param>
    public CreateSignedInIdPUserCommandHandler(ISignedInUserProvider signedInUserProvider, IUserRepository repository,
                                               ICreator<SignedInIdPUser, Brateria.Users.DbModel.IdPUser> idPUserCreator,
                                               ILogger<CreateSignedInIdPUserCommandHandler> logger, IGroupRepository groupRepository, ISender sender)
    {
        _signedInUserProvider = signedInUserProvider;
        _repository = repository;
        _idPUserCreator = idPUserCreator;
        _logger = logger;
        _sender = sender;
        _groupRepository = groupRepository;
    }

    /// <summary>
    /// Handles request to create a new class with signed in user and virtual tenant properties..
    /// </summary>
    /// <param name="request">Request data.</param>
    /// <param name="cancellationToken">Not used.</param>
    /// <returns>A tasked <see cref="CreateSignedInIdPUserResponseDto"/> instance.</returns>
    public async Task<CreateSignedInIdPUserResponseDto> Handle(CreateSignedInIdPUserCommand request, CancellationToken cancellationToken)
    {
        _logger.LogDebug("Starting create SignedInUser.");

        // The cancellation token is not passed on, so none of the repository or sender calls below
        // can be cancelled through it.
        return await HandleAzure();
    }

    private async Task<CreateSignedInIdPUserResponseDto> HandleAzure()
    {
        var signedInUser                        = _signedInUserProvider.GetSignedInUser();
        // The lookup key is the pair of tenant id and unique identifier. A null result is the only
        // case that leads to creation, and it also picks which log message is written at the end.
        var existingAzureLoginAccount           = await _repository.GetIdPUserAndCurrentUserAsync(signedInUser.TenantId, signedInUser.UserUniqueIdentifier);
        DbModel.IdPUser? idPUser;

        if (existingAzureLoginAccount is null)
        {
            idPUser = await _idPUserCreator.CreateAsync(signedInUser);
            var newIdPUserId = await _repository.CreateIdPUserAsync(idPUser);
            // The repository returns the new id separately, so it is copied onto the entity here.
            // Without this, the commands sent below and the response would not carry the stored
            // id.
            idPUser.Id     = newIdPUserId;
        }
        else
        {
            idPUser = existingAzureLoginAccount;
        }

        if (idPUser is null)
        {
            throw new ArgumentNullException(nameof(idPUser));
        }

        foreach (var group in signedInUser.Groups)
        {
            // Virtual tenants are looked up per group and limited to the IdP user's tenant id. A
            // group with no matching tenants sends nothing, and an empty group list sends no
            // commands at all.
            var virtualTenants = await _groupRepository.GetGroups(group, idPUser.IdPTenantId);
            foreach (var virtualTenant in virtualTenants)
            {
                // Each user is requested with every role flag false and FromSystem true. Sends run
                // one at a time in order, and an exception from any send leaves the loop with the
                // IdP user and earlier users already in place.
                var createUserCommand = new Brateria.DossierManager.Contracts.V1.User.Command.CreateUserCommand
                                            {
                                                User = new Brateria.DossierManager.Contracts.V1.User.Dto.CreateUserRequestDto
                                                           {
                                                               IdPUserId           = idPUser.Id,
                                                               ExternalTenantId    = virtualTenant.VirtualTenantId,
                                                               IsTenantAdministrator = false,
                                                               IsTenantCoordinator = false,
                                                               IsTenantHandler     = false,
                                                               IsReadOnly          = false,
                                                               FromSystem          = true
                                                           }
                                            };
                // Only the completion of the send matters here, and its result is discarded.
                _ = await _sender.Send(createUserCommand);
            }
        }

        // The null check on the original lookup, not on idPUser, separates newly created accounts
        // from reused ones.
        if (existingAzureLoginAccount is null)
        {
            _logger.LogDebug("New IDP user created with id: {NewIdPUserId} for Tenant: {TenantId}.", idPUser.Id, signedInUser.TenantId);
        }
        else
        {
            _logger.LogDebug("Existing login account found with id: {AccountId}. Using existing id.", existingAzureLoginAccount.Id);
        }

        // The id is the same for both branches: either the freshly assigned id or the existing
        // record's id.
        return new CreateSignedInIdPUserResponseDto
               {
                   IdPUserId = idPUser.Id
               };
    }
}
