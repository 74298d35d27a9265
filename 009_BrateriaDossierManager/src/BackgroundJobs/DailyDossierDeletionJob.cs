/*
 * Deletes each dossier that the repository reports as due for deletion today, one after another,
 * in a single run. The repository and the deletion service come from a new DI scope, so scoped
 * dependencies live only for this run and are disposed when DoWork returns. A failure on one
 * dossier is logged with its ID, and the loop goes on with the next dossier.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MediatR;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Domain.Abstractions;

namespace Brateria.DossierManager.BackgroundJobs;

public class DailyDossierDeletionJob(
    ILogger<DailyDossierDeletionJob> logger, 
    ISender sender,
    IServiceProvider serviceProvider)
{
    private readonly IServiceProvider _serviceProvider = serviceProvider;
    private readonly ILogger<DailyDossierDeletionJob> _logger = logger;
    private readonly ISender _sender = sender;
    
    public async Task DoWork()
    {
        using var scope = _serviceProvider.CreateScope();
        
        var dossierRepository = scope.ServiceProvider.GetRequiredService<IDossierRepository>();
        var deleteDossierService = scope.ServiceProvider.GetRequiredService<IDossierDeletionService>();

        _logger.LogInformation("Starting dossier deletion job");

        var dossiersToDelete = await dossierRepository.GetDossiersToDeleteToday();

        _logger.LogInformation("Found {DossiersCount} dossiers to delete.", dossiersToDelete.Count);

        foreach (var dossier in dossiersToDelete)
        {
            _logger.LogInformation("Deleting dossier with ID: {DossierId}", dossier.Id);
            // Catching per dossier keeps one failed deletion from aborting the rest of the batch.
            try
            {
                await deleteDossierService.Delete(dossier.Id);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "An exception occurred while deleting dossier with ID: {DossierId}, exception: {ExMessage}", dossier.Id, ex.Message);
            }
        }
    }
}
