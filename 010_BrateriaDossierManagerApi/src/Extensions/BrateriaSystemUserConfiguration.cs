namespace Brateria.DossierManager.Api.Extensions;

/// <summary>
/// Bound from the "BrateriaSystemUserConfiguration" section; nothing reads a member of it yet.
/// </summary>
public class BrateriaSystemUserConfiguration
{
}
