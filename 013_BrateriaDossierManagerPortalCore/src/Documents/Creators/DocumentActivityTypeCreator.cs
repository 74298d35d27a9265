/*
 * Translates the document activity kinds of the dossier contract into the portal's view-model
 * enum, each of the seventeen mapped members going to the member of the same name. The conversion
 * runs in one direction only, sits behind the generic creator interface and carries the
 * ScopedLifetime attribute. Any contract value without an arm is rejected with an exception rather
 * than passed through.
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
/// Both enums share the short name DocumentActivityType, and the file's alias binds that short name
/// to the view-model enum, so the contract enum is written in full throughout.
/// </summary>
[ScopedLifetime]
public class DocumentActivityTypeCreator : ICreator<Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentActivityType, Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentActivityType>
{
    /// <summary>
    /// Maps by naming each member rather than casting the number, so the two enums may differ in
    /// numbering or order without breaking the result.
    /// </summary>
    public ValueTask<Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentActivityType> CreateAsync(Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentActivityType source)
    {
        // A contract value with no arm, such as an undefined number cast into the enum, falls to
        // the discard arm: (DocumentActivityType)999 throws NotSupportedException with the message
        // "DocumentActivityType 999 is unknown". A member added to the contract enum needs its own
        // arm here, or it takes the same path.
        var result = source switch
        {
            Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentActivityType.CommentUpdated => Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentActivityType.CommentUpdated,
            Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentActivityType.FileNameUpdated => Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentActivityType.FileNameUpdated,
            Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentActivityType.HashUpdated => Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentActivityType.HashUpdated,
            Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentActivityType.LockUpdated => Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentActivityType.LockUpdated,
            Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentActivityType.MetadataUpdated => Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentActivityType.MetadataUpdated,
            Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentActivityType.Anonymized => Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentActivityType.Anonymized,
            Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentActivityType.ManualValidationReady => Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentActivityType.ManualValidationReady,
            Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentActivityType.ReValidated => Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentActivityType.ReValidated,
            Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentActivityType.ProcessIdUpdated => Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentActivityType.ProcessIdUpdated,
            Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentActivityType.StateUpdated => Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentActivityType.StateUpdated,
            Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentActivityType.TagsUpdated => Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentActivityType.TagsUpdated,
            Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentActivityType.Deleted => Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentActivityType.Deleted,
            Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentActivityType.TransactionFinalized => Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentActivityType.TransactionFinalized,
            Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentActivityType.Unlocked => Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentActivityType.Unlocked,
            Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentActivityType.Created => Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentActivityType.Created,
            Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentActivityType.Detached => Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentActivityType.Detached,
            Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentActivityType.AllZonesRemoved => Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentActivityType.AllZonesRemoved,
            _ => throw new NotSupportedException($"DocumentActivityType {source} is unknown")
        };

        // Nothing is awaited, so the result is wrapped in an already completed ValueTask; awaiting
        // it finishes at once without allocating a Task.
        return new ValueTask<Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentActivityType>(result);
    }
}
