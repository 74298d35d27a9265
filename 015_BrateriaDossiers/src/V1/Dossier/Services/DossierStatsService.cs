/*
 * Copies a dossier's summary fields into a separate stats record, reading the dossier through its
 * repository and writing the record through the stats repository.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.V1.Dossier.Services;

[ScopedLifetime]
internal sealed class DossierStatsService : IDossierStatsService
{
    private readonly IDossierStatsRepository _dossierStatsRepository;
    private readonly IDossierRepository _dossierRepository;

    public DossierStatsService(IDossierStatsRepository dossierStatsRepository, IDossierRepository dossierRepository)
    {
        _dossierStatsRepository = dossierStatsRepository;
        _dossierRepository = dossierRepository;
    }

    public async Task Move(int dossierId)
    {
        // When a stats record already exists for this id, the method returns without reading the
        // dossier, so repeated calls add at most one record.
        var exists = await _dossierStatsRepository.Exists(dossierId);

        if (exists)
        {
            return;
        }

        var dossier = await _dossierRepository.GetByDossierId(dossierId);

        var stats = new DossierStats
        {
            DossierId = dossier.Id,
            TenantId = dossier.TenantId,
            Name = dossier.Name,
            ApplicantName = dossier.ApplicantName,
            Deadline = dossier.Deadline,
            CreatedAtUtc = dossier.CreatedAt,
            CreatedByUserId = dossier.CreatedByUserId,
            RemovedByUserId = dossier.RemovedByUserId,
            RemovedAtUtc = DateTime.UtcNow,
            CaseId = dossier.CaseId,
            Count = dossier.Count,
            ProgressPercentage = dossier.ProgressPercentage
        };

        await _dossierStatsRepository.AddDossier(stats);
    }
}
