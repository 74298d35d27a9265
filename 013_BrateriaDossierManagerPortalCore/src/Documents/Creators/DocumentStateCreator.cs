/*
 * Converts document states both ways between the dossier contract enum and the portal view-model
 * enum, matching thirteen members by name. The class implements the creator interface for each
 * direction, so a consumer asking for either pair can be given this one type. The list-row and
 * detail creators in this document use the contract-to-view-model direction. In each direction a
 * value with no arm throws NotSupportedException, and the result comes back as a completed
 * ValueTask because nothing is awaited.
 */
using DossierState = Brateria.DossierManager.Portal.Core.Dossiers.ViewModels.DossierState;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Common.Crosscutting.Utils;
using Brateria.DossierManager.Portal.Core.Constants;
using Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;
using Brateria.Dossiers.Contracts.V1.Document;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Files.Contracts.V1.File;
using Brateria.Files.Contracts.V1.File.Dto;
using Brateria.Users.Contracts.V1.Group;
using Microsoft.AspNetCore.Http;
using System.Security.Claims;
using DocumentActivityType = Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentActivityType;
using DocumentState = Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState;

namespace Brateria.DossierManager.Portal.Core.Documents.Creators;

/// <summary>
/// The two CreateAsync overloads are told apart only by parameter type. The file's DocumentState
/// alias points at the contract enum, so both enums are written in full to keep them distinct.
/// </summary>
[ScopedLifetime]
internal sealed class DocumentStateCreator : ICreator<Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState, Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState>, ICreator<Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState, Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState>
{
    /// <summary>
    /// View model to contract. Any of the thirteen mapped values survives a round trip through both
    /// overloads: Queued goes to the contract Queued and back to the view-model Queued. A member
    /// added to either enum needs an arm here and in the switch below to keep that true.
    /// </summary>
    public ValueTask<Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState> CreateAsync(
        Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState source)
    {
        // The view-model value Removed, which the list-row creator assigns to removed documents,
        // matches no arm here. Passing it in therefore throws NotSupportedException with
        // "DocumentState Removed is unknown".
        var createdOutputModel = source switch
        {
            Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState.New => Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState.New,
            Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState.Processing => Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState.Processing,
            Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState.ValidationReady => Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState.ValidationReady,
            Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState.Validating => Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState.Validating,
            Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState.Saved => Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState.Saved,
            Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState.Finalizing => Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState.Finalizing,
            Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState.Anonymized => Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState.Anonymized,
            Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState.Error => Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState.Error,
            Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState.Failure => Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState.Failure,
            Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState.Queued => Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState.Queued,
            Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState.Locked => Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState.Locked,
            Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState.ImportPending => Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState.ImportPending,
            Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState.Saving => Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState.Saving,
            _ => throw new NotSupportedException($"DocumentState {source} is unknown")
        };

        return new ValueTask<Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState>(createdOutputModel);
    }

    /// <summary>
    /// Contract to view model, the direction that the document creators in this document call.
    /// </summary>
    public ValueTask<Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState> CreateAsync(Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState source)
    {
        // A contract value outside the thirteen arms, such as a number cast into the enum without
        // a defined member, throws NotSupportedException. The exception propagates out of the
        // calling creator's CreateAsync, so no view model is built.
        var result = source switch
        {
            Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState.New => Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState.New,
            Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState.Processing => Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState.Processing,
            Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState.ValidationReady => Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState.ValidationReady,
            Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState.Validating => Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState.Validating,
            Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState.Saved => Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState.Saved,
            Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState.Finalizing => Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState.Finalizing,
            Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState.Anonymized => Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState.Anonymized,
            Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState.Error => Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState.Error,
            Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState.Failure => Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState.Failure,
            Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState.Queued => Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState.Queued,
            Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState.Locked => Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState.Locked,
            Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState.ImportPending => Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState.ImportPending,
            Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState.Saving => Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState.Saving,
            _ => throw new NotSupportedException($"DocumentState {source} is unknown")
        };

        // Completed at once, since the mapping is synchronous.
        return new ValueTask<Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState>(result);
    }
}
