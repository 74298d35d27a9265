using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Domain.Abstractions;

namespace Brateria.Dossiers.V1.Dossier.Services;

[ScopedLifetime]
public sealed class SubsetDeletionService : ISubsetDeletionService
{
    private readonly ISubsetRepository _subsetRepository;

    public SubsetDeletionService(ISubsetRepository subsetRepository)
    {
        _subsetRepository = subsetRepository;
    }

    /// <summary>
    /// Only the subsets of the dossier are deleted; their documents stay for the document deletion.
    /// </summary>
    public async Task PermanentlyDeleteSubsetsByDossierId(int dossierId)
    {
        await _subsetRepository.DeleteSubsetsByDossierId(dossierId);
    }
}
