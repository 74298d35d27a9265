namespace Brateria.DossierManager.Extensions;

/// <summary>
/// This exists because of the end-to-end application tests.
/// During the mediator handler setup, those tests loaded each Brateria.DossierManager.* project as separate assemblies.
/// Therefore, could not find the particular types in the service collection. Not exactly how the project should run, as the mediator should be scanning a single entity (project/assembly) for types.
/// This ensures the following handlers will be executed from the same assembly for: INotification and IRequest handlers. 
/// </summary>
public class AssemblyReference
{
    
}
