/*
 * Converts the domain export status into the contract status of the same name for Queued,
 * InProgress, Completed and Failed, and returns it as an already completed ValueTask.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.DossierExport.Enums;
using DossierExportStatus = Brateria.Dossiers.Domain.Enums.DossierExportStatus;

namespace Brateria.Dossiers.V1.DossierExport.Creators;

[ScopedLifetime]
public class DossierExportStatusCreator : ICreator<DossierExportStatus, Contracts.V1.DossierExport.Enums.DossierExportStatus>
{
    public ValueTask<Contracts.V1.DossierExport.Enums.DossierExportStatus> CreateAsync(DossierExportStatus source)
    {
        // Any other value, including one cast from an undefined number, throws
        // ArgumentOutOfRangeException with the source value attached.
        return source switch
        {
            DossierExportStatus.Queued => new ValueTask<Contracts.V1.DossierExport.Enums.DossierExportStatus>(
                Contracts.V1.DossierExport.Enums.DossierExportStatus.Queued),
            DossierExportStatus.InProgress => new ValueTask<Contracts.V1.DossierExport.Enums.DossierExportStatus>(
                Contracts.V1.DossierExport.Enums.DossierExportStatus.InProgress),
            DossierExportStatus.Completed => new ValueTask<Contracts.V1.DossierExport.Enums.DossierExportStatus>(
                Contracts.V1.DossierExport.Enums.DossierExportStatus.Completed),
            DossierExportStatus.Failed => new ValueTask<Contracts.V1.DossierExport.Enums.DossierExportStatus>(
                Contracts.V1.DossierExport.Enums.DossierExportStatus.Failed),
            _ => throw new ArgumentOutOfRangeException(nameof(source), source, null)
        };
    }
}
