namespace Brateria.DossierManager.Portal.GlobalAdmin.Pages;

/// <summary>
/// The tab TenantNavBar shows: the tenant's users or its workflows.
/// </summary>
public enum TenantPage
{
	Users,
	Workflow
}
